/*
 * Turns a panel into the resizable, movable frame of a capture window, but only while the
 * predicate given to Configure returns true. Until Configure runs, owner is null and every handler
 * falls back to plain Panel behaviour. WndProc answers WM_NCHITTEST with border codes from
 * HitTest. On WM_NCLBUTTONDOWN over a border it forwards the press to the owner form, so Windows
 * runs its own sizing loop there. BeginMove and BeginMenuMove start moves the same way, and
 * geometryChanged is raised after each loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    internal sealed class CaptureFrameSurface : Panel
    {
        /// <summary>
        /// SetCaptureMinimum adds the owner's frame chrome to this size, so the capture area itself
        /// stays at least 300×240.
        /// </summary>
        internal static readonly Size MinimumCaptureSize = new Size(300, 240);
        private const int HitTestMessage = 0x84;
        private const int NonClientLeftDown = 0xA1;
        private Form owner;
        private Func<bool> active;
        private Action geometryChanged;

        internal void Configure(Form frameOwner, Func<bool> isActive, Action changed)
        {
            owner = frameOwner;
            active = isActive;
            geometryChanged = changed;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        internal void BeginMove()
        {
            if (IsActive)
                BeginNativeOperation(2);
        }

        internal void BeginMenuMove()
        {
            if (!IsActive) return;
            Win32Api.ReleaseCapture();
            Win32Api.SendMessage(owner.Handle, 0x0112, 0xF010, 0); // WM_SYSCOMMAND + SC_MOVE
            // IsActive is checked again because the modal move loop has finished by now, and the
            // owner may have closed or left capture mode meanwhile.
            if (IsActive && geometryChanged != null) geometryChanged();
        }

        internal void SetCaptureMinimum(Size frameChrome)
        {
            if (owner != null) owner.MinimumSize = MinimumCaptureSize + frameChrome;
        }

        private bool IsActive
        {
            get { return owner != null && !owner.IsDisposed && active != null && active(); }
        }

        protected override void WndProc(ref Message message)
        {
            if (IsActive && message.Msg == HitTestMessage)
            {
                long coords = message.LParam.ToInt64();
                // The low and high words hold screen coordinates; the cast to short keeps negative
                // values on monitors left of or above the primary one.
                Point point = PointToClient(new Point((short)(coords & 0xffff), (short)((coords >> 16) & 0xffff)));
                int hit = HitTest(ClientSize, point);
                // Interior points (1, HTCLIENT) fall through to normal processing, so child
                // controls still get mouse input.
                if (hit != 1) { message.Result = new IntPtr(hit); return; }
            }
            if (IsActive && message.Msg == NonClientLeftDown)
            {
                int hit = message.WParam.ToInt32();
                // 10 to 17 are the Win32 border codes HTLEFT through HTBOTTOMRIGHT; other
                // non-client presses go to the base class.
                if (hit >= 10 && hit <= 17)
                {
                    BeginNativeOperation(hit);
                    message.Result = IntPtr.Zero;
                    return;
                }
            }
            base.WndProc(ref message);
        }

        private void BeginNativeOperation(int hit)
        {
            Win32Api.ReleaseCapture();
            Win32Api.SendMessage(owner.Handle, NonClientLeftDown, hit, 0);
            if (IsActive && geometryChanged != null) geometryChanged();
        }

        /// <summary>
        /// Returns a Win32 hit-test code for a client point. A 6-pixel band along each edge
        /// resizes, and within 16 pixels of a corner either adjoining band picks the diagonal code.
        /// Example with size 400×300: (3,10) is in the west band with Y under 16, so 13 (top-left);
        /// (3,100) gives 10; (200,150) gives 1.
        /// </summary>
        internal static int HitTest(Size size, Point point)
        {
            if (point.X < 0 || point.Y < 0 || point.X >= size.Width || point.Y >= size.Height) return 1;
            bool west = point.X < 6, east = point.X >= size.Width - 6;
            bool north = point.Y < 6, south = point.Y >= size.Height - 6;
            const int resizeCorner = 16;
            if ((west && point.Y < resizeCorner) || (north && point.X < resizeCorner)) return 13;
            if ((east && point.Y < resizeCorner) || (north && point.X >= size.Width - resizeCorner)) return 14;
            if ((west && point.Y >= size.Height - resizeCorner) || (south && point.X < resizeCorner)) return 16;
            if ((east && point.Y >= size.Height - resizeCorner) || (south && point.X >= size.Width - resizeCorner)) return 17;
            if (west) return 10;
            if (east) return 11;
            if (north) return 12;
            if (south) return 15;
            return 1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (IsActive) PaintBorder(e.Graphics, ClientRectangle);
        }

        internal static void PaintBorder(Graphics graphics, Rectangle bounds)
        {
            // Below 4 pixels the two 2-pixel strips would overlap, so nothing is drawn; the side
            // strips are inset 2 at each end so the corners are not filled twice.
            if (bounds.Width < 4 || bounds.Height < 4) return;
            using (Brush border = new SolidBrush(StudioPalette.Danger))
            {
                graphics.FillRectangle(border, bounds.Left, bounds.Top, bounds.Width, 2);
                graphics.FillRectangle(border, bounds.Left, bounds.Bottom - 2, bounds.Width, 2);
                graphics.FillRectangle(border, bounds.Left, bounds.Top + 2, 2, bounds.Height - 4);
                graphics.FillRectangle(border, bounds.Right - 2, bounds.Top + 2, 2, bounds.Height - 4);
            }
        }

        /// <summary>
        /// Clamps both corners into 0..desktop size and orders them, so a drag in any direction
        /// yields a positive rectangle. With a 1920×1080 desktop, start (500,-20) and end (100,80)
        /// give left 100, top 0, width 400, height 80.
        /// </summary>
        internal static Rectangle NormalizeSelection(Point start, Point end, Size desktop)
        {
            start = new Point(Math.Max(0, Math.Min(desktop.Width, start.X)), Math.Max(0, Math.Min(desktop.Height, start.Y)));
            end = new Point(Math.Max(0, Math.Min(desktop.Width, end.X)), Math.Max(0, Math.Min(desktop.Height, end.Y)));
            return Rectangle.FromLTRB(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
        }
    }
}
