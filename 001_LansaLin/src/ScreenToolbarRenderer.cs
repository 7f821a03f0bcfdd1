/*
 * Paints screen toolbars flat. Item backgrounds become rounded light or accent-tinted pills,
 * separators become thin vertical rules, and the overflow button becomes a three-dot glyph. The
 * strip border is a bottom divider, plus a top line when the strip sits in the capture title bar.
 * Button, split-button and drop-down backgrounds all share PaintButton.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    internal sealed class ScreenToolbarRenderer : ToolStripProfessionalRenderer
    {
        internal ScreenToolbarRenderer() : base(new ModernToolStripColorTable()) { RoundedEdges = false; }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e) { PaintButton(e); }
        protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e) { PaintButton(e); }
        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e) { PaintButton(e); }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            ModernTheme.DrawUiText(e.Graphics, e.Text, e.TextFont, e.TextRectangle, e.TextColor, true);
        }

        private static void PaintButton(ToolStripItemRenderEventArgs e)
        {
            ToolStripButton button = e.Item as ToolStripButton;
            bool selected = button != null && button.Checked;
            bool recording = e.Item.Name == "tsbRecord";
            // Idle or disabled items get no background. The record button is the exception and is
            // always painted, so its state stays visible.
            if (!recording && (!e.Item.Enabled || (!selected && !e.Item.Selected && !e.Item.Pressed))) return;
            Color fill = selected ? StudioPalette.AccentTint(12) : Color.FromArgb(242, 245, 249);
            // The record button's fill is border grey when disabled, danger red while checked, and
            // otherwise the same light grey as a hovered item.
            if (recording) fill = !e.Item.Enabled ? StudioPalette.Border : selected ? StudioPalette.Danger : Color.FromArgb(242, 245, 249);
            // The pill starts one pixel down and ends two pixels short of the bottom, with 6-pixel
            // corners.
            using (System.Drawing.Drawing2D.GraphicsPath path = StudioCard.CreateRoundedPath(new Rectangle(0, 1, e.Item.Width - 1, e.Item.Height - 3), 6))
            using (Brush brush = new SolidBrush(fill))
            {
                var oldSmoothing = e.Graphics.SmoothingMode;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                e.Graphics.FillPath(brush, path);
                // Smoothing is restored so later text and image drawing on the same Graphics is
                // unaffected.
                e.Graphics.SmoothingMode = oldSmoothing;
            }
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            using (Pen pen = new Pen(Color.FromArgb(225, 231, 239)))
                e.Graphics.DrawLine(pen, e.Item.Width / 2, 9, e.Item.Width / 2, e.Item.Height - 9);
        }

        protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // The surface is filled first because PaintButton draws nothing for an idle item.
            using (Brush surface = new SolidBrush(StudioPalette.Surface))
                e.Graphics.FillRectangle(surface, new Rectangle(Point.Empty, e.Item.Size));
            PaintButton(e);
            var oldSmoothing = e.Graphics.SmoothingMode;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Three 3-pixel dots, 5 pixels apart, centred on the button.
            using (Brush brush = new SolidBrush(StudioPalette.TextMuted))
                for (int dot = -1; dot <= 1; dot++)
                    e.Graphics.FillEllipse(brush, e.Item.Width / 2f + dot * 5f - 1.5f, e.Item.Height / 2f - 1.5f, 3, 3);
            e.Graphics.SmoothingMode = oldSmoothing;
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Only a strip hosted by the capture title bar gets the 1-pixel top line.
            if (e.ToolStrip.Parent != null && e.ToolStrip.Parent.Name == "captureTitleBar")
                using (Brush brush = new SolidBrush(SystemColors.ActiveBorder))
                    e.Graphics.FillRectangle(brush, 0, 0, e.ToolStrip.ClientSize.Width, 1);
            using (Pen pen = new Pen(Color.FromArgb(228, 233, 240)))
                e.Graphics.DrawLine(pen, 0, e.ToolStrip.Height - 1, e.ToolStrip.Width, e.ToolStrip.Height - 1);
        }
    }
}
