/*
 * Paints a SplitContainer's splitter as a flat surface-colored strip with a one-pixel
 * border-colored line down its horizontal center, skipping this when either panel is collapsed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    internal sealed class StudioReceiverSplitContainer : SplitContainer
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Panel1Collapsed || Panel2Collapsed)
                return;
            Rectangle bounds = SplitterRectangle;
            using (Brush surface = new SolidBrush(StudioPalette.Surface))
                e.Graphics.FillRectangle(surface, bounds);
            int centerX = bounds.Left + bounds.Width / 2;
            using (Pen divider = new Pen(StudioPalette.Border, 1F))
                e.Graphics.DrawLine(divider, centerX, bounds.Top, centerX, bounds.Bottom - 1);
        }
    }
}
