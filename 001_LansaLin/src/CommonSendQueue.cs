/*
 * Shared outgoing queue that merges chat, audio, per-caster video, whiteboard and screen bitmap
 * packets into send buffers of about 16 KB. Screen data is double-buffered: producers write into
 * the second size and part set, EnqueueScreenControlEndBitmapPart merges it into the first set,
 * and _Dequeue only moves the first set into myBitmapQueue once that queue has drained. A tile
 * that has not been sent yet is therefore overwritten by a newer one. Chat and whiteboard are
 * reliable and bounded by a byte and packet budget that closes the connection when exceeded, while
 * old audio is simply dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using LansaLin;
using LansaLin.Sock;
using LansaLin.Screen;

namespace LansaLin
{
	/// <summary>
	/// サーバー・クライアントの送信キューの共通部
	/// </summary>
	internal abstract class CommonSendQueue<TSelf> : BaseSendQueue<TSelf>
		where TSelf : CommonSendQueue<TSelf>, new()
	{
		private static readonly byte[] myScreenControlEndBitmapPart = PacketMaker.MakeScreenControlEndBitmapPart();
		private static readonly byte[] myScreenControlClear = PacketMaker.MakeScreenControlClear();

		private class TimeBytes
		{
			/// <summary>
			/// Enqueue time in UTC, used by DeleteOldQueue to discard audio older than one second.
			/// </summary>
			public readonly DateTime PutTime;
			public readonly byte[] bytes;
			public TimeBytes(byte[] bytes)
			{
				PutTime = DateTime.UtcNow;
				this.bytes = bytes;
			}
		}

		private const long MAX_RELIABLE_BYTES = 16 * 1024 * 1024;
		private const int MAX_RELIABLE_PACKETS = 65536;
		private long pendingChatBytes;
		private const int MAX_PACKET_LENGTH = 16384;

		private Queue<byte[]> myChatQueue;
		private Queue<TimeBytes> myAudioQueue;
		private byte[][] myVideoQueue;
		private Queue<byte[]> myBitmapQueue;
		private WhiteBoardSendQueue<byte[]> myWhiteBoardQueue;

		private byte[] currentBitmapSize;
		private bool myFirstBitmapDone;
		private byte[] myFirstBitmapSize;
		private Dictionary<int, byte[]> myFirstBitmapPart;
		private byte[] mySecondBitmapSize;
		private Dictionary<int, byte[]> mySecondBitmapPart;

		public bool need2Refresh;

		public long ReliableQueueBytes
		{
			get
			{
				lock (LOCK_OBJ)
					return pendingChatBytes + myWhiteBoardQueue.PendingBytes;
			}
		}

		private bool CheckReliableBudget()
		{
			if (Closed)
				return false;
			if (pendingChatBytes + myWhiteBoardQueue.PendingBytes <= MAX_RELIABLE_BYTES &&
				myChatQueue.Count + myWhiteBoardQueue.Count <= MAX_RELIABLE_PACKETS)
				return true;

			D.Write(D.LEVEL.WARNING, "Reliable send queue limit exceeded; closing slow connection.");
			CloseOverloadedConnection();
			return false;
		}

		protected abstract bool _Enabled
		{
			get;
		}

		public CommonSendQueue()
		{
			myChatQueue = new Queue<byte[]>();
			myAudioQueue = new Queue<TimeBytes>();
			myVideoQueue = new byte[16][];
			myBitmapQueue = new Queue<byte[]>();
			myWhiteBoardQueue = new WhiteBoardSendQueue<byte[]>();

			myFirstBitmapDone = false;
			myFirstBitmapSize = null;
			myFirstBitmapPart = new Dictionary<int, byte[]>();
			mySecondBitmapSize = null;
			mySecondBitmapPart = new Dictionary<int, byte[]>();
		}

		protected override void ClearAll()
		{
			myChatQueue.Clear();
			pendingChatBytes = 0;
			myAudioQueue.Clear();
			myVideoQueue = null;
			myBitmapQueue.Clear();
			myWhiteBoardQueue.Clear();

			myFirstBitmapPart.Clear();
			mySecondBitmapPart.Clear();
			myFirstBitmapDone = false;
			currentBitmapSize = null;
			myFirstBitmapSize = mySecondBitmapSize = null;
		}

		protected bool Enabled
		{
			get
			{
				return !Closed && _Enabled;
			}
		}

		protected override BufferStruct _Dequeue()
		{
			// Segments are gathered in priority order: chat, audio, video, whiteboard, then
			// bitmap. Each loop checks the limit before adding, so one item can push the total
			// past 16384.
			LinkedList<ArraySegment<byte>> lstSegment = new LinkedList<ArraySegment<byte>>();
			int byteCount = 0;

			DeleteOldQueue();

			try {
				// The pending frame is released only when the previous one has fully left
				// myBitmapQueue, so at most one frame is queued for the socket.
				if (myBitmapQueue.Count == 0 && myFirstBitmapDone) {
					myFirstBitmapDone = false;
					if (myFirstBitmapSize != null) {
						myBitmapQueue.Enqueue(myFirstBitmapSize);
						myFirstBitmapSize = null;
					}
					foreach (var kv in myFirstBitmapPart) {
						D.Assert(kv.Value != null);
						if (kv.Value != null)
							myBitmapQueue.Enqueue(kv.Value);
					}
					myFirstBitmapPart.Clear();
					myBitmapQueue.Enqueue(myScreenControlEndBitmapPart);
				}
			} catch (Exception) {
				// If promotion fails the screen is reset and need2Refresh is set so a full frame
				// can be sent again.
				EnqueueScreenControlClear();
				need2Refresh = true;
			}

			while (myChatQueue.Count > 0 && byteCount < MAX_PACKET_LENGTH) {
				byte[] bytes = myChatQueue.Dequeue();
				pendingChatBytes -= bytes.Length;
				lstSegment.AddLast(new ArraySegment<byte>(bytes));
				byteCount += bytes.Length;
			}

			while (myAudioQueue.Count > 0 && byteCount < MAX_PACKET_LENGTH) {
				TimeBytes tb = myAudioQueue.Dequeue();
				lstSegment.AddLast(new ArraySegment<byte>(tb.bytes));
				byteCount += tb.bytes.Length;
			}

			for (int i = 0; i < myVideoQueue.Length && byteCount < MAX_PACKET_LENGTH; ++i) {
				if (myVideoQueue[i] != null) {
					lstSegment.AddLast(new ArraySegment<byte>(myVideoQueue[i]));
					byteCount += myVideoQueue[i].Length;
					myVideoQueue[i] = null;
				}
			}

			while (myWhiteBoardQueue.Count > 0 && byteCount < MAX_PACKET_LENGTH) {
				byte[] bytes = myWhiteBoardQueue.Dequeue();
				lstSegment.AddLast(new ArraySegment<byte>(bytes));
				byteCount += bytes.Length;
			}

			// needFirst lets one bitmap item through even when earlier queues already filled the
			// buffer, so screen data keeps moving.
			bool needFirst = false;
			while (myBitmapQueue.Count > 0 &&
				(byteCount < MAX_PACKET_LENGTH || !needFirst)) {
				needFirst = true;
				byte[] bytes = myBitmapQueue.Dequeue();
				lstSegment.AddLast(new ArraySegment<byte>(bytes));
				byteCount += bytes.Length;
			}

			if (byteCount == 0)
				// 送ることなし
				return null;

			return new BufferStruct(lstSegment.ToArray(), byteCount);
		}
		private void DeleteOldQueue()
		{
			// 古くなった音声データは送信キューから削除
			while (myAudioQueue.Count > 0 &&
				(myAudioQueue.Count > 60 || (DateTime.UtcNow - myAudioQueue.Peek().PutTime).TotalSeconds > 1)) {
				myAudioQueue.Dequeue();
			}
		}
		public void EnqueueChat(byte[] bytes)
		{
			if (!Enabled)
				return;

			lock (LOCK_OBJ) {
				if (Closed)
					return;
				myChatQueue.Enqueue(bytes);
				pendingChatBytes += bytes.Length;
				// When the budget is exceeded the connection has been closed, so no send is
				// triggered.
				if (!CheckReliableBudget())
					return;
				DeleteOldQueue();
			}
			InvokeSend();
		}

		public void EnqueueAudioVideo(TOKEN_ID TokId, ushort CasterPos, byte[] bytes)
		{
			if (!Enabled)
				return;

			lock (LOCK_OBJ) {
				if (Closed)
					return;
				switch (TokId) {
				case TOKEN_ID.AUDIO:
					myAudioQueue.Enqueue(new TimeBytes(bytes));
					break;
				case TOKEN_ID.VIDEO:
					// One slot per caster; an unsent frame is replaced by the newer one. CasterPos
					// must be below 16, the slot count.
					myVideoQueue[CasterPos] = bytes;
					break;
				default:
					D.NeverHere();
					return;
				}
				DeleteOldQueue();
			}
			InvokeSend();
		}
		public void ReplaceScreenSnapshot(byte[] size, KeyValuePair<int, byte[]>[] parts)
		{
			if (!Enabled)
				return;

			lock (LOCK_OBJ) {
				myFirstBitmapDone = false;
				myFirstBitmapSize = null;
				myFirstBitmapPart.Clear();
				mySecondBitmapSize = null;
				mySecondBitmapPart.Clear();
				myBitmapQueue.Clear();
				// Recording the size lets a later EnqueueScreenBitmapSize detect a resolution
				// change.
				currentBitmapSize = size;

				myBitmapQueue.Enqueue(myScreenControlClear);
				if (size != null)
					myBitmapQueue.Enqueue(size);
				foreach (var part in parts) {
					if (part.Value != null)
						myBitmapQueue.Enqueue(part.Value);
				}
				myBitmapQueue.Enqueue(myScreenControlEndBitmapPart);
			}
			InvokeSend();
		}

		/// <summary>
		/// 画面サイズが変わったかどうかのチェック
		/// 変わったときは、現在のBitmapをクリア
		/// </summary>
		public void EnqueueScreenBitmapSize(byte[] bytes)
		{
			lock (LOCK_OBJ) {
				if (Closed)
					return;
				// A different size means queued tiles belong to the old resolution, so they are
				// dropped and a clear packet is queued first.
				if (currentBitmapSize != null && !Utils.IsArrayEqual(currentBitmapSize, bytes)) {
					myFirstBitmapDone = false;
					myFirstBitmapSize = null;
					myFirstBitmapPart.Clear();
					mySecondBitmapPart.Clear();
					myBitmapQueue.Clear();
					myBitmapQueue.Enqueue(myScreenControlClear);
				}
				currentBitmapSize = bytes;
				mySecondBitmapSize = bytes;
			}
		}

		/// <summary>
		/// 画面のビットマップデータの一部を配信待ちキューに追加する
		/// ただし、現在配信待ちである画面ビットマップデータにあったものは置き換える
		/// </summary>
		/// <param name="bytes">画面のビットマップデータ</param>
		public void EnqueueScreenBitmapPart(int pos, byte[] bytes)
		{
			lock (LOCK_OBJ) {
				if (Closed)
					return;
				mySecondBitmapPart[pos] = bytes;
			}
		}

		public void EnqueueScreenBitmapParts(KeyValuePair<int, byte[]>[] parts)
		{
			lock (LOCK_OBJ) {
				if (Closed)
					return;
				foreach (var kv in parts) {
					if (kv.Value != null)
						mySecondBitmapPart[kv.Key] = kv.Value;
				}
			}
		}

		public void EnqueueScreenControlManually(PACKET.SCREEN_CONTROL_CODE control, byte[] bytes)
		{
			switch (control) {
			case PACKET.SCREEN_CONTROL_CODE.CLEAR:
				EnqueueScreenControlClear();
				return;
			case PACKET.SCREEN_CONTROL_CODE.END_BITMAP_PART:
				EnqueueScreenControlEndBitmapPart();
				return;
			case PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE:
				EnqueueScreenControlClearOrSingleImage(bytes);
				return;
			default:
				D.NeverHere();
				return;
			}
		}

		public void EnqueueScreenControlClear()
		{
			EnqueueScreenControlClearOrSingleImage(myScreenControlClear);
		}

		private void EnqueueScreenControlClearOrSingleImage(byte[] bytes)
		{
			if (bytes == null) {
				D.NeverHere();
				return;
			}

			if (!Enabled)
				return;

			lock (LOCK_OBJ) {
				myFirstBitmapDone = false;
				myFirstBitmapSize = null;
				myFirstBitmapPart.Clear();
				mySecondBitmapSize = null;
				mySecondBitmapPart.Clear();
				myBitmapQueue.Clear();
				myBitmapQueue.Enqueue(bytes);
				currentBitmapSize = null;
				myFirstBitmapDone = true;
				DeleteOldQueue();
			}
			InvokeSend();
		}

		public void EnqueueScreenControlEndBitmapPart()
		{
			if (!Enabled)
				return;

			lock (LOCK_OBJ) {
				if (mySecondBitmapSize != null) {
					myFirstBitmapSize = mySecondBitmapSize;
					mySecondBitmapSize = null;
				}

				// Clearを立てたときは、この回に配信していたデータは配信する必要がない
				if (myFirstBitmapPart.Count == 0) {
					var tmp = myFirstBitmapPart;
					myFirstBitmapPart = mySecondBitmapPart;
					mySecondBitmapPart = tmp;
				} else {
					foreach (var kv in mySecondBitmapPart) {
						D.Assert(kv.Value != null);
						if (kv.Value != null) {
							myFirstBitmapPart[kv.Key] = kv.Value;
						}
					}
					mySecondBitmapPart.Clear();
				}
				myFirstBitmapDone = true;
				DeleteOldQueue();
			}
			InvokeSend();
		}
		/// <summary>
		/// ホワイトボードのデータをキューに追加する
		/// </summary>
		/// <param name="wbs">ホワイトボードのデータ</param>
		public void EnqueueWhiteBoard(Queue<MouseBoardDataStruct> wbs)
		{
			if (!Enabled)
				return;

			lock (LOCK_OBJ) {
				foreach (MouseBoardDataStruct wb in wbs)
					_EnqueueWhiteBoard(wb.wbcode, wb.bytes);
				DeleteOldQueue();
			}
			InvokeSend();
		}
		public void EnqueueWhiteBoard(PACKET.WHITEBOARD_CODE wbcode, byte[] bytes)
		{
			if (!Enabled)
				return;

			lock (LOCK_OBJ) {
				_EnqueueWhiteBoard(wbcode, bytes);
				DeleteOldQueue();
			}
			InvokeSend();
		}
		private void _EnqueueWhiteBoard(PACKET.WHITEBOARD_CODE wbcode, byte[] bytes)
		{
			if (Closed)
				return;

			if (wbcode == PACKET.WHITEBOARD_CODE.CLEAR_WHITEBOARD)
				myWhiteBoardQueue.Clear();
			myWhiteBoardQueue.Enqueue(wbcode, bytes);
			CheckReliableBudget();
		}
	}
}
