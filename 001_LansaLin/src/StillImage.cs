/*
 * Exposes the big pause bitmap from resources as the paused-screen image.
 */
using System.Drawing;

namespace LansaLin
{
    internal static class StillImage
    {
        public static Bitmap ScreenPausedImage { get { return LansaLinRes.img_pausebig; } }
        static readonly object LOCK_OBJ = new object();
    }
}
