// Stands in for the outside AntdUI library: global settings, primary colour and localisation.
using System;
using System.Drawing;
using System.Drawing.Text;

namespace AntdUI
{
    public enum TMode
    {
        /// <summary>
        /// Only Light is defined here, unlike AntdUI, whose TMode also has Dark.
        /// </summary>
        Light
    }

    public enum DpiMode
    {
        Compatible
    }

    public static class Config
    {
        private static float? dpi;

        public static TMode Mode { get; set; }
        public static DpiMode DpiMode { get; set; }
        public static bool Animation { get; set; }
        public static bool ShadowEnabled { get; set; }
        public static bool FocusBorderEnabled { get; set; }
        public static bool TextRenderingHighQuality { get; set; }
        public static TextRenderingHint TextRenderingHint { get; set; } = TextRenderingHint.SystemDefault;

        /// <summary>Scale of the screen against 96 DPI (1.25 at 120 DPI), read once.</summary>
        public static float Dpi
        {
            get
            {
                if (dpi == null)
                {
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        dpi = graphics.DpiX / 96F;
                    }
                }
                return dpi.Value;
            }
        }
    }

    public static class Style
    {
        /// <summary>Colour of filled tracks and switches whose own Fill is unset.</summary>
        internal static Color Primary { get; private set; } = Color.FromArgb(22, 119, 255);

        public static void SetPrimary(Color primary)
        {
            Primary = primary;
        }
    }

    public interface ILocalization
    {
        string GetLocalizedString(string key);
    }

    public static class Localization
    {
        public static ILocalization Provider { get; set; }

        internal static string Get(string key)
        {
            return Provider?.GetLocalizedString(key) ?? key;
        }
    }
}
