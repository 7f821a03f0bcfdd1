/*
 * Assembles a remote screen image from tiled packets on one pool worker and hands finished bitmaps
 * to a consumer. Enqueue, Clear and Request2Decode all queue work onto myCaller, whose thread runs
 * EventQueueThreadFunc under LOCK_OBJ_EVENT, so packet parsing and decoding never overlap
 * disposal. Tile parts collect in mySecond until an end marker moves them into myFirst. A decode
 * request then waits until the queue backlog drops below 10 or the wait limit passes, unpacks the
 * tiles in parallel into myParts and composites them. GetBitmap takes the newest result under
 * LOCK_OBJ.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace LansaLin.Screen
{
    internal class BitmapCache : DisposableClass
    {
        /// <summary>
        /// Guards myBitmap and myBitmapChanged, which are shared between the worker thread that
        /// produces bitmaps and the thread calling GetBitmap.
        /// </summary>
        private readonly object LOCK_OBJ = new object();
        /// <summary>
        /// Guards the reads of myFirst and the writes to myParts made by UnpackFunc, which runs as
        /// parallel jobs.
        /// </summary>
        private readonly object LOCK_OBJ_UNPACK_FUNC = new object();
        /// <summary>
        /// Held while each queued event is processed and during disposal, so resources are not
        /// freed in the middle of a packet or a decode.
        /// </summary>
        private readonly object LOCK_OBJ_EVENT = new object();
        private PortBitmap myBitmap;
        /// <summary>
        /// Set when myBitmap holds a result the consumer has not taken yet; GetBitmap clears it.
        /// </summary>
        private bool myBitmapChanged;

        /// <summary>
        /// Size of the frame whose tiles are in myFirst; an empty size makes DecodeBitmap produce
        /// nothing.
        /// </summary>
        private Size myFirstSize;
        /// <summary>
        /// Size announced for the frame still arriving into mySecond; it is copied to myFirstSize
        /// at the end marker.
        /// </summary>
        private Size mySecondSize;
        /// <summary>
        /// Decoded tiles keyed by block index. Entries are kept across frames and overwritten per
        /// index, so the composite also contains earlier tiles that were not resent.
        /// </summary>
        private Dictionary<int, PortBitmap> myParts;
        /// <summary>
        /// Packed tiles of completed frames that are waiting for a decode.
        /// </summary>
        private Dictionary<int, PackLib.UnpackStruct> myFirst;
        /// <summary>
        /// Packed tiles of the frame that is still arriving.
        /// </summary>
        private Dictionary<int, PackLib.UnpackStruct> mySecond;
        /// <summary>
        /// True when myFirst or the sizes changed since the last decode; it is also exposed as
        /// Need2Decode.
        /// </summary>
        private bool myFirstChanged;
        /// <summary>
        /// Set by a decode request; together with myDecodeBitmapWatch it delays decoding while the
        /// queue is busy.
        /// </summary>
        private bool myDecodeBitmapFlag;
        private Stopwatch myDecodeBitmapWatch;
        private PortThreadPoolCaller<byte[]> myCaller;

        public BitmapCache()
        {
            myBitmap = null;
            myFirstChanged = false;
            myParts = new Dictionary<int, PortBitmap>();
            myFirst = new Dictionary<int, PackLib.UnpackStruct>();
            mySecond = new Dictionary<int, PackLib.UnpackStruct>();
            // Every queued byte array, including null for a decode request, is delivered to
            // EventQueueThreadFunc.
            myCaller = new PortThreadPoolCaller<byte[]>(PORT_THREAD_POOL_PRIORITY.BITMAP_CACHE_THREAD, EventQueueThreadFunc, 1);
        }
        protected override void FreeRessources()
        {
            // Queued events are dropped first; an event that is already running finishes before
            // the lock below can be taken.
            myCaller.ClearPending();
            lock (LOCK_OBJ_EVENT)
            {
                lock (LOCK_OBJ)
                {
                    Utils.SafeDispose(ref myBitmap);
                }
                foreach (PortBitmap bmp in myParts.Values)
                { if (bmp != null) bmp.Dispose(); }
                myParts.Clear();
                myFirst.Clear();
                mySecond.Clear();
            }
        }
        public bool Need2Decode { get { return myFirstChanged; } }
        public void Request2Decode()
        {
            // A null payload is the decode-request marker that ProcessScreenEvent recognises.
            myCaller.Enqueue2ThreadPool(null);
        }
        /// <summary>
        /// Returns null when nothing new has arrived since the last call. Otherwise the bitmap
        /// passes to the returned struct, and nulling the field stops the next UpdateBitmap from
        /// disposing the image the caller now holds. After a clear, the struct wraps null.
        /// </summary>
        public LansaLin.Client.BitmapOutStruct GetBitmap()
        {
            lock (LOCK_OBJ)
            {
                if (!myBitmapChanged)
                    return null;
                myBitmapChanged = false;
                LansaLin.Client.BitmapOutStruct ret = new LansaLin.Client.BitmapOutStruct(myBitmap);
                myBitmap = null; //null indicate To need NEW Bitmap generation.
                return ret;
            }
        }
        public void Enqueue(byte[] bytes)
        {
            myCaller.Enqueue2ThreadPool(bytes);
        }
        public void Clear()
        {
            // The clear travels as an ordinary control packet, so it is applied in order after any
            // packets queued before it.
            myCaller.Enqueue2ThreadPool(PacketMaker.MakeScreenControlClear());
        }
        private void EventQueueThreadFunc(byte[] bytes)
        {
            lock (LOCK_OBJ_EVENT)
            {
                // Events still queued after disposal are ignored.
                if (IsDisposed) return;
                ProcessScreenEvent(bytes);
            }
        }
        private void ProcessScreenEvent(byte[] bytes)
        {
            if (bytes == null)
            {
                // A repeated request while one is pending keeps the original start time, so the
                // wait limit counts from the first request.
                if (!myDecodeBitmapFlag)
                {
                    myDecodeBitmapFlag = true;
                    myDecodeBitmapWatch = Stopwatch.StartNew();
                }
            }
            else
                DoScreenPacket(bytes);
            if (myDecodeBitmapFlag && myFirstChanged)
            {
                // Decodes once fewer than 10 items are queued, or once BITMAP_DECODE_MAX_WAIT
                // (2000 ms) has passed since the request. Example: with 50 packets queued at 300
                // ms it waits, and the first event handled at 2000 ms or later triggers the
                // decode. This check runs only when an event is processed.
                if (myCaller.Remain < 10 || myDecodeBitmapWatch.ElapsedMilliseconds >= SCREEN_CONST.BITMAP_DECODE_MAX_WAIT)
                {
                    myDecodeBitmapFlag = false;
                    myDecodeBitmapWatch = null;
                    DecodeBitmap();
                }
            }
        }
        private void DoScreenPacket(byte[] bytes)
        {
            GetBuffer gb = new GetBuffer(bytes);
            // The first 16-bit field is read only to skip it.
            ushort dontCare = gb.Get16u();
            PACKET.SCREEN_CODE subId = (PACKET.SCREEN_CODE)gb.Get16u();
            switch (subId)
            {
                case PACKET.SCREEN_CODE.BITMAP_SIZE:
                    {
                        Int16 w = gb.Get16();
                        Int16 h = gb.Get16();
                        // Applies to the pending frame only and takes effect at END_BITMAP_PART.
                        mySecondSize = new Size(w, h);
                    }
                    break;
                case PACKET.SCREEN_CODE.BITMAP_PART_V2:
                    {
                        ushort idx = gb.Get16u();
                        uint type = gb.Get32u();
                        // With the MD5 flag set, the last 16 bytes of the payload are the digest.
                        // Of 100 remaining bytes, 84 become srcbuf and 16 become md5code.
                        bool bMD5 = (type & SCREEN_CONST.SC_TYPE_MD5) != 0;
                        byte[] srcbuf, md5code;
                        if (bMD5)
                        {
                            srcbuf = gb.Get(gb.Remain - 16);
                            md5code = gb.Get(gb.Remain);
                        }
                        else
                        {
                            srcbuf = gb.Get(gb.Remain);
                            md5code = null;
                        }
                        // A repeated index within the same frame replaces the earlier part.
                        mySecond[idx] = new PackLib.UnpackStruct(type, srcbuf, md5code);
                    }
                    break;
                case PACKET.SCREEN_CODE.CONTROL:
                    switch ((PACKET.SCREEN_CONTROL_CODE)gb.Get16u())
                    {
                        case PACKET.SCREEN_CONTROL_CODE.END_BITMAP_PART:
                            BitmapEndReceived();
                            break;
                        case PACKET.SCREEN_CONTROL_CODE.CLEAR:
                            BitmapClearReceived();
                            break;
                        case PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE:
                            {
                                PACKET.SCREEN_CONTROL_SINGLE_IMAGE_CODE type = gb.GetEnum<PACKET.SCREEN_CONTROL_SINGLE_IMAGE_CODE>();
                                switch (type)
                                {
                                    case PACKET.SCREEN_CONTROL_SINGLE_IMAGE_CODE.COLOR:
                                        {
                                            int w = gb.Get16u();
                                            int h = gb.Get16u();
                                            int color = gb.Get32();
                                            SingleColorReceived(w, h, color);
                                        }
                                        break;
                                    case PACKET.SCREEN_CONTROL_SINGLE_IMAGE_CODE.MEMORY_STREAM:
                                        {
                                            int w = gb.Get16u();
                                            int h = gb.Get16u();
                                            int size = gb.Get32();
                                            // Rejects a negative size, or one larger than the
                                            // bytes left in the packet, before anything is copied.
                                            if (size < 0 || size > gb.Remain)
                                            {
                                                D.NeverHere();
                                                break;
                                            }
                                            byte[] buf = new byte[size];
                                            // The image bytes are copied from the reader's current
                                            // offset.
                                            Array.Copy(gb.GetBufferBytes(), gb.BufferOffset, buf, 0, size);
                                            SingleImageReceived(w, h, buf);
                                        }
                                        break;
                                    default:
                                        D.NeverHere();
                                        break;
                                }
                            }
                            break;
                        default:
                            D.NeverHere();
                            break;
                    }
                    break;
                default:
                    D.NeverHere();
                    break;
            }
        }
        private void UpdateBitmap(PortBitmap bmp)
        {
            lock (LOCK_OBJ)
            {
                // Disposes the previous result if the consumer never took it; a bitmap already
                // taken was detached by GetBitmap.
                Utils.SafeDispose(ref myBitmap);
                myBitmap = bmp;
                myBitmapChanged = true;
            }
        }
        private void BitmapClearReceived()
        {
            // A decode is flagged, but the emptied sizes make DecodeBitmap only reset the flag;
            // the consumer receives a null bitmap.
            myFirstChanged = true;
            myFirstSize = Size.Empty;
            mySecondSize = Size.Empty;
            myFirst.Clear();
            mySecond.Clear();
            UpdateBitmap(null);
        }
        private void SingleColorReceived(int w, int h, int c)
        {
            // Color.FromArgb(int) reads c as packed 0xAARRGGBB.
            System.Drawing.Color color = Color.FromArgb(c);
            PortBitmap bmp = PortBitmap.FromSingleColor(w, h, PortBitmap.PortPixelFormat.Format32bppArgb, color);
            // Dropping the pending tiles and sizes keeps a later decode from drawing over this
            // single-colour image.
            myFirstChanged = true;
            myFirstSize = Size.Empty;
            mySecondSize = Size.Empty;
            myFirst.Clear();
            mySecond.Clear();
            UpdateBitmap(bmp);
        }
        private void SingleImageReceived(int w, int h, byte[] bytes)
        {
            PortBitmap bmp = PortBitmap.FromStream(w, h, bytes);
            // As for a single colour, the tiles of an earlier screen are dropped so the end
            // marker that follows does not decode them over this image.
            myFirstChanged = true;
            myFirstSize = Size.Empty;
            mySecondSize = Size.Empty;
            myFirst.Clear();
            mySecond.Clear();
            UpdateBitmap(bmp);
        }
        private void BitmapEndReceived()
        {
            myFirstChanged = true;
            // mySecondSize is not reset here, so a frame with no BITMAP_SIZE packet reuses the
            // last announced size.
            myFirstSize = mySecondSize;
            int nnn = 0;
            // Tiles merge into myFirst by index. If no decode ran since an earlier end marker,
            // those older tiles stay and newer ones replace matching indices.
            foreach (KeyValuePair<int, PackLib.UnpackStruct> kv in mySecond)
            {
                D.Assert(kv.Value != null);
                if (kv.Value != null)
                {
                    myFirst[kv.Key] = kv.Value;
                    nnn++;
                }
            }
            mySecond.Clear();
        }
        private void DecodeBitmap()
        {
            if (!myFirstChanged)
                return;
            // The flag is cleared before the size check, so an empty size consumes the request
            // without producing a bitmap.
            myFirstChanged = false;
            if (myFirstSize.IsEmpty)
                return;
            PortBitmap newBmp;
            try
            {
                HashSet<int> blocks = new HashSet<int>();
                foreach (KeyValuePair<int, PackLib.UnpackStruct> kv in myFirst)
                {
                    D.Assert(kv.Value != null);
                    if (kv.Value != null)
                        blocks.Add(kv.Key);
                }
                // Each index in blocks is passed to UnpackFunc, which fills myParts; the composite
                // below reads myParts.
                PortThreadPoolMultiJob<int>.Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY.WAVE_OUT_WRITE, UnpackFunc, blocks, true);
            }
            catch (Exception ee)
            {
                // Unpack failures are logged, and the composite is still built from whatever tiles
                // myParts holds.
                D.Dump(D.LEVEL.ERROR, ee);
            }
            myFirst.Clear();
            // The result is a 32bpp ARGB image at the frame size, with each tile copied to its
            // block's top-left corner.
            newBmp = new PortBitmap(myFirstSize.Width, myFirstSize.Height, PortBitmap.PortPixelFormat.Format32bppArgb);
            foreach (KeyValuePair<int, PortBitmap> kv in myParts)
            {
                if (kv.Value != null)
                {
                    Point pt = SCREEN_CONST.IndexToPoint(kv.Key);
                    int w = Math.Min(32, myFirstSize.Width - pt.X);
                    int h = Math.Min(32, myFirstSize.Height - pt.Y);
                    PortBitmap.BitmapCopyTo(kv.Value, newBmp, pt.X, pt.Y);
                }
            }
            UpdateBitmap(newBmp);
        }
        private void UnpackFunc(int index)
        {
            Point pt = SCREEN_CONST.IndexToPoint(index);
            // Edge tiles are clipped. In a frame 1000 pixels wide, block column 31 starts at x =
            // 992, so w = min(32, 8) = 8.
            int w = Math.Min(32, myFirstSize.Width - pt.X);
            int h = Math.Min(32, myFirstSize.Height - pt.Y);
            // Blocks lying wholly outside the current frame size are skipped.
            if (w <= 0 || h <= 0)
                return;
            PackLib.UnpackStruct us;
            lock (LOCK_OBJ_UNPACK_FUNC)
            {
                us = myFirst[index];
            }
            // The expected pixel count is passed in, and the returned length picks the format. For
            // an 8×32 tile, 768 bytes means 24-bit RGB and 512 bytes means RGB565; any other
            // length discards the tile.
            byte[] bytes = PackLib.Unpack(us, w * h);
            if (bytes == null)
            { D.NeverHere(); return; }
            int bytes_per_pixel;
            if (bytes.Length == w * h * 3)
                bytes_per_pixel = 3;
            else if (bytes.Length == w * h * 2)
                bytes_per_pixel = 2;
            else
            { D.NeverHere(); return; }
            PortBitmap newBmp = PortBitmap.FromPixelBuffer(
                    w, h,
                    bytes_per_pixel == 2 ? PortBitmap.PortPixelFormat.Format16bppRgb565 : PortBitmap.PortPixelFormat.Format24bppRgb,
                    bytes);
            PortBitmap oldBmp;
            lock (LOCK_OBJ_UNPACK_FUNC)
            {
                // An older tile at the same index is disposed before it is replaced.
                if (myParts.TryGetValue(index, out oldBmp))
                    Utils.SafeDispose(ref oldBmp);
                myParts[index] = newBmp;
            }
        }
    }
}
