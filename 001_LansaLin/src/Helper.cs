using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace LansaLin
{
    internal static class Helper
    {
        /// <summary>
        /// Stretches the spacer label over the room the other visible items leave, so the items
        /// after it sit at the right edge of the strip.
        /// </summary>
        public static void ToolStripJustity(ToolStrip strip, ToolStripLabel spacer)
        {
            if (strip == null || spacer == null)
                return;
            int used = spacer.Margin.Horizontal;
            foreach (ToolStripItem item in strip.Items)
            {
                if (item != spacer && item.Available)
                    used += item.Width + item.Margin.Horizontal;
            }
            spacer.AutoSize = false;
            // A pixel is kept free so that rounding never pushes the last item into the overflow.
            spacer.Width = Math.Max(0, strip.DisplayRectangle.Width - used - 1);
        }

        /// <summary>Opens an http(s) address in the default browser; false when it is no such address.</summary>
        public static bool OpenURL(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return false;
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            return true;
        }
    }
}
