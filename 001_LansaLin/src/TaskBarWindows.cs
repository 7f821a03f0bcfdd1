using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// The sources a teacher can share as a window: the whole desktop and the main window of every
    /// other program that shows one. Each item's Tag is the window handle as a decimal number,
    /// which frmMain.SelectScreenSource parses back.
    /// </summary>
    internal static class TaskBarWindows
    {
        public static void FillComboBox(ToolStripSplitButton combo, EventHandler evnt)
        {
            combo.DropDownItems.Add(GetScreenItem("전체 화면", LansaLinRes.icon_remote, HandleTag(Win32Api.GetDesktopWindow()), evnt));

            int self = Process.GetCurrentProcess().Id;
            List<KeyValuePair<string, IntPtr>> windows = new List<KeyValuePair<string, IntPtr>>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (process.Id != self && process.MainWindowHandle != IntPtr.Zero && process.MainWindowTitle.Length > 0)
                        windows.Add(new KeyValuePair<string, IntPtr>(process.MainWindowTitle, process.MainWindowHandle));
                }
                catch
                {
                    // A process that ends or denies access while listed is left out.
                }
                finally
                {
                    process.Dispose();
                }
            }
            windows.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.CurrentCulture));
            foreach (KeyValuePair<string, IntPtr> window in windows)
                combo.DropDownItems.Add(GetScreenItem(window.Key, null, HandleTag(window.Value), evnt));
        }

        public static ToolStripMenuItem GetScreenItem(string text, Image image, string tag, EventHandler evnt)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, image, evnt);
            item.Tag = tag;
            return item;
        }

        // Window handles carry 32 significant bits, read back with int.Parse.
        private static string HandleTag(IntPtr handle)
        {
            return unchecked((int)handle.ToInt64()).ToString();
        }
    }
}
