/*
 * Immutable description of what a screen capture targets: a screen area, an external window, a
 * single colour or a single image. Instances come only from the static factories, which validate
 * their arguments. ToWithHandle derives a copy that keeps every field except the handle.
 */
using System;
using System.Drawing;

namespace LansaLin.Screen
{
    internal class ScreenTargetStruct
    {
        /// <summary>
        /// Shared instance with an empty region; NewScreenArea, by contrast, rejects regions with
        /// no size.
        /// </summary>
        public static readonly ScreenTargetStruct SCREEN_AREA = new ScreenTargetStruct(
            SCREEN_TARGET_FLAG.SCREEN_AREA, IntPtr.Zero, Color.Empty, null, Rectangle.Empty);
        public readonly SCREEN_TARGET_FLAG flag;
        public readonly IntPtr handle;
        public readonly Color color;
        public readonly Image image;
        public readonly Rectangle region;
        private ScreenTargetStruct(SCREEN_TARGET_FLAG Flag, IntPtr Handle, Color color, Image image, Rectangle region)
        {
            this.flag = Flag;
            this.handle = Handle;
            this.color = color;
            this.image = image;
            this.region = region;
        }

        public static ScreenTargetStruct NewScreenArea(Rectangle region)
        {
            // A zero or negative width or height is refused.
            if (region.Width <= 0 || region.Height <= 0)
                throw new ArgumentOutOfRangeException("region");
            return new ScreenTargetStruct(SCREEN_TARGET_FLAG.SCREEN_AREA, IntPtr.Zero, Color.Empty, null, region);
        }
        public static ScreenTargetStruct NewExternalWindow(IntPtr TargetHandle, bool TargetOnly)
        {
            // A zero handle is refused here, as it is in ToWithHandle.
            if (TargetHandle == IntPtr.Zero)
                throw new NotSupportedException();

            // TargetOnly selects EXTERNAL_ONLY_WINDOW; otherwise the flag is
            // EXTERNAL_SINGLE_WINDOW.
            return new ScreenTargetStruct(TargetOnly ?
                SCREEN_TARGET_FLAG.EXTERNAL_ONLY_WINDOW : SCREEN_TARGET_FLAG.EXTERNAL_SINGLE_WINDOW, TargetHandle, Color.Empty, null, Rectangle.Empty);
        }
        public static ScreenTargetStruct NewSingleColor(Color color)
        {
            return new ScreenTargetStruct(SCREEN_TARGET_FLAG.SINGLE_COLOR, IntPtr.Zero, color, null, Rectangle.Empty);
        }
        public static ScreenTargetStruct NewSingleImage(Image image)
        {
            return new ScreenTargetStruct(SCREEN_TARGET_FLAG.SINGLE_IMAGE, IntPtr.Zero, Color.Empty, image, Rectangle.Empty);
        }
        public static ScreenTargetStruct ToWithHandle(ScreenTargetStruct target, IntPtr TargetHandle)
        {
            if (TargetHandle == IntPtr.Zero)
                throw new NotSupportedException();
            return new ScreenTargetStruct(target.flag, TargetHandle, target.color, target.image, target.region);
        }
    }
}
