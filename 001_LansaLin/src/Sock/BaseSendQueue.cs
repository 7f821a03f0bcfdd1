using System;
using System.Collections.Generic;

namespace LansaLin.Sock
{
    // 패킷은 byte[] 또는 ArraySegment list 형태로 보관된다.
    // list 형태는 전송 계층에서 gather 전송(BeginSend buffer list)으로 보낸다.
    internal class BufferStruct
	{
		public readonly bool IsClosing;
		public readonly byte[] Buffer;
		public readonly IList<ArraySegment<byte>> BufferList;
		public readonly int Length;

		public BufferStruct(byte[] Buffer)
		{
			this.Buffer = Buffer;
			this.Length = Buffer.Length;
			this.IsClosing = false;
			this.BufferList = null;
		}

		public BufferStruct(IList<ArraySegment<byte>> BufferList, int Length)
		{
			this.BufferList = BufferList;
			this.Length = Length;
			this.IsClosing = false;
			this.Buffer = null;
		}

		private BufferStruct(int dummy)
		{
			this.IsClosing = true;
			this.Buffer = null;
			this.BufferList = null;
			this.Length = 0;
		}

		/// <summary>
		/// Returns the unsent tail as a new BufferStruct that refers to the same arrays without
		/// copying. sent must be between 1 and Length; equal to Length returns null. For example,
		/// segments of 3 and 5 bytes with sent=4 leave a single segment at offset 1 of the second
		/// array, holding 4 bytes.
		/// </summary>
		public BufferStruct RemainingAfter(int sent)
		{
			if (sent <= 0 || sent > Length)
				throw new ArgumentOutOfRangeException("sent");

			if (sent == Length)
				return null;

			if (Buffer != null)
				return new BufferStruct(new ArraySegment<byte>[] { new ArraySegment<byte>(Buffer, sent, Length - sent) }, Length - sent);

			List<ArraySegment<byte>> remain = new List<ArraySegment<byte>>(BufferList.Count);
			int skip = sent;
			foreach (ArraySegment<byte> seg in BufferList)
			{
				if (skip >= seg.Count)
				{
					skip -= seg.Count;
				}
				else
				{
					remain.Add(new ArraySegment<byte>(seg.Array, seg.Offset + skip, seg.Count - skip));
					skip = 0;
				}
			}
			return new BufferStruct(remain, Length - sent);
		}

		/// <summary>
		/// A shared close marker with Length 0. It is compared by its IsClosing flag.
		/// </summary>
		public static BufferStruct CLOSING = new BufferStruct(0);
	}

    /// <summary>
    /// Receiver별 잠재적으로 blocking된 송신을 nonblocking으로 처리하기 위한 send queue
    /// 하나의 instance는 하나의 Receiver에 연결된다.
    /// Dequeue(송신쓰레드) - Enqueue(SOCK 이벤트 처리쓰레드)가 동시성 문제가 있면서 blocking이 잠재적으로
    /// 있을 수 있는 (소켓) recv/send 과정을 bridging해준다.
    /// 여러 종류의 SendQueue를 위해 abstract class로 되어 있다.
    /// </summary>
    /// <typeparam name="TSelf">[CurType]</typeparam>
    internal abstract class BaseSendQueue<TSelf> where TSelf : BaseSendQueue<TSelf>, new()
    {
        /// <summary>바인드된 소켓 ID</summary>
		public SOCK_ID SockId;
        /// <summary>network layer. _Send(Resource)을 위해서 Enqueue 사이에 send 이벤트가 호출되어야 함</summary>
        MultiSocket<TSelf> myMultiSocket;

        /// <summary> 현재 송신 중인지(Dequeue에서 보낼 패킷이 있으면 true가 된다) </summary>
        bool myIsSending;
        /// <summary>Close 요청했음</summary>
		bool myIsClosed;

        bool myIsBlocked2Send;
		byte[] myClosedPacket;
		bool myEcho;
		static readonly byte[] ECHO_PACKET;

        protected readonly object LOCK_OBJ = new object();

        #region public methods

        public BaseSendQueue()
        {
            myIsSending = false;
            myIsClosed = false;
            myClosedPacket = null;
            myIsBlocked2Send = false;
			myEcho = false;
        }


		/// <summary>
		/// The echo packet is built once: an ECHO token with a 4-byte zero payload, which matches
		/// the 4-byte echo rule on receive.
		/// </summary>
		static BaseSendQueue()
        {
			PutBuffer pb = new PutBuffer();
			pb.Put32(0);
			ECHO_PACKET = pb.ToByteArray(TOKEN_ID.ECHO);
		}

		/// <summary>
        /// 이벤트 핸들러 설정
        /// </summary>
        public void Bind(MultiSocket<TSelf> ms, SOCK_ID SockId)
        {
            myMultiSocket = ms;
			this.SockId = SockId;
        }

        /// <summary>
        /// 다음에 보낼 패킷을 리턴한다
        /// MultiSocket의 __BeginSend에서 호출
		/// 보낼 것이 없으면 null 리턴
        /// </summary>
        public BufferStruct Dequeue()
        {
            lock (LOCK_OBJ)
            {
			    BufferStruct res = null;
                //닫기 요청됨
                if (myIsClosed)
                {
    				if (myClosedPacket != null)
					{
						//close 직전에 send할 필요가 있는 packet이 있다면 그걸 준다
						res = new BufferStruct(myClosedPacket);
						myClosedPacket = null;
					}
					else
					{
						//닫기!
						res = BufferStruct.CLOSING;
					}
                }
				else
				{
					res = _Dequeue();
					// The echo goes out only when the real queue is empty, so it never splits or
					// delays data packets.
					if (myEcho)
					{
						//멀티스레드의 딜레이나 lock을 배제하기 위해 ECHO 패킷은 보내는 도중에는 대기큐에 넣지않고 가장 나중에 보낸다
						if (res == null || res.Length == 0)
						{
							myEcho = false;
							res = new BufferStruct(ECHO_PACKET);
						}
					}
				}

				// CLOSING has Length 0, so it leaves the sending flag false.
				myIsSending = res != null && res.Length != 0;
				return res;
            }
        }

		/// <summary>
		/// send() 후에 호출하면 ACK & 소켓절단 여부 체크용 ECHO 패킷을
		/// 쓰기 대기큐로 보냄 → 큐가 비게 되면 보냄
		/// </summary>
		public void SetEcho()
		{
			lock (LOCK_OBJ)
			{
				myEcho = true;
			}
			InvokeSend();
		}

        /// <summary> send queue에 보낼 것이 있음을 알림</summary>
        protected void InvokeSend()
        {
            if (myIsBlocked2Send)
                return;
            if (!myIsSending)
				myMultiSocket.InvokeSend(SockId);
		}

        /// <summary>
        /// 수신자의 queue가 가득차서 더이상 넣을 수 없으므로 연결을 끊는다
        /// 후처리(알림, 로그) 포함
        /// 중계 쓰레드에서 호출
        /// </summary>
        protected void CloseOverloadedConnection()
        {
            SetClosed(null);

			if (myMultiSocket != null)
				myMultiSocket.CloseOverloadedConnection(SockId);
        }

        /// <summary>
        /// 수신자에게 소켓 닫는 명령을 보낸다. close 당시의 queue는 비운 다음에 닫는다.
        /// </summary>
        /// <param name="bytes">close 직전에 보낼 패킷</param>
        public void SetClosed(byte[] bytes)
        {
            lock(LOCK_OBJ)
            {
                myIsClosed = true;
                myClosedPacket = bytes;
                ClearAll();
            }
            InvokeSend();
        }

		protected bool Closed
		{
			get
			{
				return myIsClosed;
			}
		}
		#endregion

		public bool IsBlocked2Send
        {
            get
            {
                return myIsBlocked2Send;
            }
            // Unblocking kicks the sender, because sends requested while blocked were skipped.
            set
            {
                myIsBlocked2Send = value;
                if (!value)
                    InvokeSend();
            }
        }
		#region abstract

		protected abstract void ClearAll();

		protected abstract BufferStruct _Dequeue();

        #endregion
    }
}
