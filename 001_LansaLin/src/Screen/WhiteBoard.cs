/*
 * Keeps an ordered list of whiteboard items (stroked or filled paths and text lines) and renders
 * them, the shape being dragged and a mouse cursor onto a PortBitmap. MouseDown records the style,
 * size, color and start point. MouseMove extends a freehand path through AddToTrack. MouseUp
 * finishes it, and AdoptWhiteBoard commits either that path or a shape built by CreateShape, then
 * resets the drawing state. UpdateBitmap draws committed items in insertion order, then the
 * in-progress shape, then the cursor. List items own their paths, which are disposed when undo or
 * clear removes them.
 */
using System;
using System.Drawing;
using System.Linq;

namespace LansaLin.Screen
{
    /// <summary>bitmap上に描画を行うクラスです。</summary>
    internal class WhiteBoard : IDisposable
    {
        /// <summary>
        /// An item is either a path or, when path is null, a text line; for text, DotSize holds the
        /// font size.
        /// </summary>
        public class WhiteBoardStruct
        {
            public PortPath path;
            public bool fill;
            public bool smooth;
            public byte DotSize;
            public Color color;
            public string txt;
            public string FontName;
            public Point location;
        }

        #region private メンバ変数
        private bool myIsTeacher;
        private bool myIsMouseDown;
        /// <summary>
        /// Where and when the cursor was last drawn; IsCursorOut compares them with the current
        /// position.
        /// </summary>
        private Point myReservePos = new Point(0,0);
        /// <summary>
        /// Smoothed freehand position kept as floats, so small fractional moves add up across
        /// events.
        /// </summary>
        private PointF filteredStrokePoint;
        /// <summary>
        /// Last point actually appended to the freehand path; used to drop points closer than 2
        /// pixels.
        /// </summary>
        private Point lastStrokePoint;
        private System.Collections.Generic.LinkedList<WhiteBoardStruct> myWhiteBoard;
        private PortBitmap myMouseCursor = null;

        /// <summary>
        /// Freehand stroke being built; null until the first accepted move, and handed to the list
        /// on commit.
        /// </summary>
        private PortPath myPath4Follow;
        private Point myStartPos;
        private Point myEndPos;
        private DrawStyleType myDrawStyle;
        private byte myDotSize;
        private Color myColor;
        private long myReservePosTicks = 0;
        #endregion

        /// <summary>instance を初期化</summary>
        /// <param name="MouseCursor">MouseCursorのグラフィック(ビットマップ)</param>
        public WhiteBoard(PortBitmap MouseCursor)
        {
            myMouseCursor = MouseCursor;
            // Running the commit step here leaves the draw style NONE, dot size 0, color black and
            // the start position at int.MinValue.
            AdoptWhiteBoard();
        }

        #region IDisposable 実装
        /// <summary>リソースの廃棄</summary>
        public void Dispose()
        {
            // Disposes every committed path and then the unfinished freehand path.
            this.ClearWhiteBoard();
            ClearObject();
        }

        private void ClearObject()
        {
            Utils.SafeDispose(ref myPath4Follow);
        }
        #endregion

        #region public プロパティ

        public bool IsEmpty
        {
            get
            {
                // A stroke in progress counts as content even when nothing is committed yet.
                if (myWhiteBoard != null && myWhiteBoard.Count > 0) return false;
                if (myIsMouseDown) return false;
                return true;
            }
        }
        public bool IsCursorOut
        {
            get
            {
                // True only when the cursor has not moved since it was last drawn and more than
                // one second has passed since that draw; each draw restarts the timer, so frequent
                // redraws keep it false.
                if (myReservePos == myEndPos)
                {
                    long duration = DateTime.Now.Ticks - myReservePosTicks;
                    return duration > TimeSpan.TicksPerSecond /*1秒*/;
                }
                return false;
            }
        }
        public System.Collections.Generic.LinkedList<WhiteBoardStruct> WhiteBaordList
        {
            get
            {
                // Returns the live list, not a copy, and it may be null.
                return myWhiteBoard;
            }
        }
        #endregion

        #region public 関数
        /// <summary>Whiteboardの情報をクリアする</summary>
        public void ClearWhiteBoard()
        {
            myDrawStyle = DrawStyleType.NONE;

            #region 履歴を消す
            if (myWhiteBoard != null)
            {
                // Removes from the end, disposing each path; an exception on one item is swallowed
                // and the loop goes on.
                while (myWhiteBoard.Count > 0)
                {
                    try
                    {
                        PortPath path = myWhiteBoard.Last.Value.path;
                        myWhiteBoard.RemoveLast();
                        Utils.SafeDispose(ref path);
                        path = null;
                    }
                    catch { ; }
                }
            }
            Utils.SafeClear(ref myWhiteBoard);
            #endregion 履歴を消す

            // Also cancels any drag in progress, so DrawBoard draws nothing until the next
            // MouseDown.
            myIsMouseDown = false;

            Utils.SafeDispose(ref myPath4Follow);
        }

        /// <summary>Whiteboardの情報を戻す</summary>
        public void UndoWhiteBoard()
        {
            // Removes only the most recent item, path or text; text items have a null path.
            if (myWhiteBoard == null) return;
            if (myWhiteBoard.Count == 0) return;
            #region 削除
            try
            {
                PortPath path = myWhiteBoard.Last.Value.path;
                myWhiteBoard.RemoveLast();
                Utils.SafeDispose(ref path);
            }
            catch { ; }
            #endregion 削除
        }

        /// <summary>マウスボタンが押されたときの処理(描画領域の中で)</summary>
        /// <param name="pt">画像内座標</param>
        public void MouseDown(Point pt, DrawStyleType DrawStyle, byte DotSize, Color color)
        {
            myIsMouseDown = true;
            myStartPos = pt;
            // Both tracking points start at the press point, so the first move is filtered and
            // measured from there.
            this.filteredStrokePoint = pt;
            this.lastStrokePoint = pt;
            myEndPos = pt;
            myDrawStyle = DrawStyle;
            myDotSize = DotSize;
            myColor = color;
        }
        /// <summary>マウスポインタが移動したときの処理(描画領域の中で)</summary>
        /// <param name="pt">画像内座標</param>
        public void MouseMove(Point pt)
        {
            // The cursor position is updated on every move, drawing or not.
            myEndPos = pt;
            if (myIsMouseDown)
            {
                AddToTrack(pt);
            }
        }
        /// <summary>マウスボタンが話されたときの処理(描画領域の中で)</summary>
        /// <param name="pt">画像内座標</param>
        public void MouseUp(Point pt)
        {
            myEndPos = pt;
            if (myIsMouseDown)
            {
                // finish bypasses the smoothing filter so the stroke ends exactly at the release
                // point.
                AddToTrack(pt, true);
                AdoptWhiteBoard();
                myIsMouseDown = false;
            }
        }
        public void AddTextLine(string txt, string FontName, byte FontSize, Color color, Point location)
        {
            WhiteBoardStruct wbs = new WhiteBoardStruct();
            wbs.path = null;
            wbs.fill = false;
            wbs.smooth = false;
            // Text goes straight into the list without touching the current stroke; DotSize
            // carries the font size.
            wbs.DotSize = FontSize;
            wbs.color = color;
            wbs.txt = txt;
            wbs.FontName = FontName;
            wbs.location = location;
            if (myWhiteBoard == null)
            {
                myWhiteBoard = new System.Collections.Generic.LinkedList<WhiteBoardStruct>();
            }
            myWhiteBoard.AddLast(wbs);
        }
        public bool IsChanged => true;
        /// <summary>描画/表示のbitmapを取得</summary>
        /// <param name="bmp"></param>
        /// <param name="clear"></param>
        public void UpdateBitmap(PortBitmap bmp, bool clear = true)
        {
            using (var gw = bmp.GetGraphics())
            {
                gw.HighQualityDrawing = true;
                // With clear, the bitmap starts transparent; UpdateBitmapWithBaseImage skips this
                // and draws over existing pixels.
                if (clear) gw.Clear(Color.Transparent);
                UpdateBitmap(gw);
            }
        }
        public void UpdateBitmapWithBaseImage(PortBitmap bmp)
        {
            using (var gw = bmp.GetGraphics())
            {
                gw.HighQualityDrawing = true;
                UpdateBitmap(gw);
            }
        }

        private void UpdateBitmap(PortGraphics gw)
        {
            var copyMode = gw.SrcCopy;

            #region Whiteboard情報の描画
            if (myWhiteBoard != null)
            {
                foreach (WhiteBoardStruct wbs in myWhiteBoard)
                {
                    Color color;
                    // The transparency key and Color.Transparent switch SrcCopy on for this item
                    // only, and it is turned off again after the item.
                    if (wbs.color == SCREEN_CONST.TRANSPARENCY_KEY || wbs.color == Color.Transparent)
                    {
                        color = Color.Transparent;
                        gw.SrcCopy = true;
                    }
                    else
                    {
                        color = wbs.color;
                    }
                    if (wbs.path != null)
                    {
                        if (wbs.fill)
                        {
                            gw.FillPath(wbs.path, color);
                        }
                        else
                        {
                            gw.DrawPath(wbs.path, color, wbs.DotSize, wbs.smooth);
                        }
                    }
                    else if (wbs.txt != null)
                    {
                        gw.DrawText(wbs.txt, wbs.location, wbs.FontName, color, wbs.DotSize);
                    }
                    if (color == Color.Transparent)
                    {
                        gw.SrcCopy = false;
                    }
                }
            }
            #endregion Whiteboard情報の描画

            // The shape being dragged is drawn on top of all committed items.
            DrawBoard(gw);

            #region MouseCursorの描画
            // The cursor is drawn only at non-negative coordinates, when it has not timed out, and
            // when Config.IsTeacher is false.
            if (myMouseCursor != null && myEndPos.X >= 0 && myEndPos.Y >= 0 && !IsCursorOut && !Config.IsTeacher)
            {
                PortBitmap.BitmapCopyTo(myMouseCursor, gw, myEndPos.X, myEndPos.Y);
                // Recording position and time here is what IsCursorOut later measures against.
                myReservePos = myEndPos;//僅かな移動時のチラつき防止
                myReservePosTicks = DateTime.Now.Ticks;
            }
            #endregion MouseCursorの描画
        }
        #endregion

        #region private 関数
        private void AddToTrack(Point pt, bool finish = false)
        {
            // Only FOLLOW builds a path during the drag; the other shapes are built from start and
            // end points at commit or preview time.
            switch (myDrawStyle)
            {
                case DrawStyleType.NONE:
                    return;
                case DrawStyleType.FOLLOW:
                    if (!finish)
                    {
                        // Filter tremor to keep strokes smooth.
                        double deltaX = pt.X - this.filteredStrokePoint.X;
                        double deltaY = pt.Y - this.filteredStrokePoint.Y;
                        var movement = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                        var smoothing = Math.Min(0.85, 0.25 + movement / 20.0);
                        this.filteredStrokePoint = new PointF(
                            (float)(this.filteredStrokePoint.X + deltaX * smoothing),
                            (float)(this.filteredStrokePoint.Y + deltaY * smoothing));
                        pt = Point.Round(this.filteredStrokePoint);

                        var pixelDeltaX = pt.X - this.lastStrokePoint.X;
                        var pixelDeltaY = pt.Y - this.lastStrokePoint.Y;
                        // A squared distance below 4 means under 2 pixels; e.g. a 2-pixel raw move
                        // gives smoothing 0.35, a filtered shift of 0.7, rounding to 1 pixel, so
                        // the point is skipped.
                        if (pixelDeltaX * pixelDeltaX + pixelDeltaY * pixelDeltaY < 4)
                        {
                            return;
                        }
                    }

                    // The finishing point is always appended, whatever its distance.
                    this.lastStrokePoint = pt;

                    if (myPath4Follow == null)
                    {
                        // The first accepted point creates the path with a segment from the press
                        // point.
                        myPath4Follow = new PortPath();
                        myPath4Follow.AddLine(myStartPos, pt);
                    }
                    else
                    {
                        myPath4Follow.LineTo(pt);
                    }

                    return;
                default:
                    return;
            }
        }

        /// <summary>mouseUp処理時の補正</summary>
        private void AdoptWhiteBoard()
        {
            PortPath path = null;
            bool fill = false;
            // Only freehand strokes are stored as smooth.
            bool smooth = myDrawStyle == DrawStyleType.FOLLOW;

            if (myPath4Follow != null)
            {
                // Ownership moves to the list item; the field is nulled so ClearObject below does
                // not dispose the committed path.
                path = myPath4Follow;
                myPath4Follow = null;
            }
            else
            {
                path = CreateShape(out fill);
            }

            // A null path, from NONE or another style CreateShape does not handle, commits
            // nothing.
            if (path != null)
            {
                if (myWhiteBoard == null)
                {
                    myWhiteBoard = new System.Collections.Generic.LinkedList<WhiteBoardStruct>();
                }
                WhiteBoardStruct wbs = new WhiteBoardStruct();
                wbs.path = path;
                wbs.fill = fill;
                wbs.smooth = smooth;
                wbs.DotSize = myDotSize;
                wbs.color = myColor;
                wbs.txt = null;
                wbs.FontName = null;
                wbs.location = Point.Empty;
                myWhiteBoard.AddLast(wbs);
            }

            // These reset values make later moves add nothing until the next MouseDown.
            myDrawStyle = DrawStyleType.NONE;
            myDotSize = 0;
            myColor = Color.Black;
            myStartPos.X = myStartPos.Y = int.MinValue;

            ClearObject();
        }

        /// <summary> mouseUpとしての自由な線/図形オプジェクトを生成 </summary>
        private PortPath CreateShape(out bool fill)
        {
            // Only ARROW, F_RECT and F_ELLIPSE are filled; LINE, RECT and ELLIPSE are stroked.
            fill = myDrawStyle == DrawStyleType.ARROW ||
                   myDrawStyle == DrawStyleType.F_RECT ||
                   myDrawStyle == DrawStyleType.F_ELLIPSE;

            var path = new PortPath();
            // Example: start (50,40) and end (10,70) give x=10, y=40, w=40, h=30, so dragging in
            // any direction gives the same box.
            var x = Math.Min(myStartPos.X, myEndPos.X);
            var y = Math.Min(myStartPos.Y, myEndPos.Y);
            var w = Math.Abs(myStartPos.X - myEndPos.X);
            var h = Math.Abs(myStartPos.Y - myEndPos.Y);
            switch (myDrawStyle)
            {
                case DrawStyleType.LINE: path.AddLine(myStartPos, myEndPos); break;
                case DrawStyleType.ARROW: path.AddLineArrow(myStartPos, myEndPos, myDotSize); break;
                case DrawStyleType.RECT: path.AddRectangle(x, y, w, h); break;
                case DrawStyleType.F_RECT: path.AddRectangle(x, y, w, h); break;
                case DrawStyleType.ELLIPSE: path.AddEllipse(x, y, w, h); break;
                case DrawStyleType.F_ELLIPSE: path.AddEllipse(x, y, w, h); break;
                // Unhandled styles such as NONE and FOLLOW dispose the new path and return null.
                default: path.Dispose(); return null;
            }
            return path;
        }

        /// <summary>マウスで指定された外枠/図形を描画</summary>
        private void DrawBoard(PortGraphics graphics)
        {
            // The preview is drawn only while the button is held.
            if (!myIsMouseDown)
            {
                return;
            }

            // SrcCopy is set for every preview: on for transparent colors, off otherwise.
            var color = myColor == SCREEN_CONST.TRANSPARENCY_KEY ? Color.Transparent : myColor;
            graphics.SrcCopy = color == Color.Transparent;
            try
            {
                if (myDrawStyle == DrawStyleType.FOLLOW)
                {
                    if (myPath4Follow != null)
                    {
                        graphics.DrawPath(myPath4Follow, color, myDotSize, true);
                    }

                    return;
                }

                bool fill;
                // A fresh preview shape is built on every redraw and disposed right after drawing.
                using (var path = this.CreateShape(out fill))
                {
                    if (path == null)
                    {
                        return;
                    }

                    if (fill)
                    {
                        graphics.FillPath(path, color);
                    }
                    else
                    {
                        graphics.DrawPath(path, color, myDotSize, false);
                    }
                }
            }
            finally
            {
                // Runs in finally so the graphics does not keep SrcCopy on after a transparent
                // preview, even if drawing throws.
                RestoreSourceCopy(graphics, color);
            }
        }

        private static void RestoreSourceCopy(PortGraphics g, Color color)
        {
            // Only a transparent color switched SrcCopy on, so only then is it turned off.
            if (color == Color.Transparent)
            {
                g.SrcCopy = false;
            }
        }
        #endregion
    }
}
