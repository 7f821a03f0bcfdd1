/*
 * Extends TextBox for two display modes. Read-only with no scrollbars, it is a one-line notice
 * strip: FitNoticeViewport sizes it to its full text width inside a parent viewport, and the user
 * drags it sideways, with left clicks routed by WndProc to the drag handlers instead of the native
 * edit. With vertical scrolling set, it shows the native scrollbar only when the lines exceed the
 * visible rows and vertically centers shorter text. UpdateEmptyScrollbar reapplies this layout on
 * handle creation and on text, size and font changes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LansaLin
{
    internal sealed class NativeNoticeTextBox : TextBox
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct EditBounds
        {
            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom;
        }

        private const int EmGetRect = 0xB2;
        private const int EmSetRect = 0xB3;
        private const int EmGetLineCount = 0xBA;
        private const int GwlStyle = -16;
        private const int WsVScroll = 0x00200000;
        private const int WmLButtonDown = 0x0201;
        private const int WmLButtonUp = 0x0202;
        private const int WmLButtonDoubleClick = 0x0203;
        private const int SbVert = 1;
        internal const int CompactScrollbarHeight = 4;
        /// <summary>
        /// Prevents UpdateEmptyScrollbar from running again while it is already sending native
        /// messages.
        /// </summary>
        private bool updatingScrollbar;
        private bool noticeDragging;
        /// <summary>
        /// A screen X is stored because the control itself moves left during the drag, which would
        /// shift client coordinates.
        /// </summary>
        private int noticeDragStartX;
        private int noticeDragStartOffset;
        /// <summary>
        /// How far the box is shifted left in its viewport, kept between 0 and noticeRange.
        /// </summary>
        private int noticeOffset;
        /// <summary>
        /// Pixels by which the text is wider than the viewport; 0 means there is nothing to drag.
        /// </summary>
        private int noticeRange;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr parameter, ref EditBounds bounds);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr parameter, IntPtr value);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr window, int index);

        [DllImport("user32.dll")]
        private static extern bool ShowScrollBar(IntPtr window, int bar, bool show);

        internal void FitNoticeViewport(Size viewport)
        {
            int width = TextRenderer.MeasureText(
                Text, Font, Size.Empty,
                TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding).Width + 8;
            // Example: text 300 wide measures 308 with the margin, so in a 200-pixel viewport the
            // range is 108; narrower text gives 0.
            noticeRange = Math.Max(0, width - viewport.Width);
            // Reclamps the current offset so a shorter text or wider viewport cannot leave it past
            // the end.
            noticeOffset = Math.Max(0, Math.Min(noticeOffset, noticeRange));
            // A negative left lets the parent viewport clip the box, and the box is never narrower
            // than the viewport.
            SetBounds(-noticeOffset, 0, Math.Max(viewport.Width, width), viewport.Height);
            Cursor = noticeRange > 0 ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Dragging starts only in notice mode when there is something to scroll; capture keeps
            // move and up events arriving after the pointer leaves the box.
            if (ReadOnly && ScrollBars == ScrollBars.None && e.Button == MouseButtons.Left && noticeRange > 0)
            {
                noticeDragging = true;
                noticeDragStartX = PointToScreen(e.Location).X;
                noticeDragStartOffset = noticeOffset;
                Capture = true;
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (noticeDragging)
            {
                // Moving left raises the offset: start offset 20 and a 30-pixel move left give 50,
                // then clamped to the range.
                noticeOffset = Math.Max(0, Math.Min(noticeRange,
                    noticeDragStartOffset + noticeDragStartX - PointToScreen(e.Location).X));
                Left = -noticeOffset;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (noticeDragging && e.Button == MouseButtons.Left)
            {
                noticeDragging = false;
                Capture = false;
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // Ends the drag whenever capture is lost, not only on a left-button release.
            if (!Capture)
                noticeDragging = false;
            base.OnMouseCaptureChanged(e);
        }

        protected override void WndProc(ref Message message)
        {
            // In notice mode the native edit never receives left-button messages, so its own click
            // handling does not run; the packed coordinates are split into signed 16-bit X and Y,
            // so positions left of or above the box stay negative.
            if (ReadOnly && ScrollBars == ScrollBars.None
                && (message.Msg == WmLButtonDown || message.Msg == WmLButtonUp || message.Msg == WmLButtonDoubleClick))
            {
                long coordinates = message.LParam.ToInt64();
                MouseEventArgs mouse = new MouseEventArgs(
                    MouseButtons.Left, 1,
                    unchecked((short)(coordinates & 0xFFFF)),
                    unchecked((short)((coordinates >> 16) & 0xFFFF)), 0);
                // A double click is consumed without calling any handler.
                if (message.Msg == WmLButtonDown) OnMouseDown(mouse);
                else if (message.Msg == WmLButtonUp) OnMouseUp(mouse);
                return;
            }
            base.WndProc(ref message);
        }

        private void UpdateEmptyScrollbar()
        {
            if (!IsHandleCreated || updatingScrollbar)
                return;
            updatingScrollbar = true;
            try
            {
                if (ScrollBars == ScrollBars.Vertical)
                {
                    EditBounds bounds = new EditBounds();
                    SendMessage(Handle, EmGetRect, IntPtr.Zero, ref bounds);
                    // Rows that fit at the font height; the divisor and the result are both at
                    // least 1, so a tiny box still counts one row.
                    int visibleRows = Math.Max(1, ClientSize.Height / Math.Max(1, Font.Height));
                    int lineCount = SendMessage(Handle, EmGetLineCount, IntPtr.Zero, IntPtr.Zero).ToInt32();
                    bool requiresScroll = lineCount > visibleRows;
                    // The scrollbar is toggled only when its style bit disagrees with what the
                    // line count needs.
                    bool isVertical = (GetWindowLong(Handle, GwlStyle) & WsVScroll) != 0;
                    if (isVertical != requiresScroll)
                        ShowScrollBar(Handle, SbVert, requiresScroll);
                    // Read again because showing or hiding the scrollbar can change the formatting
                    // rectangle.
                    SendMessage(Handle, EmGetRect, IntPtr.Zero, ref bounds);
                    // Example: client height 100 and two 20-pixel lines give top 30 and bottom 70;
                    // when scrolling is needed the full height is used.
                    int top = requiresScroll ? 0 : Math.Max(0, (ClientSize.Height - lineCount * Font.Height) / 2);
                    int bottom = ClientSize.Height - top;
                    if (bounds.Top != top || bounds.Bottom != bottom)
                    {
                        bounds.Top = top;
                        bounds.Bottom = bottom;
                        SendMessage(Handle, EmSetRect, IntPtr.Zero, ref bounds);
                    }
                    return;
                }
                // Only the notice mode is formatted past this point.
                if (!ReadOnly || ScrollBars != ScrollBars.None)
                    return;
                EditBounds textBounds = new EditBounds();
                SendMessage(Handle, EmGetRect, IntPtr.Zero, ref textBounds);
                int availableHeight = ClientSize.Height;
                int textTop = Math.Max(0, (availableHeight - Font.Height) / 2);
                // Centers one line, then shifts it down by 2 pixels scaled to the DPI, so 3 pixels
                // at 144 DPI.
                textTop += (int)Math.Round(2 * DeviceDpi / 96F);
                if (!ReadOnly) return;
                // The rectangle is set only when it differs, avoiding needless native updates.
                if (textBounds.Top != textTop || textBounds.Bottom != textTop + Font.Height)
                {
                    textBounds.Top = textTop;
                    textBounds.Bottom = textTop + Font.Height;
                    SendMessage(Handle, EmSetRect, IntPtr.Zero, ref textBounds);
                }
            }
            finally
            {
                // Reset in finally so an exception cannot block all later updates.
                updatingScrollbar = false;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateEmptyScrollbar();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // New text starts back at the left edge, and any drag in progress is dropped.
            noticeOffset = 0;
            noticeDragging = false;
            if (ReadOnly)
                Capture = false;
            base.OnTextChanged(e);
            // Layout is reapplied after the base raises TextChanged, so the new line count is
            // used.
            UpdateEmptyScrollbar();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateEmptyScrollbar();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateEmptyScrollbar();
        }
    }
}
