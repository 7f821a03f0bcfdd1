// Stands in for the outside AntdUI library: SVG text store and rendering through NuGet Svg.
using System.Collections.Generic;
using System.Drawing;
using Svg;

namespace AntdUI
{
    public static class SvgDb
    {
        /// <summary>SVG text of each emoji, keyed by the emoji string.</summary>
        public static Dictionary<string, string> Emoji { get; set; }
    }

    public static class SvgExtend
    {
        /// <summary>Renders SVG text scaled to a width x height bitmap.</summary>
        public static Bitmap SvgToBmp(string svg, int width, int height)
        {
            SvgDocument document = SvgDocument.FromSvg<SvgDocument>(svg);
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                document.Draw(graphics, new SizeF(width, height));
            }
            return bitmap;
        }
    }
}
