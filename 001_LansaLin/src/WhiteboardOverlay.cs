/*
 * Shows a bitmap with per-pixel alpha over an owner form, as a borderless, click-through window
 * that does not take focus. Present copies the image into a cached premultiplied-ARGB bitmap and
 * moves those bytes into a GDI DIB section selected into a memory DC. It then hands that DC to
 * UpdateLayeredWindow. The GDI objects are rebuilt only when the image size changes and are freed
 * by ReleaseSurface.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LansaLin
{
    internal sealed class WhiteboardOverlay : Form
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UpdateLayeredWindow(IntPtr window, IntPtr destinationDc, ref Point destination, ref Size size, IntPtr sourceDc, ref Point source, uint key, ref Blend blend, uint flags);

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr CreateCompatibleDC(IntPtr dc);

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr CreateDIBSection(IntPtr dc, ref BitmapInfo info, uint usage, out IntPtr bits, IntPtr section, uint offset);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr dc, IntPtr item);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr item);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr dc);

        /// <summary>
        /// Mirrors the 40-byte BITMAPINFOHEADER that CreateDIBSection reads.
        /// </summary>
        private struct BitmapInfo
        {
            internal uint HeaderSize;
            internal int Width, Height;
            internal ushort Planes, BitCount;
            internal uint Compression, ImageSize;
            internal int XPels, YPels;
            internal uint ColorsUsed, ColorsImportant;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Blend
        {
            internal byte Operation, Flags, ConstantAlpha, AlphaFormat;
        }

        private IntPtr memoryDc;
        private IntPtr dib;
        private IntPtr previousBitmap;
        private IntPtr pixels;
        private Bitmap surface;
        private byte[] buffer;

        internal WhiteboardOverlay()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parameters = base.CreateParams;
                // WS_EX_LAYERED enables UpdateLayeredWindow, WS_EX_TRANSPARENT lets mouse input
                // pass through, and WS_EX_NOACTIVATE leaves focus on the owner.
                parameters.ExStyle |= 0x00080000 | 0x20 | 0x08000000;
                return parameters;
            }
        }

        internal void Present(Form owner, Bitmap image, Rectangle bounds)
        {
            // An invisible owner, a missing image or empty bounds hides the overlay instead of
            // drawing.
            if (!owner.Visible || image == null || bounds.Width <= 0 || bounds.Height <= 0) { Hide(); return; }
            EnsureSurface(image.Size);
            using (Graphics drawing = Graphics.FromImage(surface))
            {
                // SourceCopy replaces the cached pixels, transparent ones included, instead of
                // blending the new frame over the previous one.
                drawing.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                drawing.DrawImageUnscaled(image, Point.Empty);
            }
            BitmapData data = surface.LockBits(new Rectangle(Point.Empty, surface.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            try
            {
                // The pixels pass through the managed buffer because Marshal.Copy needs an array
                // on one side. At 32 bits per pixel both layouts use width×4 bytes per row from
                // the top, so a straight copy lines up.
                Marshal.Copy(data.Scan0, buffer, 0, buffer.Length);
                Marshal.Copy(buffer, 0, pixels, buffer.Length);
            }
            finally { surface.UnlockBits(data); }

            Bounds = bounds;
            // Showing with the owner keeps the overlay above that form.
            if (!Visible) Show(owner);
            Point destination = bounds.Location, source = Point.Empty;
            Size size = image.Size;
            // AlphaFormat 1 (AC_SRC_ALPHA) marks the source as premultiplied, matching the PArgb
            // surface; flag 2 is ULW_ALPHA.
            var blend = new Blend { ConstantAlpha = 255, AlphaFormat = 0x01 };
            if (!UpdateLayeredWindow(Handle, IntPtr.Zero, ref destination, ref size, memoryDc, ref source, 0, ref blend, 0x00000002))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        private void EnsureSurface(Size size)
        {
            if (surface != null && surface.Size == size) return;
            ReleaseSurface();
            // A negative height makes a top-down DIB, matching the row order of the locked bitmap.
            var info = new BitmapInfo
            {
                HeaderSize = 40, Width = size.Width, Height = -size.Height,
                Planes = 1, BitCount = 32
            };
            memoryDc = CreateCompatibleDC(IntPtr.Zero);
            dib = CreateDIBSection(memoryDc, ref info, 0, out pixels, IntPtr.Zero, 0);
            if (memoryDc == IntPtr.Zero || dib == IntPtr.Zero) { ReleaseSurface(); throw new Win32Exception(Marshal.GetLastWin32Error()); }
            previousBitmap = SelectObject(memoryDc, dib);
            surface = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
            // checked makes an oversized image throw OverflowException instead of allocating a
            // wrapped length.
            buffer = new byte[checked(size.Width * size.Height * 4)];
        }

        private void ReleaseSurface()
        {
            // The original bitmap is selected back before the DIB is deleted, since a GDI object
            // still selected into a DC should not be deleted.
            if (previousBitmap != IntPtr.Zero) SelectObject(memoryDc, previousBitmap);
            if (dib != IntPtr.Zero) DeleteObject(dib);
            if (memoryDc != IntPtr.Zero) DeleteDC(memoryDc);
            if (surface != null) surface.Dispose();
            // Zeroing every handle means a later call, such as from Dispose after a failed
            // rebuild, skips every release.
            memoryDc = dib = previousBitmap = pixels = IntPtr.Zero;
            surface = null; buffer = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) ReleaseSurface();
            base.Dispose(disposing);
        }
    }
}
