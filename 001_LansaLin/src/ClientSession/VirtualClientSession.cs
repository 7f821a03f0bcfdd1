/*
 * Simulates a live session for a client without any network. Start feeds the client a made-up
 * lecture, a teacher-level user and a caster list, then starts a worker thread that replays
 * pictures. The worker first turns each JPEG of one local folder into screen packets: it draws the
 * picture onto a bitmap, pushes the bitmap through a send queue and drains the queue into byte
 * arrays. It then cycles through the test modes, requeuing whole pictures or halves from those
 * arrays and handing every drained packet straight to the client's receive method, pausing between
 * sends. The queues built by MakeSendQueue are emptied only by ClientSendQueueToBytes.
 */
namespace LansaLin.ClientSession
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Drawing;
	using System.Threading;
	using System.Collections.Generic;

	using LansaLin.Client;
	using LansaLin.Sock;

	internal class VirtualClientSession : BaseClientSession
	{
		private ClientSendQueue myAudioSendQueue;

		private WaveReader myWaveReader;
		private string myWaveFileName;

		/// <summary>
		/// Picture replay worker, created by Start and disposed by FreeRessources.
		/// </summary>
		private PortThread myImageThread;

		/// <summary>
		/// Receiver of all output: session info and screen packets go to its ClientRecv_ methods,
		/// not to a socket.
		/// </summary>
		private IClient myClient;

		public VirtualClientSession(IClient client, string WaveFileName)
		{
			myClient = client;
			myWaveFileName = WaveFileName;
			myImageThread = null;
		}

		protected override void FreeRessources()
		{
			Utils.SafeDispose(ref myWaveReader);
			Utils.SafeDispose(ref myImageThread);
		}

		public override void Start()
		{
			D.Assert(Utils.IsUIThread);

			// Must run on the UI thread. The client first gets empty lecture info, then a
			// teacher-level user whose key 4294967294 is the same value the first caster gets
			// below from (uint)-2.
			myClient.ClientRecv_LectureInfo(new LectureInfoStruct());
			myClient.ClientRecv_VodUserInfo(
				4294967294U,
				"녹화기",
				USER_LEVEL_CODE.TEACHER,
				DateTime.Now,
				true);

			// Four caster slots. Only slot 0 is connected, with key (uint)-2; slots 1 to 3 get
			// (uint)-1, which is 4294967295.
			ClientCasterStruct[] casterCenter = new ClientCasterStruct[4];
			for (int i = 0; i < casterCenter.Length; i++)
			{
				casterCenter[i] = new ClientCasterStruct();
				casterCenter[i].UserKey = (uint)(i == 0 ? -2 : -1);
				casterCenter[i].Connected = (i == 0);
			}
			myClient.ClientRecv_CasterInfo(casterCenter);

			// With pictures to replay, the image thread loops forever and never checks for disposal,
			// so it stops only when FreeRessources disposes it.
			myImageThread = new PortThread(
				PORT_THREAD_PRIORITY.BELOW_NORMAL,
				"VirtualClientImageThread",
				new ThreadStart(ImageThreadFunc));
			myImageThread.Start();
		}

		/// <summary>
		/// Sends one audio chunk as an AUDIO token through the same drain-and-deliver path that the
		/// pictures use.
		/// </summary>
		private void OnWave(byte[] audio)
		{
			myAudioSendQueue.EnqueueAudioVideo(TOKEN_ID.AUDIO, 0, audio);
			Send(myAudioSendQueue);
		}

		private void ImageThreadFunc()
		{
			///////////////////////////////////////////////////////////////////////
			// 이미지 파일들을 미리 byte[][] 로 변환해서 준비해 놓는다.

			string folder = @"D:\work\라이브샘용 짤방\큰 이미지들";
			// Without this folder, or with no picture in it, there is nothing to replay: the thread
			// ends and the session stays without a screen.
			string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.jpg") : new string[0];
			if (files.Length == 0)
				return;
			// imageBytes[i] holds the packets of picture i in queue order. EnqueueScreenBitmap
			// later expects the size packet first, then the parts, then one trailing packet that
			// it does not reuse.
			byte[][][] imageBytes = new byte[files.Length][][];

			Font font = new Font("굴림", 60);
			SolidBrush brush = new SolidBrush(Color.Red);
			for (int i = 0; i < files.Length; i++)
			{
				ClientSendQueue _SendQueue = MakeSendQueue();
				Image image = Image.FromFile(files[i]);
				// Each canvas is 10 pixels wider and taller than its picture, so after the clear
				// to red a red strip shows at the right and bottom; the 1-based picture number is
				// drawn in red at the top-left.
				Bitmap bmp = new Bitmap(image.Width + 10, image.Height + 10, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
				Graphics g = Graphics.FromImage(bmp);
				g.Clear(Color.Red);
				PortGraphics.BitmapCopyTo(image, g, 0, 0);
				g.DrawString((i + 1).ToString(), font, brush, new PointF(0, 0));
				Utils.SafeDispose(ref g);
				_SendQueue.EnqueueScreenBitmap(bmp);
				imageBytes[i] = ClientSendQueueToBytes(_SendQueue);
				Utils.SafeDispose(ref bmp);
				Utils.SafeDispose(ref image);
				// Each preprocessing queue has already been drained into imageBytes before
				// StopThread is called.
				_SendQueue.StopThread();
			}

			///////////////////////////////////////////////////////////////////////
			// 큰 이미지도 준비해 놓는다.

			ClientSendQueue _BigSendQueue = MakeSendQueue();
			// One 8192 by 8192 solid red frame, queued and drained the same way, used by the
			// BIG_ALL mode.
			Bitmap bitmap = new Bitmap(8192, 8192, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
			Graphics graphic = Graphics.FromImage(bitmap);
			graphic.Clear(Color.Red);
			Utils.SafeDispose(ref graphic);
			_BigSendQueue.EnqueueScreenBitmap(bitmap);
			byte[][] bigBitmap = ClientSendQueueToBytes(_BigSendQueue);
			Utils.SafeDispose(ref bitmap);
			_BigSendQueue.StopThread();

			///////////////////////////////////////////////////////////////////////
			// 죽어라 시험해라

			ClientSendQueue _SendQueue2 = MakeSendQueue();
			// j selects the test mode and k the picture; j advances only when a step brings k back
			// to 0.
			int j = 0;
			int k = 0;
			while (true)
			{
				// The pictures after k, wrapping past the last picture back to the first; NextIndex
				// wraps k only after the reads.
				int k1 = (k + 1) % imageBytes.Length;
				int k2 = (k + 2) % imageBytes.Length;
				switch ((BITMAP_TEST_MODE)j)
				{
				case BITMAP_TEST_MODE.ALL:
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					Send(_SendQueue2, 500);
					k = NextIndex(k + 1, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.ALL_CLEAR:
					// k % 3 rotates three variants: the full picture, the full picture followed by
					// its first half again, or the first half only. Each is followed by a screen
					// clear in the same send.
					switch (k % 3)
					{
					case 0: EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.ALL); break;
					case 1:
						EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
						EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
						break;
					default: EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF); break;
					};
					_SendQueue2.EnqueueScreenClear();
					Send(_SendQueue2, 500);
					k = NextIndex(k + 1, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.ALL_ALL:
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					Send(_SendQueue2, 500);
					// NextIndex resets to 0 instead of taking the remainder. With 5 pictures,
					// ALL_ALL shows 0 and 1, then 2 and 3, then 4 and k1 = 0; k then becomes
					// NextIndex(6, 5) = 0, so the next mode begins.
					k = NextIndex(k + 2, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.PART_ALL:
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);
					Send(_SendQueue2, 300);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					Send(_SendQueue2, 300);

					k = NextIndex(k + 2, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.ALL_PART:
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);
					Send(_SendQueue2, 300);

					k = NextIndex(k + 2, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.PART_PART_PART:
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);
					// A second half queued without a Send goes out together with the next first
					// half at the following Send, so parts of two pictures reach the client in one
					// batch.
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k2], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k2], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);

					k = NextIndex(k + 3, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.PART_ALL_PART:
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.ALL);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k2], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k2], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);

					k = NextIndex(k + 3, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.PART_PART_ALL:
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);

					EnqueueScreenBitmap(_SendQueue2, imageBytes[k1], ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF);
					Send(_SendQueue2, 300);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k2], ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k2], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					Send(_SendQueue2, 300);

					k = NextIndex(k + 3, imageBytes.Length);
					break;
				case BITMAP_TEST_MODE.BIG_ALL:
					// The big red frame is sent whole, followed in the same batch by the current
					// picture.
					EnqueueScreenBitmap(_SendQueue2, bigBitmap, ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					EnqueueScreenBitmap(_SendQueue2, imageBytes[k], ENQUEUE_SCREEN_BITMAP_MODE.ALL);
					Send(_SendQueue2, 300);
					k = NextIndex(k + 1, imageBytes.Length);
					break;
				}

				// With a single picture k stays 0, so the mode changes after every step.
				if (k == 0)
				{
					j = NextIndex(j + 1, (int)BITMAP_TEST_MODE.COUNT);
				}
			}
		}

		/// <summary>
		/// Order in which the loop cycles the modes. COUNT is not a mode; it is only the number of
		/// modes, used to wrap j.
		/// </summary>
		private enum BITMAP_TEST_MODE
		{
			ALL,
			ALL_CLEAR,
			ALL_ALL,

			ALL_PART,
			PART_ALL,
			PART_PART_PART,
			PART_ALL_PART,
			PART_PART_ALL,

			BIG_ALL,
			COUNT
		};


		/// <summary>
		/// 인덱스 포인터를 증가시키고, 최대길이가 넘어가면 0 으로 변경합니다.
		/// </summary>
		int NextIndex(int next, int length)
		{
			// Any value at or past length becomes 0, however far past it is: with length 5, 7
			// gives 0, not 2.
			if ((next) >= length)
			{
				next = 0;
			}
			return next;
		}

		/// <summary>
		/// Selects which slice of a picture's part packets EnqueueScreenBitmap requeues.
		/// </summary>
		enum ENQUEUE_SCREEN_BITMAP_MODE
		{
			ALL,
			FIRST_HALF,
			SECOND_HALF
		};

		/// <summary>
		/// Requeues packets from a drained picture. bytes[0] is the size packet and bytes[1] to
		/// bytes[Length - 2] are the parts, so count excludes both ends. The size packet goes only
		/// with a slice starting at part 0, and the end marker only with a slice reaching the last
		/// part. With 7 arrays, count is 5: FIRST_HALF sends the size packet and parts 0 and 1, and
		/// SECOND_HALF sends parts 2 to 4 and the end marker.
		/// </summary>
		void EnqueueScreenBitmap(ClientSendQueue _SendQueue, byte[][] bytes, ENQUEUE_SCREEN_BITMAP_MODE mode)
		{
			int start, end;
			int count = bytes.Length - 2;
			switch (mode)
			{
			case ENQUEUE_SCREEN_BITMAP_MODE.FIRST_HALF: start = 0; end = count / 2; break;
			case ENQUEUE_SCREEN_BITMAP_MODE.SECOND_HALF: start = count / 2; end = count; break;
			default: start = 0; end = count; break;
			};

			if (start == 0)
			{
				_SendQueue.EnqueueScreenBitmapSize(bytes[0]);
			}

			for (int i = start; i < end; i++)
			{
				byte[] bytes2 = bytes[i + 1];
				// Each part is queued under the 16-bit value read at byte offset 9 of its stored
				// packet.
				int lpIndex = Utils.Int16(bytes2, 9);
				_SendQueue.EnqueueScreenBitmapPart(lpIndex, bytes2);
			}

			if (end == count)
			{
				_SendQueue.EnqueueScreenControlEndBitmapPart();
			}
		}

		/// <summary>
		/// Empties a queue into an array of packets in dequeue order, stopping at the first null or
		/// zero-length buffer. A buffer holding a segment list adds each segment's backing array as
		/// its own packet.
		/// </summary>
		byte[][] ClientSendQueueToBytes(ClientSendQueue _SendQueue)
		{
			LinkedList<byte[]> linkedList = new LinkedList<byte[]>();
			while (true)
			{
				BufferStruct buffer = _SendQueue.Dequeue();
				if (buffer == null || buffer.Length == 0)
				{
					return linkedList.ToArray();
				}
				if (buffer.Buffer != null)
				{
					linkedList.AddLast(buffer.Buffer);
				}
				else
				{
					foreach (ArraySegment<byte> item in buffer.BufferList)
					{
						linkedList.AddLast(item.Array);
					}
				}
			}
		}

		/// <summary>
		/// Delivers everything queued so far to the client, taking each packet's token from its
		/// first byte. It then optionally sleeps to pace the replay.
		/// </summary>
		void Send(ClientSendQueue _SendQueue, int sleep = 0)
		{
			byte[][] bytess = ClientSendQueueToBytes(_SendQueue);
			foreach (byte[] bytes in bytess)
			{
				myClient.ClientRecv_AudioVideoScreen((TOKEN_ID)bytes[0], bytes);
			}
			if (sleep > 0)
			{
				Thread.Sleep(sleep);
			}
		}

		/// <summary>
		/// Every queue built here has IsBlocked2Send set; its contents reach the client only
		/// through ClientSendQueueToBytes.
		/// </summary>
		ClientSendQueue MakeSendQueue()
		{
			ClientSendQueue _SendQueue = new ClientSendQueue();
			_SendQueue.IsBlocked2Send = true;
			return _SendQueue;
		}

		/// <summary>
		/// There is no outbound traffic: no send queue is exposed, and chat, login and logout do
		/// nothing.
		/// </summary>
		public override ClientSendQueue SendQueue { get { return null; } }

		public override void SendChat(uint UserKey, byte[] BytesStr) { }
		public override void SendLogin(string UserLoginId, string Password) { }
		public override void SendLogout(uint UserKey) { }

		/// <summary>
		/// Playback figures are fixed: 100 for both lengths, time 0, speed 1 and never paused.
		/// Every setter is ignored.
		/// </summary>
		public override int VodPlayFullLength { get { return 100; } }
		public override int VodPlayLength { get { return 100; } }

		public override int VodPlayBackTime { get { return 0; } set { } }
		public override float VodPlaySpeed { get { return 1; } set { } }
		public override bool VodPlayPause { get { return false; } set { } }

		public override void ScreenRefesh() { }
	}
}
