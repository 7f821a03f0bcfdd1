using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// The sources a teacher can share as a window: the whole desktop and, sorted by title, every
    /// visible top-level window with a title that another process owns. Each item's Tag is the
    /// window handle as a decimal number, which frmMain.SelectScreenSource parses back.
    /// </summary>
    internal static class TaskBarWindows
    {
        public static void FillComboBox(ToolStripSplitButton combo, EventHandler evnt)
        {
            combo.DropDownItems.Add(GetScreenItem("전체 화면", LansaLinRes.icon_remote, HandleTag(Win32Api.GetDesktopWindow()), evnt));

            uint self = (uint)Process.GetCurrentProcess().Id;
            List<KeyValuePair<string, IntPtr>> windows = new List<KeyValuePair<string, IntPtr>>();
            Win32Api.EnumWindows((handle, param) =>
            {
                // The owner is asked only of visible windows with a title, the few that can be listed.
                int length = Win32Api.IsWindowVisible(handle) ? Win32Api.GetWindowTextLength(handle) : 0;
                uint process = self;
                if (length > 0)
                    Win32Api.GetWindowThreadProcessId(handle, out process);
                if (process != self)
                {
                    StringBuilder title = new StringBuilder(length + 1);
                    Win32Api.GetWindowText(handle, title, title.Capacity);
                    windows.Add(new KeyValuePair<string, IntPtr>(title.ToString(), handle));
                }
                return true;
            }, IntPtr.Zero);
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
