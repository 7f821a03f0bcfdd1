/*
 * Captures a shared screen target on one background thread and streams whiteboard drawing events
 * on a second thread, passing both to an IUIClient4Grabber. SetGrabbing installs a target and
 * starts both threads. The bitmap thread then sends either a captured frame, at most every 500 ms,
 * or a single color/image packet, depending on the target kind. The whiteboard thread drains a
 * queue filled by MouseDown, MouseMove, MouseUp, text, clear and undo calls. Both threads send
 * only while myOnAir holds all three flags, and no frames go out during a stroke. Capture
 * rectangles are multiplied by static scale factors so logical coordinates map to physical pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using LansaLin.Client;

using IntPtr = System.IntPtr;

namespace LansaLin.Screen
{
    sealed class Grabber : IDisposable
    {
        /// <summary>
        /// Bit set of ONAIR, SIZE_OK and TARGET_OK. Frames and whiteboard batches go out only when
        /// it equals ALL.
        /// </summary>
        Grabber.ScreenOnAirFlagType myOnAir;
        IUIClient4Grabber myClient;

        /// <summary>
        /// The current capture target. Null means nothing is shared, and IsDead then reports true.
        /// </summary>
        ScreenTargetStruct myTarget = null;
        /// <summary>
        /// Bumped on every target change. The bitmap thread compares its own copy with this value
        /// to detect a new target and resend a single color or image.
        /// </summary>
        int myTargetCounter = 0;

        PortThread myThread4Bitmap = null;
        /// <summary>
        /// Time of the last enqueued frame, used to keep frames at least 500 ms apart.
        /// </summary>
        DateTime myLastBitmapSent = DateTime.MinValue;

        /// <summary>
        /// True between MouseDown and MouseUp. The bitmap thread sends nothing while it is set.
        /// </summary>
        bool myWhiteBoardWorking = false;
        /// <summary>
        /// Pending whiteboard items. The whiteboard thread takes the whole queue and leaves null
        /// behind, so AddMouseBoard creates a new queue on its next call.
        /// </summary>
        Queue<MouseBoardDataStruct> myMouseBoardList = null;

        /// <summary>
        /// Points buffered by MouseMove until AddMouseBoard folds them into one MOUSE_MOVE item.
        /// </summary>
        LinkedList<Point> myMouseMoveList = null;
        int myMouseMoveCount;
        /// <summary>
        /// During a stroke this is MOUSE_DOWN_FLAG combined with the draw style; otherwise it is
        /// plain MOUSE_DOWN_FLAG.
        /// </summary>
        PACKET.WHITEBOARD_CODE myMouseDownType;

        PortThread myThread4MouseBoard = null;
        AutoResetEvent myThread4MouseBoardEvent = null;

        /// <summary>
        /// Ratio of physical to logical desktop pixels. These are static, so all instances share
        /// them, and each constructor recomputes them through ScaleInit.
        /// </summary>
        static float myScaleX;
        static float myScaleY;
        bool mySaveBitmap;

        public Grabber(IUIClient4Grabber client)
        {
            myClient = client;
            // Starts with SIZE_OK and TARGET_OK set and ONAIR clear, so nothing is sent until
            // OnAir is switched on.
            myOnAir = ScreenOnAirFlagType.ALL & ~ScreenOnAirFlagType.ONAIR;
            myTarget = null;

            myThread4Bitmap = new PortThread(PORT_THREAD_PRIORITY.BELOW_NORMAL,
                "ScreenGrabberThread", SafeThreadFunc4Bitmap);

            myMouseMoveList = new LinkedList<Point>();
            myMouseMoveCount = 0;
            myMouseDownType = PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FLAG;

            myThread4MouseBoard = new PortThread(PORT_THREAD_PRIORITY.BELOW_NORMAL,
                "ScreenGrabberMouseBoard", SafeThreadFunc4MouseBoard);
            // Auto-reset, so each Set releases one wait of the whiteboard thread.
            myThread4MouseBoardEvent = new AutoResetEvent(false);

            ScaleInit();
        }
        protected readonly object LOCK_OBJ = new object();
        public void Dispose()
        {
            Utils.SafeDispose(ref myThread4Bitmap);

            Utils.SafeDispose(ref myThread4MouseBoard);
            Utils.SafeClear(ref myMouseBoardList);
            Utils.SafeDispose(ref myThread4MouseBoardEvent);

            GC.SuppressFinalize(this);
        }

        internal ScreenTargetStruct PreviewTarget
        {
            get { return myTarget; }
        }

        /// <summary>
        /// Maps a rectangle from logical to physical pixels using the scale factors, with 1 in
        /// place of a factor that is not positive. For example, at 1.25 the rectangle (100, 80,
        /// 800, 600) becomes (125, 100, 1000, 750).
        /// </summary>
        internal static Rectangle PreviewBounds(Rectangle area)
        {
            float xscale = myScaleX > 0f ? myScaleX : 1f;
            float yscale = myScaleY > 0f ? myScaleY : 1f;
            return new Rectangle(
                (int)(area.X * xscale),
                (int)(area.Y * yscale),
                (int)(area.Width * xscale),
                (int)(area.Height * yscale));
        }

        /// <summary>
        /// Installs a new target and bumps the counter; null stops sharing. Both worker threads are
        /// started on the first non-null target and keep running afterwards.
        /// </summary>
        public void SetGrabbing(ScreenTargetStruct target)
        {
            myTarget = target;
            ++myTargetCounter;

            // A null target makes IsDead true, so the bitmap thread sends one screen-clear and
            // then idles.
            if (target == null)
                return;

            if (myThread4Bitmap.IsAlive == false)
                myThread4Bitmap.Start();

            if (myThread4MouseBoard.IsAlive == false)
                myThread4MouseBoard.Start();
        }
        /// <summary>
        /// Changes the region of a screen-area target only. A missing target, another target kind
        /// or an empty region leaves everything unchanged. Otherwise a new target object replaces
        /// the old one and the counter is bumped.
        /// </summary>
        public void UpdateScreenRegion(Rectangle region)
        {
            ScreenTargetStruct target = myTarget;
            if (target == null || target.flag != SCREEN_TARGET_FLAG.SCREEN_AREA || region.Width <= 0 || region.Height <= 0)
                return;
            myTarget = ScreenTargetStruct.NewScreenArea(region);
            ++myTargetCounter;
        }

        /// <summary>
        /// Shrinks a region so its scaled size fits within 1920x1080, keeping X and Y, with a
        /// minimum of 64x48. GetBitmapFromScreenRegion returns null above that cap. For example, at
        /// scale 1 a 2560x1440 region gives scale min(1, 0.75, 0.75) = 0.75 and becomes 1920x1080.
        /// An empty or negative size gives Rectangle.Empty.
        /// </summary>
        public static Rectangle NormalizeRegionForCapture(Rectangle region)
        {
            if (region.Width <= 0 || region.Height <= 0)
                return Rectangle.Empty;

            // The scaled size is clamped to at least 1, so the divisions below stay finite even if
            // a scale factor is zero.
            double requestedWidth = Math.Max(1d, region.Width * myScaleX);
            double requestedHeight = Math.Max(1d, region.Height * myScaleY);
            double scale = Math.Min(1d, Math.Min(1920d / requestedWidth, 1080d / requestedHeight));
            return new Rectangle(
                region.X,
                region.Y,
                Math.Max(64, (int)Math.Floor(region.Width * scale)),
                Math.Max(48, (int)Math.Floor(region.Height * scale)));
        }

        // 화이트 보드 - 화면 공유 중 => 마우스 포인터를 그림을 그린다.
        public void SetMouseBoardStart()
        {
            // Starts the whiteboard thread if needed, without installing a capture target.
            if (myThread4MouseBoard.IsAlive == false)
                myThread4MouseBoard.Start();
        }

        /// <summary>
        /// ONAIR is driven by OnAir, and SIZE_OK and TARGET_OK by their matching setters. ALL is
        /// all three together.
        /// </summary>
        [Flags()]
        enum ScreenOnAirFlagType
        {
            ONAIR = 1 << 0,
            SIZE_OK = 1 << 1,
            TARGET_OK = 1 << 2,

            ALL = ONAIR | SIZE_OK | TARGET_OK
        }

        public bool OnAir
        {
            get { return ((myOnAir & ScreenOnAirFlagType.ONAIR) != 0); }
            set { SetOnAir(ScreenOnAirFlagType.ONAIR, value); }
        }
        public bool SizeOk
        {
            get { return ((myOnAir & ScreenOnAirFlagType.SIZE_OK) != 0); }
            set { SetOnAir(ScreenOnAirFlagType.SIZE_OK, value); }
        }
        public bool TargetOk
        {
            set { SetOnAir(ScreenOnAirFlagType.TARGET_OK, value); }
        }

        /// <summary>
        /// Sets or clears one flag. Setting ONAIR is refused while IsDead, so sharing cannot go
        /// live without a valid target. Whenever the result reaches ALL, the whiteboard event is
        /// signalled so data queued while off air gets sent.
        /// </summary>
        void SetOnAir(ScreenOnAirFlagType flag, bool value)
        {
            if (value)
            {
                if (flag == ScreenOnAirFlagType.ONAIR && IsDead)
                    return;

                myOnAir |= flag;
            }
            else
            {
                myOnAir &= ~flag;
            }
            if (myOnAir == ScreenOnAirFlagType.ALL)
                myThread4MouseBoardEvent.Set();
        }

        /// <summary>
        /// Asks the bitmap thread to write the next sent frame to a .bmp file in the current
        /// directory. The request clears itself after one save.
        /// </summary>
        public void SaveBitmap()
        {
            mySaveBitmap = true;
        }

        /// <summary>
        /// Runs thread4bitmap and restarts it after any ordinary exception, waiting one second each
        /// time. Only the 1st, 100th, 200th and later hundredth errors are logged.
        /// OutOfMemoryException is rethrown, and a thread abort leaves the loop.
        /// </summary>
        void SafeThreadFunc4Bitmap()
        {
            int runtime_error_count = 0;
            for (; ; )
            {
                try
                {
                    thread4bitmap();
                }
                catch (ThreadAbortException)
                {
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    if (++runtime_error_count == 1 || (runtime_error_count % 100) == 0)
                    {
                        D.Dump(D.LEVEL.ERROR, e);
                    }
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Polls every 50 ms. While off air or dead, it sends EnqueueScreenControlClear once per
        /// such period. bSendScreenControlClear remembers that this was sent and also forces a
        /// single color or image to be resent when sharing resumes. Single color and image targets
        /// are resent only on a new target counter, a changed window size or after a clear. Screen
        /// and window targets are captured at most every 500 ms.
        /// </summary>
        void thread4bitmap()
        {
            bool bSendScreenControlClear = false;
            int nTargetCounter = 0;
            Size SizeSingleImage = Size.Empty;
            for (; ; )
            {
                if (IsDead || OnAir == false)
                {
                    if (bSendScreenControlClear == false)
                    {
                        myClient.EnqueueScreenControlClear();
                        bSendScreenControlClear = true;
                    }
                    Thread.Sleep(50);
                    continue;
                }
                // ONAIR is set and the target is alive here, but SIZE_OK or TARGET_OK is missing
                // or a stroke is active, so the loop waits without sending a clear.
                if (myOnAir != ScreenOnAirFlagType.ALL ||
                    myWhiteBoardWorking) // 화이트 보드 모드일 때는 전송하면 안된다.
                {
                    Thread.Sleep(50);
                    continue;
                }
                Bitmap bitmap = null;

                if (myTarget.flag == SCREEN_TARGET_FLAG.SINGLE_COLOR ||
                    myTarget.flag == SCREEN_TARGET_FLAG.SINGLE_IMAGE)
                {
                    Rectangle TargetRect;
                    // The packet size follows the target window's rectangle. GetWndRect reports a
                    // fixed rectangle for a hidden window, so hiding or showing the window changes
                    // the size and triggers a resend.
                    GetWndRect(out TargetRect);
                    if (bSendScreenControlClear == true ||
                        nTargetCounter != myTargetCounter ||
                        TargetRect.Size.Equals(SizeSingleImage) == false)
                    {
                        bSendScreenControlClear = false;
                        nTargetCounter = myTargetCounter;
                        SizeSingleImage = TargetRect.Size;
                        byte[] single_image;
                        if (myTarget.flag == SCREEN_TARGET_FLAG.SINGLE_COLOR)
                            single_image = PacketMaker.MakeControlSingleImageColor(SizeSingleImage, myTarget.color);
                        else
                            single_image = PacketMaker.MakeControlSingleImage(SizeSingleImage, myTarget.image);
                        myClient.EnqueueScreenControlSingleImage(single_image);
                    }

                    Thread.Sleep(50);
                    continue;
                }
                else
                {
                    if (myTarget.flag != SCREEN_TARGET_FLAG.SCREEN_AREA &&
                        myTarget.flag != SCREEN_TARGET_FLAG.WINDOW_AREA &&
                        myTarget.flag != SCREEN_TARGET_FLAG.WINDOW_ONLY) // 타당성 확인
                    {
                        D.NeverHere();
                        Thread.Sleep(50);
                        continue;
                    }
                    // Frames are spaced by comparing the time since myLastBitmapSent with 500.
                    if (Utils.GetElapsedNow(myLastBitmapSent) < 500)
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    try
                    {
                        // A screen-area target with an empty region falls through to the last
                        // branch and is captured as a window through myTarget.handle.
                        if (myTarget.flag == SCREEN_TARGET_FLAG.SCREEN_AREA && myTarget.region.IsEmpty == false)
                        {
                            bitmap = GetBitmapFromScreenRegion(myTarget.region, PixelFormat.Format24bppRgb);
                        }
                        else if (myTarget.flag == SCREEN_TARGET_FLAG.WINDOW_AREA)
                        {
                            bitmap = GetBitmapFromWindowDirect(myTarget.handle, PixelFormat.Format24bppRgb);
                        }
                        else
                        {
                            bitmap = GetBitmapFromWindowScreen(myTarget.handle, PixelFormat.Format24bppRgb);
                        }
                    }
                    catch (Exception e)
                    {
                        // A capture exception is logged and handled like a failed capture: the
                        // loop sleeps and tries again.
                        D.Write(D.LEVEL.CRITICAL, e.ToString());
                        bitmap = null;
                    }
                    if (bitmap == null)
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    try
                    {
                        // The finally below disposes the bitmap as soon as EnqueueScreenBitmap
                        // returns, so the client must take what it needs during that call.
                        myClient.EnqueueScreenBitmap(bitmap);
                        // A sent frame ends the off-air period, so the next pause sends a fresh
                        // clear.
                        bSendScreenControlClear = false;
                        myLastBitmapSent = DateTime.Now;
                        if (mySaveBitmap)
                        {
                            mySaveBitmap = false;
                            bitmap.Save("화면공유 " + DateTime.Now.ToString("yyyy년 MM월 dd일 HH시 mm분 ss초") + ".bmp");
                        }
                    }
                    finally
                    {
                        Utils.SafeDispose(ref bitmap);
                    }
                }
            }
        }

        //--------------------------------------------------------------
        // 화이트 보드 - 화면 공유 중 => 마우스 포인터를 그린다.
        void SafeThreadFunc4MouseBoard()
        {
            // Unlike the bitmap thread, this wrapper does not restart. Any exception is logged
            // once and the whiteboard thread ends; SetGrabbing and SetMouseBoardStart start it
            // again only when IsAlive is false.
            try
            {
                Thread4MouseBoard();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
            }
        }
        /// <summary>
        /// Waits until all on-air flags are set, then blocks on the event. Each wake swaps out the
        /// whole queue under LOCK_OBJ and sends it as one batch outside the lock, so callers can
        /// keep queueing meanwhile. A wake with nothing queued just goes back to waiting.
        /// </summary>
        void Thread4MouseBoard()
        {
            for (; ; )
            {
                if (myOnAir != ScreenOnAirFlagType.ALL)
                {
                    Thread.Sleep(50);
                    continue;
                }

                myThread4MouseBoardEvent.WaitOne();

                Queue<MouseBoardDataStruct> list;
                lock (LOCK_OBJ)
                {
                    if (myMouseBoardList == null)
                        continue;

                    list = myMouseBoardList;
                    myMouseBoardList = null;
                }

                myClient.EnqueueWhiteBoard(list);
            }
        }
        //--------------------------------------------------------------
        // Interface with MVC
        public void ClearMouseBoard()
        {
            // AddMouseBoard drops every unsent item ahead of a clear before queueing it.
            MouseBoardDataStruct mbd = new MouseBoardDataStruct();
            mbd.wbcode = PACKET.WHITEBOARD_CODE.CLEAR_WHITEBOARD;
            mbd.bytes = PacketMaker.MakeWhiteBoardClear();

            AddMouseBoard(mbd);
        }
        public void UndoMouseBoard()
        {
            // Queued like any other item, after any buffered mouse moves.
            MouseBoardDataStruct mbd = new MouseBoardDataStruct();
            mbd.wbcode = PACKET.WHITEBOARD_CODE.UNDO_WHITEBOARD;
            mbd.bytes = PacketMaker.MakeWhiteBoardUndo();

            AddMouseBoard(mbd);
        }

        /// <summary>
        /// Starts a stroke, so bitmap frames stop until MouseUp. The down code is MOUSE_DOWN_FLAG
        /// ORed with the draw style's byte value.
        /// </summary>
        public void MouseDown(Point pt, DrawStyleType DrawStyle, byte DotSize, int color)
        {
            myWhiteBoardWorking = true;
            myMouseDownType = PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FLAG
                | (PACKET.WHITEBOARD_CODE)((byte)DrawStyle);

            MouseBoardDataStruct mbd = new MouseBoardDataStruct();
            mbd.wbcode = myMouseDownType;
            mbd.bytes = PacketMaker.MakeMouseDown(myMouseDownType, pt, DotSize, color);

            AddMouseBoard(mbd);
        }
        public void MouseUp(Point pt)
        {
            // Ends the stroke, resumes frames and resets the down code. Buffered moves are queued
            // ahead of the MOUSE_UP item.
            myWhiteBoardWorking = false;
            myMouseDownType = PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FLAG;

            MouseBoardDataStruct mbd = new MouseBoardDataStruct();
            mbd.wbcode = PACKET.WHITEBOARD_CODE.MOUSE_UP;
            mbd.bytes = PacketMaker.MakeMouseUp(pt);

            AddMouseBoard(mbd);
        }
        public void AddTextLine(string txt, string FontName, byte FontSize, int color, Point location)
        {
            MouseBoardDataStruct mbd = new MouseBoardDataStruct();
            mbd.wbcode = PACKET.WHITEBOARD_CODE.ADD_TEXT_LINE;
            // Text lines travel through the same ordered queue as strokes.
            mbd.bytes = PacketMaker.MakeAddTextLine(txt, FontName, FontSize, color, location);

            AddMouseBoard(mbd);
        }
        public void MouseMove(Point pt)
        {
            // Buffers the point under LOCK_OBJ. Unless the down code equals MOUSE_DOWN_FOLLOW, the
            // list is emptied first, so only the latest point survives.
            lock (LOCK_OBJ)
            {
                if (myMouseMoveList == null)
                    myMouseMoveList = new LinkedList<Point>();
                if (myMouseDownType != PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FOLLOW)
                {
                    myMouseMoveList.Clear();
                }

                ++myMouseMoveCount;
                myMouseMoveList.AddLast(pt);
            }
            // The count keeps growing while off air. Once fully on air, a count of two or more
            // flushes the buffer through AddMouseBoard(null), which resets the count to zero.
            if (myOnAir != ScreenOnAirFlagType.ALL)
                return;

            if (myMouseMoveCount >= 2)
            {
                AddMouseBoard(null);
            }
        }

        /// <summary>
        /// Under LOCK_OBJ, first folds buffered moves into one MOUSE_MOVE item so they stay ahead
        /// of the new item, then enqueues mbd; a null mbd only flushes the moves. A CLEAR item
        /// empties the queue before it is added. The thread is signalled only when fully on air;
        /// otherwise SetOnAir signals it later.
        /// </summary>
        void AddMouseBoard(MouseBoardDataStruct mbd)
        {
            lock (LOCK_OBJ)
            {
                if (myMouseBoardList == null)
                    myMouseBoardList = new Queue<MouseBoardDataStruct>();

                myMouseMoveCount = 0;
                if (myMouseMoveList != null && myMouseMoveList.Count > 0)
                {
                    MouseBoardDataStruct mm = new MouseBoardDataStruct();
                    mm.wbcode = PACKET.WHITEBOARD_CODE.MOUSE_MOVE;
                    mm.bytes = PacketMaker.MakeMouseMove(myMouseMoveList);
                    myMouseBoardList.Enqueue(mm);

                    // MouseMove recreates the list if this leaves it null.
                    Utils.SafeClear(ref myMouseMoveList);
                }

                if (mbd != null)
                {
                    if (mbd.wbcode == PACKET.WHITEBOARD_CODE.CLEAR_WHITEBOARD)
                        myMouseBoardList.Clear();
                    myMouseBoardList.Enqueue(mbd);
                }
            }
            if (myOnAir == ScreenOnAirFlagType.ALL)
                myThread4MouseBoardEvent.Set();
        }
        //----------------------------------
        // Interface with MVC
        public bool IsExternalWindow
        {
            get
            {
                // True only for a non-zero handle with a WINDOW_AREA or WINDOW_ONLY target.
                if (myTarget != null && myTarget.handle != null && myTarget.handle != IntPtr.Zero)
                {
                    return myTarget.flag == SCREEN_TARGET_FLAG.WINDOW_AREA || myTarget.flag == SCREEN_TARGET_FLAG.WINDOW_ONLY;
                }
                return false;
            }
        }
        public bool IsExternalWindowOnly
        {
            get
            {
                if (myTarget != null && myTarget.handle != null && myTarget.handle != IntPtr.Zero)
                    return myTarget.flag == SCREEN_TARGET_FLAG.WINDOW_ONLY;
                return false;
            }
        }

        /// <summary>
        /// True when there is no target, or when an external window's handle no longer names a
        /// window. Other target kinds are never reported dead.
        /// </summary>
        public bool IsDead
        {
            get
            {
                if (myTarget == null)
                    return true;

                bool is_gone = false;
                if (IsExternalWindow)
                    is_gone = (Win32Api.IsWindow(myTarget.handle) == false);

                return is_gone;
            }
        }
        public void External_RestoreAndForeground()
        {
            // Restores a maximized or minimized window to normal before bringing it to the front.
            // Without an external-window target, the call only reaches D.NeverHere.
            if (myTarget == null || IsExternalWindow == false)
            {
                D.NeverHere();
                return;
            }

            uint lStyle = Win32Api.GetWindowLong(myTarget.handle, Win32Api.GWL_STYLE);
            if ((lStyle & Win32Api.WS_MAXIMIZE) != 0 || (lStyle & Win32Api.WS_MINIMIZE) != 0)
                Win32Api.ShowWindow(myTarget.handle, Win32Api.ShowWindowCommands.Restore);

            Win32Api.SetForegroundWindow(myTarget.handle);
        }

        public void External_Resize(bool IsMaximized, int w, int h)
        {
            if (myTarget == null || IsExternalWindow == false)
            {
                D.NeverHere();
                return;
            }

            // Brings the window forward, then either maximizes it asynchronously or sets its size
            // to w by h, keeping its position and z-order and not activating it.
            Win32Api.SetForegroundWindow(myTarget.handle);

            if (IsMaximized)
            {
                Win32Api.ShowWindowAsync(myTarget.handle, Win32Api.SW_MAXIMIZE);
            }
            else
            {
                Win32Api.SetWindowPos(myTarget.handle, Win32Api.HWND_NOTOPMOST,
                    0, 0, w, h, Win32Api.SWP_NOMOVE | Win32Api.SWP_NOACTIVATE
                    | Win32Api.SWP_NOZORDER);
            }
        }

        public bool External_GetWndRect(out Rectangle TargetRect)
        {
            if (IsExternalWindow == false)
            {
                D.NeverHere();
                TargetRect = Rectangle.Empty;
                return false;
            }

            return GetWndRect(out TargetRect);
        }

        bool GetWndRect(out Rectangle TargetRect)
        {
            // Fails when there is no target handle or GetWindowRect fails. A window that exists
            // but is hidden is reported with a fixed 400x400 rectangle.
            if (myTarget == null || myTarget.handle == IntPtr.Zero)
            {
                D.NeverHere();
                TargetRect = Rectangle.Empty;
                return false;
            }

            bool bRet = Win32Api.GetWindowRect(myTarget.handle, out TargetRect);
            if (bRet == false)
                return false;

            if (Win32Api.IsWindowVisible(myTarget.handle) == false)
                TargetRect = new Rectangle(-3200, -3200, 400, 400);
            return true;
        }

        public ScreenTargetStruct AlternativeWindowAreaOrOnly()
        {
            // Builds a new external-window target for the same handle, passing whether the current
            // one is WINDOW_ONLY. The result is not installed until it is given to SetGrabbing.
            // Throws InvalidOperationException when there is no external window.
            if (myTarget == null || IsExternalWindow == false)
            {
                throw new InvalidOperationException();
            }
            var target = ScreenTargetStruct.NewExternalWindow(
                    myTarget.handle,
                    myTarget.flag == SCREEN_TARGET_FLAG.WINDOW_ONLY);
            return target;
        }

        //--------------------------------------------------------------
        static Bitmap GetBitmapFromWindowDirect(IntPtr hWnd, PixelFormat format)
        {
            // Copies the client area through the window's own DC. If the window rectangle differs
            // from the client rectangle, the whole window is grabbed from the screen instead and
            // the client image is pasted over it at the client offset.
            if (hWnd == IntPtr.Zero)
                return null;

            Win32Api.RECT WndRect = new Win32Api.RECT();
            Win32Api.RECT ClntRect = new Win32Api.RECT();
            if (Win32Api.GetWindowRect(hWnd, out WndRect) == false)
                return null;
            if (Win32Api.GetClientRect(hWnd, out ClntRect) == false)
                return null;
            int ClntWidth = ClntRect.right - ClntRect.left;
            int ClntHeight = ClntRect.bottom - ClntRect.top;
            if (ClntWidth <= 0 || ClntHeight <= 0)
                return null;

            IntPtr hdcSrc = Win32Api.GetDC(hWnd);
            IntPtr hdcMem = Win32Api.CreateCompatibleDC(hdcSrc);
            IntPtr hBitmap = Win32Api.CreateCompatibleBitmap(hdcSrc, ClntWidth, ClntHeight);
            IntPtr hOld = Win32Api.SelectObject(hdcMem, hBitmap);

            Win32Api.BitBlt(hdcMem, 0, 0, ClntWidth, ClntHeight, hdcSrc, 0, 0, Win32Api.TernaryRasterOperations.SRCCOPY);
            Win32Api.SelectObject(hdcMem, hOld);

            Bitmap tmpBitmap = Image.FromHbitmap(hBitmap);
            Bitmap retBitmap = PortBitmap.BitmapClone(tmpBitmap, format);

            Utils.SafeDispose(ref tmpBitmap);

            Win32Api.DeleteObject(hBitmap);
            Win32Api.DeleteDC(hdcMem);
            Win32Api.ReleaseDC(hWnd, hdcSrc);

            Utils.SafeDispose(ref tmpBitmap);
            int WndWidth = WndRect.right - WndRect.left;
            int WndHeight = WndRect.bottom - WndRect.top;
            if (WndWidth != ClntWidth || WndHeight != ClntHeight)
            { // 타이틀 창이나 테두리가 보여지는 윈도우는 'GetBitmapFromWindowDirect()' 를 호출하면
              // 제목표시줄과 외곽선이 복사되지 않는다. 그래서 주의!
                Point ClntTopLeft = new Point();
                Win32Api.ClientToScreen(hWnd, ref ClntTopLeft);
                // Client offset inside the window. For example, a window at (100, 50) whose client
                // origin is at screen (108, 81) gets the client image at (8, 31).
                int x = ClntTopLeft.X - WndRect.left;
                int y = ClntTopLeft.Y - WndRect.top;
                Bitmap wnd = GetBitmapFromWindowScreen(hWnd, format); // 생산비용이 더 비싼녀석 때문에 간보기 해보고 이상하면 다시 만든다.

                // wnd, retBitmap 모두 기본 포멧이라 '포멧 변환'까지는 생각하지 않는다.
                PortBitmap.BitmapCopyTo(retBitmap, wnd, x, y);
                Utils.SafeDispose(ref retBitmap);

                retBitmap = wnd;
            }

            return retBitmap;
        }

        static Bitmap GetBitmapFromWindowScreen(IntPtr hWnd, PixelFormat format)
        {
            // Copies the window's rectangle from the screen DC, so anything covering the window is
            // captured as well.
            if (hWnd == IntPtr.Zero)
                return null;

            int rcX, rcY, width, height;

            IntPtr hdcScreen;
            IntPtr hdcMem;
            IntPtr hBitmap;
            IntPtr hOld;

            Bitmap tmpBitmap;
            Bitmap retBitmap;

            Win32Api.RECT rect = new Win32Api.RECT();
            Win32Api.GetWindowRect(hWnd, out rect);
            if (rect.left < -20000 || rect.top < -20000) // 윈도우가 'Minimized' 되어 있을 때가 이에 해당된다.
                return null;

            width = rect.right - rect.left;
            height = rect.bottom - rect.top;
            if (width <= 0 || height <= 0)
                return null;
            rcX = rect.left;
            rcY = rect.top;

            // Win8 크기 + 1600*900 모니터에서 해상도가 액박나는 문제 해결 코드
            rcX = (int)(rcX * myScaleX);
            width = (int)(width * myScaleX);
            rcY = (int)(rcY * myScaleY);
            height = (int)(height * myScaleY);

            hdcScreen = Win32Api.GetDC(IntPtr.Zero);
            hdcMem = Win32Api.CreateCompatibleDC(hdcScreen);
            hBitmap = Win32Api.CreateCompatibleBitmap(hdcScreen, width, height);
            hOld = Win32Api.SelectObject(hdcMem, hBitmap);
            Win32Api.BitBlt(hdcMem, 0, 0, width, height, hdcScreen, rcX, rcY, Win32Api.TernaryRasterOperations.SRCCOPY);
            Win32Api.SelectObject(hdcMem, hOld);

            tmpBitmap = Image.FromHbitmap(hBitmap);
            retBitmap = PortBitmap.BitmapClone(tmpBitmap, format);

            Utils.SafeDispose(ref tmpBitmap);

            Win32Api.DeleteObject(hBitmap);
            Win32Api.DeleteDC(hdcMem);
            Win32Api.ReleaseDC(IntPtr.Zero, hdcScreen);

            return retBitmap;
        }

        static Bitmap GetBitmapFromScreenRegion(Rectangle region, PixelFormat format)
        {
            // Scales the region to physical pixels and refuses anything above 1920x1080 after
            // scaling. The finally block releases every GDI handle obtained, in reverse order, on
            // every return path.
            int sourceX = (int)(region.X * myScaleX);
            int sourceY = (int)(region.Y * myScaleY);
            int width = Math.Max(1, (int)(region.Width * myScaleX));
            int height = Math.Max(1, (int)(region.Height * myScaleY));
            if (width > 1920 || height > 1080)
                return null;
            IntPtr hdcScreen = Win32Api.GetDC(IntPtr.Zero);
            IntPtr hdcMem = IntPtr.Zero;
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr hOld = IntPtr.Zero;
            try
            {
                if (hdcScreen == IntPtr.Zero)
                    return null;
                hdcMem = Win32Api.CreateCompatibleDC(hdcScreen);
                if (hdcMem == IntPtr.Zero)
                    return null;
                hBitmap = Win32Api.CreateCompatibleBitmap(hdcScreen, width, height);
                if (hBitmap == IntPtr.Zero)
                    return null;
                hOld = Win32Api.SelectObject(hdcMem, hBitmap);
                // A SelectObject result of zero or -1 counts as failure, and so does a failed
                // BitBlt.
                if (hOld == IntPtr.Zero || hOld == new IntPtr(-1) || Win32Api.BitBlt(
                    hdcMem,
                    0,
                    0,
                    width,
                    height,
                    hdcScreen,
                    sourceX,
                    sourceY,
                    Win32Api.TernaryRasterOperations.SRCCOPY) == false)
                {
                    return null;
                }
                // FromHbitmap makes a GDI+ copy, which BitmapClone converts to the requested
                // format. The using block disposes the temporary before the finally deletes
                // hBitmap.
                using (Bitmap tmpBitmap = Image.FromHbitmap(hBitmap))
                    return PortBitmap.BitmapClone(tmpBitmap, format);
            }
            finally
            {
                if (hOld != IntPtr.Zero && hdcMem != IntPtr.Zero)
                    Win32Api.SelectObject(hdcMem, hOld);
                if (hBitmap != IntPtr.Zero)
                    Win32Api.DeleteObject(hBitmap);
                if (hdcMem != IntPtr.Zero)
                    Win32Api.DeleteDC(hdcMem);
                if (hdcScreen != IntPtr.Zero)
                    Win32Api.ReleaseDC(IntPtr.Zero, hdcScreen);
            }
        }

        //--------------------------------------------------------------
        static void ScaleInit()
        {
            // Divides the desktop's physical resolution from GetDeviceCaps by the desktop window
            // rectangle, which is in logical pixels when the process is not DPI-aware. For
            // example, 1920 physical over 1536 logical gives 1.25; with no display scaling both
            // factors are 1.
            IntPtr hWnd_Desktop = Win32Api.GetDesktopWindow();
            Win32Api.RECT desktop;
            Win32Api.GetWindowRect(hWnd_Desktop, out desktop);
            IntPtr hdcScreen = Win32Api.GetDC(IntPtr.Zero);
            try
            {
                int horzRes = Win32Api.GetDeviceCaps(hdcScreen, (int)Win32Api.DeviceCap.DESKTOPHORZRES);
                int vertRes = Win32Api.GetDeviceCaps(hdcScreen, (int)Win32Api.DeviceCap.DESKTOPVERTRES);
                myScaleX = (float)horzRes / (float)(desktop.right - desktop.left);
                myScaleY = (float)vertRes / (float)(desktop.bottom - desktop.top);
            }
            finally
            {
                Win32Api.ReleaseDC(IntPtr.Zero, hdcScreen);
            }
        }
    }
}
