/*
 * Lets a form be resized by dragging its edges and corners even where child controls cover them.
 * An application message filter and a ResizeCursorWindow on each control in the form's tree both
 * ask HitTest whether a screen point lies in the border band, and controls are tracked as they
 * come and go. Over the band the resize cursor is shown, and a left press is forwarded to the form
 * as a non-client press with the matching hit code. Dispose removes the filter and every subclass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AntdUI;

namespace LansaLin
{
    internal sealed class StudioWindowResize : Component, IMessageFilter
    {
        private const int WM_SETCURSOR = 0x20;
        private const int WM_NCHITTEST = 0x84;
        private const int WM_NCMOUSEMOVE = 0xA0;
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int WM_MOUSEMOVE = 0x200;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int HTTRANSPARENT = -1;
        private const int HTNOWHERE = 0;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;

        private readonly Form owner;
        /// <summary>
        /// One subclass per tracked control, and the key prevents wrapping a control twice.
        /// </summary>
        private readonly Dictionary<Control, ResizeCursorWindow> cursorWindows
            = new Dictionary<Control, ResizeCursorWindow>();

        internal StudioWindowResize(Form form)
        {
            owner = form;
            Application.AddMessageFilter(this);
            TrackCursorWindow(owner);
        }

        /// <summary>
        /// Returns a Win32 hit-test code for a screen point, or 0 (HTNOWHERE) when the form has no
        /// handle, is not top-level, is minimized or maximized, or is an AntdUI Window that is not
        /// Resizable.
        /// </summary>
        internal static int HitTest(Form form, Point screen)
        {
            if (!form.IsHandleCreated || !form.TopLevel || form.WindowState != FormWindowState.Normal)
            {
                return 0;
            }
            Window window = form as Window;
            if (window != null && !window.Resizable)
            {
                return 0;
            }
            Point p = form.PointToClient(screen);
            int width = form.ClientSize.Width;
            int height = form.ClientSize.Height;
            if (p.X < 0 || p.Y < 0 || p.X >= width || p.Y >= height)
            {
                return 0;
            }
            // The band scales with DPI but never drops below 8 pixels: at 96 DPI it is 8 with
            // corners of 16, and at 144 DPI it is 12 with corners of 24.
            int border = Math.Max(8, (int)Math.Round(8 * form.DeviceDpi / 96.0));
            int corner = border * 2;
            // Inside the band, away from the outermost pixel row and column, the point is followed
            // down through the first visible child containing it at each level. A scroll bar
            // anywhere on that chain yields no zone, so scroll bars along the edge keep working.
            if (p.X > 0 && p.Y > 0 && p.X < width - 1 && p.Y < height - 1 &&
                (p.X < border || p.X >= width - border || p.Y < border || p.Y >= height - border))
            {
                Control parent = form;
                while (parent != null)
                {
                    if (parent.AccessibleRole == AccessibleRole.ScrollBar)
                    {
                        return 0;
                    }
                    Control child = null;
                    Point childPoint = parent.PointToClient(screen);
                    foreach (Control candidate in parent.Controls)
                    {
                        if (candidate.Visible && candidate.Bounds.Contains(childPoint))
                        {
                            child = candidate;
                            break;
                        }
                    }
                    parent = child;
                }
            }
            bool left = p.X < border;
            bool right = p.X >= width - border;
            bool top = p.Y < border;
            bool bottom = p.Y >= height - border;
            // Corners win over edges and reach 2 * border along each side. With an 800 by 600
            // client and an 8-pixel border, (3,10) is HTTOPLEFT, (3,300) is HTLEFT, (790,595) is
            // HTBOTTOMRIGHT and (400,595) is HTBOTTOM.
            if (left && p.Y < corner || top && p.X < corner)
            {
                return HTTOPLEFT;
            }
            if (right && p.Y < corner || top && p.X >= width - corner)
            {
                return HTTOPRIGHT;
            }
            if (left && p.Y >= height - corner || bottom && p.X < corner)
            {
                return HTBOTTOMLEFT;
            }
            if (right && p.Y >= height - corner || bottom && p.X >= width - corner)
            {
                return HTBOTTOMRIGHT;
            }
            if (left)
            {
                return HTLEFT;
            }
            if (right)
            {
                return HTRIGHT;
            }
            if (top)
            {
                return HTTOP;
            }
            return bottom ? HTBOTTOM : 0;
        }

        /// <summary>
        /// Returning true swallows the message so the control under the mouse never gets it, and
        /// that happens only in a resize zone.
        /// </summary>
        public bool PreFilterMessage(ref Message message)
        {
            if (owner.IsDisposed || !owner.Visible || !owner.TopLevel)
            {
                return false;
            }
            bool click = message.Msg == WM_LBUTTONDOWN || message.Msg == WM_NCLBUTTONDOWN;
            bool nonClient = message.Msg == WM_NCMOUSEMOVE || message.Msg == WM_NCLBUTTONDOWN;
            if (!click && message.Msg != WM_MOUSEMOVE && message.Msg != WM_NCMOUSEMOVE &&
                message.Msg != WM_SETCURSOR)
            {
                return false;
            }
            Control source = Control.FromChildHandle(message.HWnd);
            if (source == null || source != owner && !owner.Contains(source))
            {
                return false;
            }
            // WM_SETCURSOR has no point, so it uses the current mouse position. Otherwise lParam
            // holds signed 16-bit x and y, so points left of or above the primary screen stay
            // negative. Client messages are relative to the source control, while non-client ones
            // are already in screen coordinates.
            Point screen = Control.MousePosition;
            if (message.Msg != WM_SETCURSOR)
            {
                long location = message.LParam.ToInt64();
                screen = new Point((short)(location & 0xffff), (short)((location >> 16) & 0xffff));
                if (!nonClient)
                {
                    screen = source.PointToScreen(screen);
                }
            }
            int hit = HitTest(owner, screen);
            if (hit == HTNOWHERE)
            {
                return false;
            }
            if (!click)
            {
                SetResizeCursor(hit);
            }
            else
            {
                // Releasing capture and sending WM_NCLBUTTONDOWN, with the hit code as wParam and
                // the screen point packed as y high and x low, lets Windows run its own sizing
                // loop on the form as if its border were pressed.
                ReleaseCapture();
                SendMessage(owner.Handle, WM_NCLBUTTONDOWN, new IntPtr(hit),
                    new IntPtr((screen.Y << 16) | (screen.X & 0xffff)));
            }
            return true;
        }

        /// <summary>
        /// Edges get the horizontal or vertical arrow and top-left or bottom-right get the NW-SE
        /// diagonal. Anything else, meaning top-right or bottom-left here, gets NE-SW.
        /// </summary>
        private static void SetResizeCursor(int hit)
        {
            Cursor.Current = hit == HTLEFT || hit == HTRIGHT
                ? Cursors.SizeWE
                : hit == HTTOP || hit == HTBOTTOM
                ? Cursors.SizeNS
                : hit == HTTOPLEFT || hit == HTBOTTOMRIGHT
                ? Cursors.SizeNWSE
                : Cursors.SizeNESW;
        }

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Wraps the control, then watches it for later children and recurses into its current
        /// ones, so the whole subtree stays covered. A control that is already tracked is skipped
        /// along with its subtree.
        /// </summary>
        private void TrackCursorWindow(Control control)
        {
            if (cursorWindows.ContainsKey(control))
            {
                return;
            }
            cursorWindows.Add(control, new ResizeCursorWindow(owner, control));
            control.ControlAdded += CursorControlAdded;
            control.ControlRemoved += CursorControlRemoved;
            foreach (Control child in control.Controls)
            {
                TrackCursorWindow(child);
            }
        }

        /// <summary>
        /// Children are released before their parent, and a control that was never tracked is
        /// skipped after its children are visited.
        /// </summary>
        private void UntrackCursorWindow(Control control)
        {
            foreach (Control child in control.Controls)
            {
                UntrackCursorWindow(child);
            }
            ResizeCursorWindow window;
            if (!cursorWindows.TryGetValue(control, out window))
            {
                return;
            }
            control.ControlAdded -= CursorControlAdded;
            control.ControlRemoved -= CursorControlRemoved;
            window.Dispose();
            cursorWindows.Remove(control);
        }

        private void CursorControlAdded(object sender, ControlEventArgs e)
        {
            TrackCursorWindow(e.Control);
        }

        private void CursorControlRemoved(object sender, ControlEventArgs e)
        {
            UntrackCursorWindow(e.Control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.RemoveMessageFilter(this);
                // The keys are copied first because untracking removes entries. Descendants
                // already removed with their parent simply miss the lookup.
                foreach (Control control in new List<Control>(cursorWindows.Keys))
                {
                    UntrackCursorWindow(control);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Subclasses one control's native window and follows it across handle re-creation,
        /// steering hit testing and cursor choice inside the resize band.
        /// </summary>
        private sealed class ResizeCursorWindow : NativeWindow, IDisposable
        {
            private readonly Form owner;
            private readonly Control control;
            internal ResizeCursorWindow(Form form, Control target)
            {
                owner = form;
                control = target;
                control.HandleCreated += HandleCreated;
                control.HandleDestroyed += HandleDestroyed;
                if (control.IsHandleCreated)
                {
                    AssignHandle(control.Handle);
                }
            }
            private void HandleCreated(object sender, EventArgs e)
            {
                AssignHandle(control.Handle);
            }
            private void HandleDestroyed(object sender, EventArgs e)
            {
                ReleaseHandle();
            }

            protected override void WndProc(ref Message message)
            {
                // For any control but the form itself, answering HTTRANSPARENT inside the band
                // makes Windows pass the hit test to the window beneath in the same thread, so the
                // child does not claim the edge and the test can reach the form.
                if (message.Msg == WM_NCHITTEST && control != owner && !owner.IsDisposed &&
                    owner.Visible && owner.TopLevel)
                {
                    long location = message.LParam.ToInt64();
                    Point screen = new Point((short)(location & 0xffff), (short)((location >> 16) & 0xffff));
                    if (HitTest(owner, screen) != HTNOWHERE)
                    {
                        message.Result = new IntPtr(HTTRANSPARENT);
                        return;
                    }
                }
                // A result of 1 tells Windows the cursor has been set, so default processing does
                // not replace the resize cursor.
                if (message.Msg == WM_SETCURSOR && !owner.IsDisposed && owner.Visible && owner.TopLevel)
                {
                    int hit = HitTest(owner, Control.MousePosition);
                    if (hit != HTNOWHERE)
                    {
                        SetResizeCursor(hit);
                        message.Result = new IntPtr(1);
                        return;
                    }
                }
                base.WndProc(ref message);
            }

            public void Dispose()
            {
                control.HandleCreated -= HandleCreated;
                control.HandleDestroyed -= HandleDestroyed;
                ReleaseHandle();
            }
        }
    }
}
