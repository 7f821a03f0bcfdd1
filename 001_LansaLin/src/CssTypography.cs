using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// Measures and draws UI text the same way (GDI text through TextRenderer), so a measured
    /// block fits exactly where it is drawn. The Graphics translation is kept for scrolled panels.
    /// </summary>
    internal static class CssTypography
    {
        private const TextFormatFlags BaseFlags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding
            | TextFormatFlags.PreserveGraphicsTranslateTransform | TextFormatFlags.PreserveGraphicsClipping;
        private const TextFormatFlags WrapFlags = TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;

        /// <summary>The width of the widest single word, so a wrapped block never splits a word.</summary>
        public static int MeasureWordWidth(Graphics graphics, string text, Font font)
        {
            int width = 0;
            foreach (string word in (text ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                width = Math.Max(width, TextRenderer.MeasureText(graphics, word, font, Size.Empty, BaseFlags).Width);
            }
            return width;
        }

        /// <summary>The height of the text wrapped at the given width.</summary>
        public static float MeasureHeight(Graphics graphics, string text, Font font, int width)
        {
            return TextRenderer.MeasureText(graphics, text ?? string.Empty, font,
                new Size(Math.Max(1, width), int.MaxValue), BaseFlags | WrapFlags).Height;
        }

        /// <summary>Wrapped text starts at the top of the bounds; a single line is centred vertically.</summary>
        public static void Draw(Graphics graphics, string text, Font font, Rectangle bounds, Color color,
            bool centered, bool wrap, bool ellipsis = false)
        {
            TextFormatFlags flags = BaseFlags | (centered ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
            flags |= wrap ? WrapFlags : TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
            if (ellipsis)
                flags |= TextFormatFlags.EndEllipsis;
            TextRenderer.DrawText(graphics, text ?? string.Empty, font, bounds, color, flags);
        }
    }
}
