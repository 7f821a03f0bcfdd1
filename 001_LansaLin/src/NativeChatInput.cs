/*
 * Wraps a WinForms TextBox so callers can tell when an IME composition is in progress and can show
 * a placeholder through the native cue banner. The placeholder is kept in a field and pushed to
 * the window both when it is set and when the handle is created, so a value assigned before the
 * handle exists still appears.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LansaLin
{
    internal sealed class NativeChatInput : TextBox
    {
        private const int WmImeStartComposition = 0x010D;
        private const int WmImeEndComposition = 0x010E;
        private const int WmKillFocus = 0x0008;
        private const int EmSetCueBanner = 0x1501;
        private string placeholderText = string.Empty;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, string lParam);

        /// <summary>
        /// Set when composition starts and cleared when it ends or focus is lost, so losing focus
        /// mid-composition cannot leave it stuck true.
        /// </summary>
        internal bool IsImeComposing { get; private set; }

        internal string PlaceholderText
        {
            get { return placeholderText; }
            set
            {
                placeholderText = value ?? string.Empty;
                UpdatePlaceholder();
            }
        }

        internal void EnterText(string value)
        {
            // Hands the text to the native edit window by message instead of assigning Text; null
            // is sent as an empty string.
            SendMessage(Handle, 0x00C2, new IntPtr(1), value ?? string.Empty);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdatePlaceholder();
        }

        private void UpdatePlaceholder()
        {
            if (IsHandleCreated)
                SendMessage(Handle, EmSetCueBanner, new IntPtr(1), placeholderText);
        }

        protected override void WndProc(ref Message message)
        {
            if (message.Msg == WmImeStartComposition)
                IsImeComposing = true;
            else if (message.Msg == WmImeEndComposition || message.Msg == WmKillFocus)
                IsImeComposing = false;
            // The flag is updated before the base call, so each message is still handled normally.
            base.WndProc(ref message);
        }
    }
}
