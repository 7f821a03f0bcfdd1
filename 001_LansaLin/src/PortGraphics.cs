/*
 * Wraps a System.Drawing.Graphics and owns it, disposing it in FreeRessources. Each drawing call
 * makes its own pen or brush from the given colour and width and disposes it before returning.
 * Strokes get round caps and joins. Path drawing and filling are delegated to PortPath. DrawArrow
 * fills a path built by PortPath.AddLineArrow. The static ArrowPoly computes a seven-point arrow
 * outline from a start point, an end point and a line width.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D; // for NONE, SMOOTH

namespace LansaLin {
  class PortGraphics : DisposableClass {
    private System.Drawing.Graphics myGraphics;
    public PortGraphics(Graphics g) { myGraphics = g; }

    protected override void FreeRessources() {
      myGraphics.Dispose();
    }

    public void   Clear(Color c) { this.myGraphics.Clear(c); }

    /// <summary>
    /// SourceCopy overwrites destination pixels, including alpha. SourceOver blends the drawn
    /// colour over what is already there.
    /// </summary>
    public bool   SrcCopy {
      get { return myGraphics.CompositingMode == System.Drawing.Drawing2D.CompositingMode.SourceCopy; }
      set {
        if (value)
          myGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
        else
          myGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
      }
    }
    /// <summary>
    /// True switches to anti-aliasing, high-quality pixel offset and high-quality compositing.
    /// False returns to no smoothing and the defaults.
    /// </summary>
    public bool   HighQualityDrawing {
      set {
        myGraphics.SmoothingMode = value ? SmoothingMode.AntiAlias : SmoothingMode.None;
        myGraphics.PixelOffsetMode = value ? PixelOffsetMode.HighQuality: PixelOffsetMode.Default;
        myGraphics.CompositingQuality = value ? CompositingQuality.HighQuality : CompositingQuality.Default;
      }
    }

    /// <summary>
    /// Round caps and joins keep the ends and corners of wide strokes rounded instead of square.
    /// </summary>
    private static void ConfigureStrokePen(Pen pen) {
      pen.StartCap = LineCap.Round;
      pen.EndCap = LineCap.Round;
      pen.LineJoin = LineJoin.Round;
    }

    public void DrawPath(PortPath path, Color color, int DotSize, bool smoothMode=false) {
      var   pen = new System.Drawing.Pen(color, DotSize);
      try {
        ConfigureStrokePen(pen);
        // smoothMode is passed through unchanged to PortPath.Draw2Graphics.
        path.Draw2Graphics(myGraphics, pen, smoothMode);
      } finally {
        pen.Dispose();
      }
    }
    public void   FillPath(PortPath path, Color color) {
      var   brush = new System.Drawing.SolidBrush(color);
      path.Fill2Graphics(myGraphics, brush);
      brush.Dispose();
    }
    public void   DrawText(string text, Point location, string FontName, Color color, int DotSize) {
      // Saving and restoring the state keeps the TextRenderingHint change from lasting beyond this
      // call, even if DrawString throws.
      var savedGraphicsState = myGraphics.Save();
      try {
        myGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        // Font(string, float) measures DotSize in points.
        using (var font = new Font(FontName, DotSize))
        using (var brush = new System.Drawing.SolidBrush(color))
          myGraphics.DrawString(text, font, brush, location);
      } finally {
        myGraphics.Restore(savedGraphicsState);
      }
    }
    public void   DrawLine(Point pt1, Point pt2, Color color, int DotSize) {
      var   pen = new System.Drawing.Pen(color, DotSize);
      try {
        ConfigureStrokePen(pen);
        myGraphics.DrawLine(pen, pt1, pt2);
      } finally {
        pen.Dispose();
      }
    }
    public void DrawArrow(Point pt1, Point pt2, Color color, int dotSize) {
      using (var path = new PortPath()) {
        path.AddLineArrow(pt1, pt2, dotSize);
        FillPath(path, color);
      }
    }
    public static PointF[] ArrowPoly(PointF start, PointF end, int lineWidth, int arrowMultiplier) {
      float dx = end.X - start.X;
      float dy = end.Y - start.Y;
      float length = (float)Math.Sqrt((double)(dx * dx + dy * dy));
      // A width of zero or less is treated as 1.
      float outLine = Math.Max(1, lineWidth);
      float halfOutLine = outLine / 2;
      // A segment shorter than 0.01 has no usable direction, so a square of side outLine centred
      // on start is returned.
      if (length < 0.01f) {
        return new PointF[] {
          new PointF(start.X - halfOutLine, start.Y - halfOutLine),
          new PointF(start.X + halfOutLine, start.Y - halfOutLine),
          new PointF(start.X + halfOutLine, start.Y + halfOutLine),
          new PointF(start.X - halfOutLine, start.Y + halfOutLine),
        };
      }
      float unitX = dx / length;
      float unitY = dy / length;
      float perpX = -unitY;
      float perpY = unitX;
      // The head is at least 8 long and never longer than the whole segment. Example: (0,0) to
      // (100,0) with width 4 and multiplier 3 gives head = min(100, max(8, 12)) = 12, which puts
      // the head base at (88,0).
      float head = Math.Min(length, Math.Max(8f, outLine * arrowMultiplier));
      // Continuing the example: min(6.6, max(4, 6)) = 6. The points are (0,2), (88,2), (88,6),
      // (100,0), (88,-6), (88,-2) and (0,-2): along the shaft, out to a barb, to the tip, and back
      // along the other side.
      float innerSpread = Math.Min(head * 0.55f, Math.Max(4f, outLine * 1.5f));
      float headBaseX = end.X - unitX * head;
      float headBaseY = end.Y - unitY * head;
      return new PointF[] {
        new PointF(start.X + perpX * halfOutLine, start.Y + perpY * halfOutLine),
        new PointF(headBaseX + perpX * halfOutLine, headBaseY + perpY * halfOutLine),
        new PointF(headBaseX + perpX * innerSpread, headBaseY + perpY * innerSpread),
        end,
        new PointF(headBaseX - perpX * innerSpread, headBaseY - perpY * innerSpread),
        new PointF(headBaseX - perpX * halfOutLine, headBaseY - perpY * halfOutLine),
        new PointF(start.X - perpX * halfOutLine, start.Y - perpY * halfOutLine),
      };
    }
    public void   DrawRectangle(int x, int y, int w, int h, Color color, int DotSize) {
      var   pen = new System.Drawing.Pen(color, DotSize);
      try {
        ConfigureStrokePen(pen);
        myGraphics.DrawRectangle(pen, x, y, w, h);
      } finally {
        pen.Dispose();
      }
    }
    public void DrawEllipse(int x, int y, int w, int h, Color color, int DotSize) {
      var pen = new System.Drawing.Pen(color, DotSize);
      try {
        ConfigureStrokePen(pen);
        myGraphics.DrawEllipse(pen, x, y, w, h);
      } finally {
        pen.Dispose();
      }
    }
    public void FillRectangle(int x, int y, int w, int h, Color color) {
      var brush = new System.Drawing.SolidBrush(color);
      myGraphics.FillRectangle(brush, x, y, w, h);
      brush.Dispose();
    }
    public void FillEllipse(int x, int y, int w, int h, Color color) {
      var brush = new System.Drawing.SolidBrush(color);
      myGraphics.FillEllipse(brush, x, y, w, h);
      brush.Dispose();
    }
    public static void   BitmapCopyTo(Image src, PortGraphics dst, int SrcLeft, int SrcTop) {
      BitmapCopyTo(src, dst.myGraphics, SrcLeft, SrcTop);
    }
    /// <summary>
    /// Draws src at its own size with its top-left corner at (SrcLeft, SrcTop). Drawing errors are
    /// logged and swallowed.
    /// </summary>
    public static void BitmapCopyTo(Image src, Graphics dst, int SrcLeft, int SrcTop) {
      try {
        dst.DrawImage(src, SrcLeft, SrcTop, src.Width, src.Height);
      }
      catch (Exception e) {
        D.Dump(D.LEVEL.ERROR, e);
      }
    }
  } // class PortGraphics
} // namespace
