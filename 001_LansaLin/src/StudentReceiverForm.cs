/*
 * Draws the placeholder shown while no shared screen has arrived: a scaled vector illustration
 * above a heading and a wrapped caption, fitted to the viewport and scrollable when it is too
 * short. OnPaint measures the text first and reserves room for it. It then sizes the artwork with
 * GetArtworkBounds and draws DrawArtwork's fixed 160×112 design through a transform.
 * StudentReceiverWindowStyle sets DWM corner and non-client rendering attributes on a form and
 * starts title-bar drags.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    internal sealed class StudentReceivePlaceholder : ScrollableControl
    {
        internal StudentReceivePlaceholder()
        {
            Name = "studentReceivePlaceholder"; AccessibleName = "화면 수신 대기";
            BackColor = Color.White; AutoScroll = true;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Scale is the smaller of the width and height ratios, after reserving 48 pixels across
        /// and 112 down, clamped to 0..1.5. The result is centred horizontally and kept at least 16
        /// from the top. Example 400×300: ratios 2.2 and about 1.68 clamp to 1.5, giving 240×168 at
        /// x 80, y max(16, 28) = 28. A viewport under 48 wide or 112 high gives an empty size.
        /// </summary>
        internal static RectangleF GetArtworkBounds(Size viewport)
        {
            float scale = Math.Max(0, Math.Min(1.5f, Math.Min((viewport.Width - 48) / 160f, (viewport.Height - 112) / 112f)));
            SizeF size = new SizeF(160 * scale, 112 * scale);
            return new RectangleF((viewport.Width - size.Width) / 2f, Math.Max(16, (viewport.Height - size.Height - 76) / 2f), size.Width, size.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Font heading = ModernTheme.CreateTextFont(UiTextRole.SectionTitle))
            using (Font caption = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular))
            {
                int captionWidth = Math.Max(1, ClientSize.Width - 24);
                int captionHeight = (int)Math.Ceiling(CssTypography.MeasureHeight(e.Graphics, "강사가 화면을 공유하면 여기에 자동으로 표시됩니다.", caption, captionWidth)) + 2;
                int headingHeight = Math.Max(28, (int)Math.Ceiling(heading.GetHeight(e.Graphics)) + 4);
                int gap = Math.Max(32, headingHeight + 4);
                // Setting the minimum scroll size here makes a vertical scrollbar appear once the
                // client area is shorter than the text block plus margins.
                AutoScrollMinSize = new Size(0, gap + captionHeight + 32);
                int displayHeight = Math.Max(ClientSize.Height, AutoScrollMinSize.Height);
                var state = e.Graphics.Save();
                // AutoScrollPosition is negative when scrolled, so translating by it moves all
                // later drawing up with the scroll.
                e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
                try
                {
                    // Caption height above 42 and gap above 32 are taken off the height given to
                    // GetArtworkBounds, so taller text shrinks the artwork instead of pushing the
                    // text down.
                    int fixedReserved = Math.Max(0, captionHeight - 42) + Math.Max(0, gap - 32);
                    RectangleF fullArtwork = GetArtworkBounds(new Size(ClientSize.Width, Math.Max(1, displayHeight - fixedReserved)));
                    // Artwork under 32 pixels tall is skipped; the text still draws.
                    if (fullArtwork.Height >= 32)
                    {
                        var artState = e.Graphics.Save();
                        try
                        {
                            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            e.Graphics.TranslateTransform(fullArtwork.Left, fullArtwork.Top);
                            // Translate then scale maps DrawArtwork's 160×112 units onto the
                            // fitted rectangle.
                            e.Graphics.ScaleTransform(fullArtwork.Width / 160f, fullArtwork.Height / 112f);
                            DrawArtwork(e.Graphics);
                        }
                        finally { e.Graphics.Restore(artState); }
                    }
                    // Text starts 18 pixels below the artwork. It is pulled up so the caption ends
                    // at least 8 pixels above the bottom, but never above 0.
                    int contentTop = Math.Max(0, Math.Min((int)Math.Ceiling(fullArtwork.Bottom) + 18, displayHeight - gap - captionHeight - 8));
                    ModernTheme.DrawUiText(e.Graphics, "화면 수신 대기", heading,
                        new Rectangle(16, contentTop, Math.Max(0, ClientSize.Width - 32), headingHeight), StudioPalette.Text, true);
                    CssTypography.Draw(e.Graphics, "강사가 화면을 공유하면 여기에 자동으로 표시됩니다.", caption,
                        new Rectangle(12, contentTop + gap, captionWidth, captionHeight), Color.Black, true, true);
                }
                finally { e.Graphics.Restore(state); }
            }
        }

        /// <summary>
        /// Coordinates are 160×112 design units: a backdrop ellipse, a window card with offset
        /// shadow and stand, a phone card, a dotted link between them and a signal badge at top
        /// right.
        /// </summary>
        private static void DrawArtwork(Graphics graphics)
        {
            using (Brush white = new SolidBrush(Color.White))
            using (Brush soft = new SolidBrush(Color.FromArgb(235, 239, 245)))
            using (Brush faint = new SolidBrush(Color.FromArgb(220, 226, 235)))
            using (Brush accent = new SolidBrush(StudioPalette.Accent))
            using (Brush tint = new SolidBrush(StudioPalette.AccentTint(10)))
            using (Pen icon = new Pen(Color.FromArgb(155, 167, 186), 1.15f))
            using (Pen guide = new Pen(Color.FromArgb(219, 226, 237), 1))
            using (Pen accentPen = new Pen(StudioPalette.AccentTint(60), 1.5f))
            {
                graphics.FillEllipse(soft, 25, 7, 130, 96);
                graphics.DrawEllipse(guide, 12, 1, 145, 108);
                using (var shadow = RoundedCard(46, 25, 107, 69, 7))
                using (var frame = RoundedCard(44, 22, 107, 69, 7))
                {
                    graphics.FillPath(faint, shadow); graphics.FillPath(white, frame); graphics.DrawPath(icon, frame);
                }
                graphics.DrawLine(guide, 45, 37, 150, 37);
                for (int i = 0; i < 3; i++) graphics.FillEllipse(faint, 52 + i * 6, 28, 2.5f, 2.5f);
                graphics.FillRectangle(soft, 53, 45, 17, 36);
                graphics.FillRectangle(tint, 77, 45, 64, 24);
                graphics.FillRectangle(faint, 77, 75, 43, 2);
                graphics.FillRectangle(soft, 77, 80, 30, 2);
                graphics.DrawLine(icon, 93, 92, 93, 100); graphics.DrawLine(icon, 104, 92, 104, 100);
                accentPen.StartCap = accentPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                graphics.DrawLine(icon, 82, 101, 115, 101);
                using (var phone = RoundedCard(2, 36, 29, 33, 5))
                {
                    graphics.FillPath(white, phone); graphics.DrawPath(icon, phone);
                }
                graphics.FillRectangle(tint, 8, 43, 17, 12);
                graphics.FillRectangle(faint, 8, 60, 12, 2);
                // One-unit dashes with three-unit gaps make the link line dotted.
                accentPen.DashPattern = new float[] { 1, 3 };
                graphics.DrawLine(accentPen, 33, 53, 43, 53);
                graphics.FillEllipse(white, 128, 8, 26, 26);
                graphics.DrawEllipse(guide, 128, 8, 26, 26);
                // Reset to solid so the badge arcs are not dotted.
                accentPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                graphics.DrawArc(accentPen, 133, 13, 16, 16, 210, 120);
                graphics.DrawArc(accentPen, 136, 16, 10, 10, 210, 120);
                graphics.FillEllipse(accent, 139.5f, 24, 3, 3);
            }
        }

        /// <summary>
        /// Builds a rounded rectangle from four quarter arcs of diameter 2×radius, clockwise from
        /// the top-left; CloseFigure adds the straight edges between them.
        /// </summary>
        private static System.Drawing.Drawing2D.GraphicsPath RoundedCard(float x, float y, float width, float height, float radius)
        {
            float d = radius * 2;
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddArc(x, y, d, d, 180, 90); path.AddArc(x + width - d, y, d, d, 270, 90);
            path.AddArc(x + width - d, y + height - d, d, d, 0, 90); path.AddArc(x, y + height - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }
    }

    /// <summary>
    /// DWM attribute 2 is the non-client rendering policy and 33 the window corner preference; the
    /// results of the DWM calls are discarded.
    /// </summary>
    internal static class StudentReceiverWindowStyle
    {
        private const int NcRenderingPolicy = 2;
        private const int WindowCornerPreference = 33;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct FrameMargins
        {
            public int Left, Right, Top, Bottom;
        }

        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr handle, ref FrameMargins margins);

        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr handle, int attribute, ref int value, int size);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr handle, int message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends WM_NCLBUTTONDOWN with HTCAPTION and the cursor's screen position packed as
        /// low-word X and high-word Y, so Windows starts its move loop as if the title bar were
        /// pressed. Capture is released first so the control under the mouse does not keep it.
        /// </summary>
        internal static void BeginTitleDrag(Form form)
        {
            if (form == null || form.IsDisposed || form.Disposing || !form.TopLevel || !form.IsHandleCreated)
                return;
            ReleaseCapture();
            Point cursor = Cursor.Position;
            int screenPoint = (cursor.X & 0xffff) | ((cursor.Y & 0xffff) << 16);
            SendMessage(form.Handle, 0xa1, new IntPtr(2), new IntPtr(screenPoint));
        }

        internal static void UseSquareCorners(Form form)
        {
            if (form.IsDisposed || !form.IsHandleCreated) return;
            FrameMargins margins = new FrameMargins();
            // Zero margins keep the DWM frame out of the client area; corner preference 1 asks
            // Windows not to round the corners.
            DwmExtendFrameIntoClientArea(form.Handle, ref margins);
            int square = 1;
            DwmSetWindowAttribute(form.Handle, WindowCornerPreference, ref square, sizeof(int));
        }

        internal static void Apply(Form form, bool joined)
        {
            if (form.IsDisposed || !form.IsHandleCreated) return;
            // When joined, corners are not rounded and non-client rendering is disabled (both 1);
            // otherwise both revert to 0, meaning default corners and rendering by window style.
            int policy = joined ? 1 : 0;
            DwmSetWindowAttribute(form.Handle, WindowCornerPreference, ref policy, sizeof(int));
            DwmSetWindowAttribute(form.Handle, NcRenderingPolicy, ref policy, sizeof(int));
        }
    }
}
