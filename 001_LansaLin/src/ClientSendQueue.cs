/*
 * Captures the shared screen, sends it as compressed 32×32 pixel tiles, and encodes microphone
 * audio to Opus, handing both to the shared send queue. EnqueueScreenBitmap copies each tile,
 * keeps the previous array when its pixels are unchanged, and MakeBitmapParts picks the tiles
 * whose array reference changed. It then applies a bandwidth window and compresses the changed
 * tiles on the thread pool through PackFunc. The results are pushed as size, parts, then end
 * marker. myOldData holds the last sent frame between calls, so a skipped or failed frame is
 * diffed again against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using FragLabs.Audio.Codecs;
using LansaLin.Screen;

namespace LansaLin
{
	internal class ClientSendQueue : CommonSendQueue<ClientSendQueue>
	{
		protected sealed override bool _Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Ring of the changed-byte totals of the last ten frames, written at myPVSidx, used to cap
		/// average screen bandwidth.
		/// </summary>
		private int[] myPackVideoSizes = new int[10];

		private Dictionary<int, byte[]> myOldData;
		private Dictionary<int, byte[]> myNewData;
		private Dictionary<int, byte[]> myEncrypted;
		private Size myLastBitmapSize = Size.Empty;
		private bool screenFrameIs16Bit = true;
		private readonly object LOCK_OBJ_PACK_FUNC = new object();

		private int myPVSidx;

		private OpusEncoder myEncoder;
		private readonly object audioEncoderLock = new object();
		private bool audioEncoderStopped;

		public ClientSendQueue()
		{
			myOldData = new Dictionary<int, byte[]>();
			myNewData = new Dictionary<int, byte[]>();
			myEncrypted = new Dictionary<int, byte[]>();
		}

		/// <summary>
		/// Taking the same lock as EnqueueAudio ensures the encoder is never disposed mid-encode,
		/// and the stopped flag keeps EncodeAudio from lazily creating a new one afterwards.
		/// </summary>
		public void StopThread()
		{
			lock (audioEncoderLock) {
				audioEncoderStopped = true;
				Utils.SafeDispose(ref myEncoder);
			}
		}

		/// <summary>
		/// 音声データを配信待ちキューに追加する
		/// </summary>
		/// <param name="audio">音声データ</param>
		public void EnqueueAudio(ushort CasterPos, byte[] audio)
		{
			lock (audioEncoderLock) {
				if (audioEncoderStopped) {
					return;
				}
				EncodeAudio(CasterPos, audio);
			}
		}

		private void EncodeAudio(ushort CasterPos, byte[] audio)
		{
			// Created on first use as a 48 kHz mono encoder.
			if (myEncoder == null) {
				myEncoder = OpusEncoder.CreateBroadcast(48000, 1);
			}
			byte[] opusData = myEncoder.Encode(audio);
			byte[] bytes;

			bytes = PacketMaker.MakeAudio(CasterPos, 48000, 16, PACKET.AUDIO_DATA_CODE.OPUS_48000_16_1, opusData);

			if (bytes == null) {
				D.Write(D.LEVEL.DEBUG, "audio bytes is null");
				return;
			}
			EnqueueAudioVideo(TOKEN_ID.AUDIO, CasterPos, bytes);
		}

		/// <summary>
		/// Drops all tile history and the bandwidth window, so the next frame is treated as
		/// entirely new.
		/// </summary>
		public void EnqueueScreenClear()
		{
			myOldData.Clear();
			myNewData.Clear();
			myEncrypted.Clear();
			EnqueueScreenControlClear();
			for (int i = 0; i < myPackVideoSizes.Length; i++)
				myPackVideoSizes[i] = 0;
			myPVSidx = 0;
		}

		public void EnqueueScreenBitmap(Bitmap bmp16)
		{
			if (bmp16.PixelFormat != PixelFormat.Format16bppRgb565 && bmp16.PixelFormat != PixelFormat.Format24bppRgb) {
				throw new ArgumentException("Screen bitmap must be RGB565 or RGB24.", nameof(bmp16));
			}
			screenFrameIs16Bit = bmp16.PixelFormat == PixelFormat.Format16bppRgb565;

			myNewData.Clear();
			myEncrypted.Clear();

			// A resized screen invalidates every cached tile, so all tiles count as changed.
			if (myLastBitmapSize != bmp16.Size) {
				myOldData.Clear();
			}

			Rectangle rect = new Rectangle(0, 0, bmp16.Width, bmp16.Height);
			BitmapData data = null;
			try {
				data = bmp16.LockBits(rect, ImageLockMode.ReadOnly, bmp16.PixelFormat);
				IntPtr ptr = data.Scan0;
				for (int i = 0; i < bmp16.Size.Height; i += 32)
				{
					// Tiles at 8192 or beyond on either axis are skipped and never sent.
					if (i >= 8192)
						continue;
					for (int j = 0; j < bmp16.Size.Width; j += 32)
					{
						if (j >= 8192)
							continue;
						ushort pos = SCREEN_CONST.PointToIndex(j, i);
						byte[] old_data;
						// A missing old tile leaves old_data null, which forces a fresh copy.
						myOldData.TryGetValue(pos, out old_data);
						myNewData[pos] = BitmapPtrToBytes(ptr, j, i, data, old_data);
					}
				}
			} finally {
				if (data != null) bmp16.UnlockBits(data);
			}

			int num = 0;
			try {
				num = MakeBitmapParts();
			} catch(Exception e) {
				// On failure all tile state is dropped so the next frame is sent in full; num
				// stays 0 and nothing is queued.
				myOldData.Clear();
				myNewData.Clear();
				myEncrypted.Clear();
				D.Dump(D.LEVEL.ERROR, e);
			}

			if (num == 0)
				return;

			// Order matters: the size may reset pending screen data, the parts fill the second
			// buffer, and the end marker promotes them for sending.
			EnqueueScreenBitmapSize(PacketMaker.MakeBitmapSize(bmp16.Size));
			foreach (var dic in myEncrypted) {
				D.Assert(dic.Value != null);
				if (dic.Value != null)
					EnqueueScreenBitmapPart(dic.Key, dic.Value);
			}
			myEncrypted.Clear();
			EnqueueScreenControlEndBitmapPart();

			myLastBitmapSize = bmp16.Size;
		}

		/// <summary>
		/// 映像データを配信待ちキューに追加する
		/// </summary>
		/// <returns>newDataとoldDataの差が何箇所あったか</returns>
		private int MakeBitmapParts()
		{
			int count = 0;
			int size = 0;
			HashSet<int> lstChanged = new HashSet<int>();
			foreach (var dic in myNewData) {
				byte[] oldData;
				// Reference comparison is enough because BitmapPtrToBytes returns the very same
				// array when a tile's pixels are unchanged.
				bool diff = !myOldData.TryGetValue(dic.Key, out oldData) ||	oldData != dic.Value;
				if (diff) {
					lstChanged.Add(dic.Key);
					count++;
					size += dic.Value.Length;
				}
			}

			// With screenLimit 50 the window allows 50 × 1000 × 10 = 500,000 bytes over ten
			// frames; if the sum exceeds that, this frame is dropped and its slot zeroed, so it
			// does not count against later frames.
			if (Config.screenLimit > 0) {
				myPackVideoSizes[myPVSidx] = size;

				bool cut = false;
				int sum = 0;
				for (int i = 0; i < myPackVideoSizes.Length; i++)
					sum += myPackVideoSizes[i];
				if (sum > Config.screenLimit * 1000 * myPackVideoSizes.Length) {
					cut = true;
					myPackVideoSizes[myPVSidx] = 0;
				}

				if (++myPVSidx >= myPackVideoSizes.Length)
					myPVSidx = 0;

				// A cut frame returns before myOldData is updated, so the next frame is compared
				// with the last one actually sent.
				if (cut)
					return 0;
			}

			if (count == 0)
				return count;

			PortThreadPoolMultiJob<int>.Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY.WAVE_OUT_WRITE, PackFunc, lstChanged, true);
			myOldData.Clear();
			foreach (var kv in myNewData) {
				myOldData[kv.Key] = kv.Value;
			}
			myNewData.Clear();

			return count;
		}

		/// <summary>
		/// Runs once per changed tile index on the thread pool; the lock serialises writes to the
		/// shared myEncrypted dictionary.
		/// </summary>
		private void PackFunc(int index)
		{
			byte[] pack = PackLib.Pack(myNewData[index], index, screenFrameIs16Bit);
			D.Assert(pack != null);
			if (pack == null) {
				throw new InvalidOperationException("Screen compression returned no packet.");
			}
			lock (LOCK_OBJ_PACK_FUNC) myEncrypted[index] = pack;
		}

		private byte[] BitmapPtrToBytes(IntPtr ptr, int x, int y, BitmapData data, byte[] previous)
		{
			// Edge tiles are clipped, e.g. a 1000-pixel-wide screen gives x = 992 and width 8,
			// which is 16 bytes per row in RGB565.
			int width = Math.Min(data.Width - x, 32);
			int height = Math.Min(data.Height - y, 32);
			int bytesPerPixel = data.PixelFormat == PixelFormat.Format16bppRgb565 ? 2 : 3;
			int rowBytes = width * bytesPerPixel;
			int length = rowBytes * height;
			if (previous != null && previous.Length == length)
			{
				unsafe
				{
					fixed (byte* prevPtr = previous)
					{
						bool equal = true;
						for (int row = 0; row < height && equal; row++)
						{
							byte* src = (byte*)ptr + (y + row) * data.Stride + x * bytesPerPixel;
							byte* dst = prevPtr + row * rowBytes;
							int col = 0;
							// Compares eight bytes at a time, then the leftover bytes of the row
							// one by one.
							for (; col + 8 <= rowBytes; col += 8)
							{
								if (*(long*)(src + col) != *(long*)(dst + col))
								{
									equal = false;
									break;
								}
							}
							for (; col < rowBytes && equal; col++)
							{
								if (src[col] != dst[col])
								{
									equal = false;
								}
							}
						}
						if (equal)
						{
							return previous;
						}
					}
				}
			}
			byte[] bytes = new byte[length];
			for (int i = 0; i < height; ++i)
			{
				// Rows are copied one at a time because Stride can include padding beyond the
				// tile's bytes.
				IntPtr tempPtr = IntPtr.Add(ptr, (y + i) * data.Stride + x * bytesPerPixel);
				Marshal.Copy(tempPtr, bytes, i * rowBytes, rowBytes);
			}
			return bytes;
		}
	}
}
