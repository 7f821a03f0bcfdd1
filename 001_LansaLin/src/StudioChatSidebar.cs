/*
 * Paints a light sidebar panel with a gray one-pixel line along its right edge. Its top-left
 * corner is rounded by clipping the window region, and SetSquareTopLeft switches that corner to
 * square.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LansaLin
{
    internal sealed class StudioChatSidebar : Panel
    {
        private bool squareTopLeft;

        internal void SetSquareTopLeft(bool value)
        {
            if (squareTopLeft == value)
                return;
            squareTopLeft = value;
            // Rebuilds or clears the region right away, so the corner changes without waiting for
            // a real resize.
            OnResize(EventArgs.Empty);
        }

        internal StudioChatSidebar()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.FromArgb(250, 250, 250);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (squareTopLeft)
            {
                // The old region is disposed only after it has been replaced, and a null region
                // shows the full rectangle.
                Region oldRegion = Region;
                Region = null;
                if (oldRegion != null)
                    oldRegion.Dispose();
                return;
            }
            if (Width < 16 || Height < 16)
                return;
            using (GraphicsPath path = new GraphicsPath())
            {
                // An arc in a 24-pixel box, swept 90 degrees from 180, gives a 12-pixel radius
                // that ends at (12,0), where the top edge begins.
                path.AddArc(0, 0, 24, 24, 180, 90);
                path.AddLine(12, 0, Width, 0);
                path.AddLine(Width, 0, Width, Height);
                path.AddLine(Width, Height, 0, Height);
                path.CloseFigure();
                Region oldRegion = Region;
                Region = new Region(path);
                if (oldRegion != null)
                    oldRegion.Dispose();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen border = new Pen(Color.FromArgb(224, 224, 224)))
            {
                e.Graphics.DrawLine(border, Width - 1, 0, Width - 1, Height);
            }
        }
    }
}
