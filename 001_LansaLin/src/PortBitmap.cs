/*
 * Wraps a System.Drawing.Bitmap and owns it. Dispose disposes the bitmap, and ToBitmap returns the
 * same instance, not a copy. Static factories build bitmaps from a size and format, a fill colour,
 * encoded image data or raw pixel rows. The copy helpers draw the source through a Graphics, which
 * also converts the pixel format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace LansaLin {
  class PortBitmap : IDisposable {
    /// <summary>
    /// These values are cast straight to System.Drawing.Imaging.PixelFormat, so each must equal the
    /// matching PixelFormat member.
    /// </summary>
    public enum PortPixelFormat {
      Format16bppRgb565 = 0x021006,
      Format24bppRgb = 0x021808,
      Format32bppArgb = 0x26200A
    }

    private System.Drawing.Bitmap myBitmap;
    /// <summary>
    /// Takes ownership of bmp without copying it.
    /// </summary>
    private PortBitmap(Bitmap bmp) { myBitmap = bmp; }
    public PortBitmap(int w, int h, PortPixelFormat ppf) { myBitmap = NewBitmap(w, h, ppf); }

    public void Dispose() {
      Utils.SafeDispose(ref myBitmap);
    }

    public System.Drawing.Bitmap ToBitmap() {
      return myBitmap;
    }
    public System.Drawing.Size   Size {
      get { return myBitmap.Size;  }
    }
    public int Width {
      get { return myBitmap.Width; }
    }
    public int Height {
      get { return myBitmap.Height; }
    }

    public PortGraphics GetGraphics() {
      // The returned PortGraphics owns this Graphics and disposes it when the PortGraphics itself
      // is disposed.
      Graphics  g = Graphics.FromImage(myBitmap);
      g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
      return new PortGraphics(g);
    }

    public static PortBitmap FromBitmap(Bitmap bmp) {
      if (bmp == null)
        return null;
      else
        return new PortBitmap(bmp);
    }
    public static PortBitmap FromSingleColor(int w, int h, PortPixelFormat ppf, Color color) {
      Bitmap bmp = new System.Drawing.Bitmap(w, h, (System.Drawing.Imaging.PixelFormat)ppf);
      Graphics g = Graphics.FromImage(bmp);
      g.Clear(color);
      Utils.SafeDispose(ref g);
      return new PortBitmap(bmp);
    }
    public static PortBitmap FromStream(MemoryStream ms) {
      // GDI+ needs the stream to stay open as long as the image is in use. A decoded image that
      // isn't a Bitmap yields null.
      var image = Image.FromStream(ms);
      if (image is System.Drawing.Bitmap) {
        var    result = FromBitmap((System.Drawing.Bitmap)image);
        return result;
      }
      return null;
    }
    public static PortBitmap FromStream(int w, int h, byte[] data) {
      MemoryStream  ms = new System.IO.MemoryStream(data);
      Image  imageOrg = Image.FromStream(ms);

      // A size mismatch draws a scaled copy and disposes the decoded original. When the size
      // already matches, the image still reads from the MemoryStream created here.
      if (w != imageOrg.Width || h != imageOrg.Height) {
        Bitmap  bmp = new Bitmap(imageOrg, new Size(w, h));
        Utils.SafeDispose(ref imageOrg);
        imageOrg = bmp;
      }
      return new PortBitmap((Bitmap)imageOrg);
    }
    /// <summary>
    /// Source rows are taken as tightly packed, w*bytes long with no padding, while destination
    /// rows start at the bitmap's Stride. Example: w=3 at 24 bpp gives 9-byte source rows written
    /// to rows with a stride of 12. data must hold at least w*h*bytes.
    /// </summary>
    public static PortBitmap FromPixelBuffer(int w, int h, PortPixelFormat ppf, byte[] data)
    {
      Bitmap    bmp = NewBitmap(w, h, ppf);
      var    bmpData = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, bmp.PixelFormat);
      IntPtr    scan0 = bmpData.Scan0;
      // Despite the variable name, this holds bytes per pixel: 2, 3 or 4.
      int     bitsPerPixel = GetBitsPerPixel(ppf);

      var     srcYBaseUnit = w * bitsPerPixel;
      for (int y = 0; y < h; ++y) {
        var   dstLineStart = scan0 + y * bmpData.Stride;
        var   srcLineStart = y * srcYBaseUnit;
        var   byteLen = w * bitsPerPixel;
        Marshal.Copy(data, srcLineStart, dstLineStart, byteLen);
      }

      // The bits must be unlocked before the bitmap can be drawn or used elsewhere.
      bmp.UnlockBits(bmpData);
      return new PortBitmap(bmp);
    }

    // ここから static

    static Bitmap   NewBitmap(int w, int h, PortPixelFormat ppf)
    {
      Bitmap result = new System.Drawing.Bitmap(w, h, (System.Drawing.Imaging.PixelFormat)ppf);
      return result;
    }
    static int   GetBitsPerPixel(PortPixelFormat ppf)
    {
      switch (ppf) {
      case PortPixelFormat.Format16bppRgb565: return 2;
      case PortPixelFormat.Format24bppRgb: return 3;
      case PortPixelFormat.Format32bppArgb: return 4; // ARGB というのは「ア・アール・ジー・ビー」と読むのが普通だそうよ
      // Any other value returns 0 after D.NeverHere.
      default: D.NeverHere(); return 0;
      }
    }

    // src -> new Bitmap
    public static PortBitmap BitmapClone(PortBitmap src, PortPixelFormat ppf) {
      // Makes a new bitmap in the target format and draws src onto it at 0,0, so the pixel format
      // is converted during the draw.
      var   result = new PortBitmap(src.Width, src.Height, ppf);
      BitmapCopyTo(src.myBitmap, result.myBitmap, 0, 0);
      return result;
    }

    // src --> dst
    public static void BitmapCopyTo(PortBitmap src, PortGraphics dst, int SrcLeft, int SrcTop) {
      PortGraphics.BitmapCopyTo(src.myBitmap, dst, SrcLeft, SrcTop);
    }
    // src --> dst
    public static void BitmapCopyTo(PortBitmap src, PortBitmap dst, int SrcLeft, int SrcTop) {
      BitmapCopyTo(src.myBitmap, dst.myBitmap, SrcLeft, SrcTop);
    }
    // src --> dst
    public static void BitmapCopyTo(Image src, Bitmap dst, int SrcLeft, int SrcTop) {
      try {
        Graphics    g = Graphics.FromImage(dst);
        PortGraphics.BitmapCopyTo(src, g, SrcLeft, SrcTop);
        Utils.SafeDispose(ref g);
      }
      catch (Exception e) {
        // Drawing errors are logged and swallowed, so the caller gets no signal that the copy
        // failed.
        D.Dump(D.LEVEL.ERROR, e);
      }
    }
    // 同フォーマットで別インスタンスにコピー
    public static Bitmap BitmapClone(Image src, PixelFormat format)
    {
      var bmp = new System.Drawing.Bitmap(src.Width, src.Height, format);
      BitmapCopyTo(src, bmp, 0, 0);
      return bmp;
    }
    public static Bitmap BitmapResize(Image src, System.Drawing.Size sz)
    {
      // new Bitmap(w, h) is created in 32bppArgb, whatever the format of src. DrawImage stretches
      // src to fill it.
      var     destbmp = new Bitmap(sz.Width, sz.Height);
      Graphics  g = Graphics.FromImage((Image)destbmp);
      g.DrawImage(src,0,0,sz.Width,sz.Height);
      g.Dispose();
      return destbmp;
    }
  } // class PortBitmap

} // namespace LansaLin
