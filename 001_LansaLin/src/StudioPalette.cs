using System.Drawing;

namespace LansaLin
{
    /// <summary>
    /// The studio's light theme colours. Accent and TeacherChatText are named colours because the
    /// chat font colour is stored by Color.Name and read back with Color.FromName.
    /// </summary>
    internal static class StudioPalette
    {
        public static readonly Color Accent = Color.RoyalBlue;
        public static readonly Color Canvas = Color.FromArgb(243, 245, 248);
        public static readonly Color Surface = Color.FromArgb(255, 255, 255);
        public static readonly Color SurfaceRaised = Color.FromArgb(249, 250, 251);
        public static readonly Color Border = Color.FromArgb(218, 224, 232);
        public static readonly Color Text = Color.FromArgb(31, 41, 55);
        public static readonly Color TextMuted = Color.FromArgb(107, 114, 128);
        public static readonly Color TitleBar = Color.FromArgb(255, 255, 255);
        public static readonly Color TitleBarDivider = Color.FromArgb(229, 231, 235);
        public static readonly Color Danger = Color.FromArgb(220, 38, 38);
        public static readonly Color Success = Color.FromArgb(22, 163, 74);
        public static readonly Color NoticeText = Color.FromArgb(180, 83, 9);
        public static readonly Color ChatPermission = Color.FromArgb(234, 88, 12);
        public static readonly Color TeacherChatText = Color.MediumVioletRed;

        /// <summary>The accent laid over white at the given percent (0 white, 100 the accent).</summary>
        public static Color AccentTint(int percent)
        {
            return Color.FromArgb(
                255 - (255 - Accent.R) * percent / 100,
                255 - (255 - Accent.G) * percent / 100,
                255 - (255 - Accent.B) * percent / 100);
        }
    }
}
