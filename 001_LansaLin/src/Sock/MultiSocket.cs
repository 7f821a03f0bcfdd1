/*
 * Runs a TCP transport around one connected socket at a time. The socket is either accepted from a
 * listener or registered by the subclass. Incoming bytes are rebuilt into packets made of a 1-byte
 * token, a 4-byte length and a payload, and outgoing packets are pulled from that socket's send
 * queue. The async accept, receive and send callbacks run under lock(sock), and they pass work as
 * EventStruct items through myCaller to EventCallback, which calls the abstract OnAccept, OnRecv,
 * OnError and OnCustom hooks. Every close, clean or failed, goes through ErrorHandler and then
 * ___ErrorHandler. A subclass calls StartListening or RegisterClientSocket followed by
 * StartReceive, and can call StartEchoThread to probe idle connections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LansaLin.Sock
{
    /// <summary>
    /// Each registered socket gets a fresh TSendQueue, which is bound back to this instance so that
    /// the queue can call InvokeSend when it has data.
    /// </summary>
    internal abstract class MultiSocket<TSendQueue> :
        DisposableClass where TSendQueue : BaseSendQueue<TSendQueue>, new()
    {
        #region variables

        private readonly string mySockName;
        /// <summary>
        /// Size of the per-socket buffer that BeginReceive fills. A packet larger than this arrives
        /// over several RecvCallback calls, and RecvData joins the pieces.
        /// </summary>
        private const int RECV_BUFFER_LENGTH = 16384;
        private AsyncCallback myAcceptCallback;
        private AsyncCallback mySendCallback, myRecvCallback;
        private Socket myListenerSocket;

        //socket id. id 하나당 소켓 하나
        private SOCK_ID _mySocketId;
        /// <summary>
        /// Together with _mySocketId and _mySocketSendQueue, this holds the only socket.
        /// RegisterSocket overwrites all three, so after a second registration, FindSock no longer
        /// finds the earlier socket.
        /// </summary>
        SockStruct _mySocketStruct;

        //send 큐. socket 하나당 send 큐 하나
        TSendQueue _mySocketSendQueue;
        /// <summary>
        /// A single queue that carries accept, receive, error and custom events to EventCallback,
        /// so the abstract hooks run off the socket callback threads.
        /// </summary>
        private PortThreadPoolCaller<EventStruct> myCaller;
        /// <summary>
        /// Set only by FreeRessources. Callbacks and send paths that are still in flight check it
        /// and drop their work once disposal has begun.
        /// </summary>
        private bool myIsClosing;
        /// <summary>
        /// Written with Interlocked.Add from the callbacks and read with VolatileRead by the public
        /// properties.
        /// </summary>
        private long mySocketTotalSend, mySocketTotalRecv;
        private PortThread myEchoThread;

        #endregion

        #region implement inheritable

        protected abstract void PreSocketDispose();
        protected abstract void PostSocketDispose();

        /// <summary>리스닝소켓으로 접속, 클라이언트 소켓 등록</summary>
        /// <returns>true면 이 소켓에 대한 recv 시작, false면 닫음</returns>
        protected abstract bool OnAccept(SOCK_ID SockId, TSendQueue SendQueue);

        protected abstract void OnError(SOCK_ID SockId, TSendQueue SendQueue, Exception e);

        protected abstract void OnRecv(SOCK_ID SockId, TOKEN_ID TokId, byte[] bytes);

        protected abstract void OnCustom(object obj);

        #endregion

        #region constructor

        /// <summary>
        /// The three AsyncCallback delegates are created once and reused for every Begin call.
        /// FreeRessources sets them to null.
        /// </summary>
        protected MultiSocket(string SockName)
        {
            mySockName = SockName;
            myCaller = new PortThreadPoolCaller<EventStruct>(PORT_THREAD_POOL_PRIORITY.SOCKET_EVENT,
                new PortThreadPoolCaller<EventStruct>.CallbackDelegate(EventCallback), 1);
            myAcceptCallback = new AsyncCallback(AcceptCallback);
            mySendCallback = new AsyncCallback(SendCallback);
            myRecvCallback = new AsyncCallback(RecvCallback);
        }

        /// <summary>
        /// myIsClosing is set first so that callbacks still running discard their data. The held
        /// socket is disposed here directly and not through ___ErrorHandler, so OnError is not
        /// called for it. PreSocketDispose runs before that disposal and PostSocketDispose after
        /// it.
        /// </summary>
        protected sealed override void FreeRessources()
        {
            //--- 스레드
            myIsClosing = true;
            Utils.SafeDispose(ref myEchoThread);

            //리스닝 소켓
            Utils.SafeDispose(ref myListenerSocket);

            //--- 접속된 소켓들
            //pre
            PreSocketDispose();

            _mySocketId = null;
            Utils.SafeDispose(ref _mySocketStruct);
            _mySocketSendQueue = null;
            mySendCallback = null;
            myRecvCallback = null;
            myAcceptCallback = null;

            //post
            PostSocketDispose();
        }

        /// <summary>
        /// Only the first call for a socket begins receiving. The flag is checked again inside
        /// lock(sock) so that two racing callers cannot both start a receive loop.
        /// </summary>
        protected void StartReceive(SOCK_ID SockId)
        {
            SockStruct sock = FindSock(SockId);
            if (sock == null)
            {
                D.NeverHere();
                return;
            }

            if (sock.IsStartReceive)
            {
                //이미 Startr Receive 되어있따고?? 앱 클라이언트 버그다!!
                D.NeverHere();
                return;
            }

            lock (sock)
            {
                if (sock.IsStartReceive)
                {
                    //이미 Startr Receive 되어있따고?? 앱 클라이언트 버그다!!
                    D.NeverHere();
                    return;
                }

                sock.IsStartReceive = true;
                __BeginReceive(sock);
            }
        }

        /// <summary>
        /// Returns null once ___ErrorHandler has cleared the held socket.
        /// </summary>
        protected TSendQueue GetSendQueue(SOCK_ID SockId)
        {
            // only one socket is held, so the current send queue is returned
            return _mySocketSendQueue;
        }

        #endregion

        #region transfer

        public long SocketTotalSend { get { return Thread.VolatileRead(ref mySocketTotalSend); } }
        public long SocketTotalRecv { get { return Thread.VolatileRead(ref mySocketTotalRecv); } }

        /// <summary>
        /// Always fills the buffer from offset 0. This works because RecvData copies every chunk
        /// out before the next receive is posted. A synchronous SocketError is sent to
        /// ErrorHandler, the same as an exception.
        /// </summary>
        private void __BeginReceive(SockStruct sock)
        {
            try
            {
                if (sock.IsDisposed)
                    return;
                SocketError err;
                sock.SocketHandle.BeginReceive(sock.BeginReceiveBuffer, 0, sock.BeginReceiveBuffer.Length,
                    SocketFlags.None, out err, myRecvCallback, sock);
                if (err != SocketError.Success)
                    ErrorHandler(sock, err);
            }
            catch (Exception e)
            {
                ErrorHandler(sock, e);
            }
        }

        /// <summary>
        /// Holds lock(sock) so that parsing and re-posting the receive do not interleave with sends
        /// or with the IsDisposed checks on the same socket. The order is: check Connected,
        /// EndReceive, record activity, check closing, treat zero bytes as a close, update stats,
        /// parse, queue an event, and only then re-post, because the next receive reuses the same
        /// buffer.
        /// </summary>
        private void RecvCallback(IAsyncResult ar)
        {
            //어떤 소켓인가
            SockStruct sock = (SockStruct)ar.AsyncState;
            if (sock.IsDisposed)
                return;
            lock (sock)
            {
                try
                {
                    if (sock.IsDisposed)
                        return;

                    // 원치않게 닫힌 소켓 감지
                    //  - 서버의 소켓을 닫았음에도 즉시 EndSend/EndRecv 콜백 등이 불리지는 않고,
                    //	  keepalive 신호를 기다린 후에야 콜백 호출됨. 
                    //  - 서버의 소켓이 이미 닫힌 후 또한 콜백을 받는 경우는 없음!
                    // 위 세상 원칙에 따르면, 원치않게 닫힌 소켓의 EndRecv 콜백에서 0바이트를 전송받더라도 원인을 확인할 수 없다.
                    // 그렇다고 해서 BeginRecv 결과값인 0바이트를 받았다고 해서 무조건 Close를 해 버리면 정상적인 Close 과정에도 문제발생.
                    // 따라서 SocketState 플래그를 활용해야 한다.
                    if (!sock.SocketHandle.Connected)
                    {
                        //상대방이 소켓을 닫았음!
                        ErrorHandler(sock, (Exception)null);
                        return;
                    }

                    //소켓버퍼에 채워진 길이
                    SocketError errCode;
                    // EndReceive gives the number of bytes written into BeginReceiveBuffer,
                    // counted from index 0.
                    int SockBufferLength = sock.SocketHandle.EndReceive(ar, out errCode);
                    if (errCode != SocketError.Success)
                    {
                        ErrorHandler(sock, errCode);
                        return;
                    }

                    // The tick is updated before the closing check, so the echo thread counts any
                    // arrival as activity.
                    sock.LastNetworkTick = Utils.AppMilliSec;
                    if (myIsClosing)
                        return;	//이미 소켓이 닫혔다. 받은 정보 무시

                    //정상 Close 과정.
                    if (SockBufferLength == 0)
                    {
                        ErrorHandler(sock, (Exception)null);
                        return;
                    }

                    //통계용. 실제 주고받은 데이터의 양
                    Interlocked.Add(ref mySocketTotalRecv, SockBufferLength);

                    // One chunk can complete several packets. Only one EVENT_RECV is queued per
                    // chunk, and RecvSock takes every completed packet at once.
                    bool msgRecved = RecvData(sock, SockBufferLength);
                    if (msgRecved)
                        myCaller.Enqueue2ThreadPool(new EventStruct(sock));

                    __BeginReceive(sock);
                }
                catch (Exception e)
                {
                    ErrorHandler(sock, e);
                }
            }
        }

        /// <summary>토큰별 유효 페이로드 길이인지 검사(크기검증/메모리 공격 방지)</summary>
        internal static bool IsValidPayloadLength(TOKEN_ID token, int length)
        {
            switch (token)
            {
                case TOKEN_ID.ECHO:
                    // 에코 패킷은 4바이트 페이로드만 허용
                    return length == 4;
                case TOKEN_ID.AUDIO:
                    return length > 0 && length <= 1024 * 1024;
                case TOKEN_ID.VIDEO:
                case TOKEN_ID.SCREEN:
                    // 오버헤드 포함 상한: 272MB
                    return length > 0 && length <= 272 * 1024 * 1024;
                case TOKEN_ID.CHAT:
                case TOKEN_ID.WHITEBOARD:
                case TOKEN_ID.VOD_CONTROL:
                case TOKEN_ID.VOD_KEYFRAME:
                case TOKEN_ID.VOD_CHAT:
                case TOKEN_ID.MANAGER:
                case TOKEN_ID.MANAGER_ACK:
                    return length > 0 && length <= 16 * 1024 * 1024;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The parse state lives in SockStruct, so a packet split across receive chunks continues
        /// where it stopped. myRecvIndex is not reset after the header, so the payload is written
        /// just after the 5 copied header bytes. Example: a 20-byte chunk holds a valid header with
        /// length 10, 10 payload bytes and 5 more. The header copy takes 5 bytes (index 5) and a
        /// 15-byte buffer is made. The body copy takes min(15-5, 15) = 10 bytes, the index reaches
        /// 15 and the packet is committed. The last 5 bytes then become the next header.
        /// </summary>
        private bool RecvData(SockStruct sock, int SockBufferLength)
        {
            // 가변길이 수신:
            //   1) 헤더 5바이트를 먼저 받음(헤더받기 플래그)
            //   2) 헤더에서 totalLength를 읽고 버퍼 할당, 페이로드와 함께 5바이트 헤더를 복사(호환성)
            //   3) totalLength만큼 채워지면 메시지 완성 목록에 커밋
            bool msgRecved = false;
            int SockBufferIndex = 0;
            while (SockBufferIndex < SockBufferLength)
            {
                int copylen;
                if (sock.myRecvHeaderFlag)
                {
                    copylen = Math.Min(sock.myRecvHeader.Length - sock.myRecvIndex, SockBufferLength - SockBufferIndex);
                    Array.Copy(sock.BeginReceiveBuffer, SockBufferIndex, sock.myRecvHeader, sock.myRecvIndex, copylen);
                    sock.myRecvIndex += copylen;

                    if (sock.myRecvIndex == sock.myRecvHeader.Length)
                    {
                        //--- 헤더 도착
                        sock.myRecvHeaderFlag = false;

                        // The length is read from header bytes 1 to 4, and byte 0 is the token.
                        int totalLength = Utils.Int32(sock.myRecvHeader, 1);
                        // The exception is caught in RecvCallback, which sends it to ErrorHandler,
                        // so a bad length closes the connection before any large buffer is
                        // allocated.
                        if (!IsValidPayloadLength((TOKEN_ID)sock.myRecvHeader[0], totalLength))
                        {
                            // 비현실적이거나 토큰에 비해 과도한 길이 → 바로 닫아버림(메모리 공격 방지)
                            throw new InvalidDataException("Invalid packet payload length.");
                        }

                        //--- 본문을 받을 버퍼 준비
                        sock.myRecvBuffer = new byte[sock.myRecvHeader.Length + totalLength];
                        //--- 본문에도 5바이트 헤더도 채우도록 함
                        Array.Copy(sock.myRecvHeader, 0, sock.myRecvBuffer, 0, sock.myRecvHeader.Length);
                    }
                }
                else
                {
                    //--- 본문 쓰기
                    copylen = Math.Min(sock.myRecvBuffer.Length - sock.myRecvIndex, SockBufferLength - SockBufferIndex);
                    Array.Copy(sock.BeginReceiveBuffer, SockBufferIndex, sock.myRecvBuffer, sock.myRecvIndex, copylen);
                    sock.myRecvIndex += copylen;

                    if (sock.myRecvIndex == sock.myRecvBuffer.Length)
                    {
                        //--- 메시지 완성
                        msgRecved = true;
                        // myRecvBuffers is shared with RecvSock on the event thread. Each
                        // committed array is a whole packet, including its header.
                        sock.myRecvBuffers.Add(sock.myRecvBuffer);
                        // Resets the state so the next byte read is treated as the start of a
                        // header.
                        sock.SetRecvHeader();
                    }
                }
                // Loop progress: every iteration consumes copylen bytes until the chunk is used
                // up.
                SockBufferIndex += copylen;
            }//while
            // Returns true if at least one packet was completed in this chunk, even if a partial
            // packet is left over.
            return msgRecved;
        }

        /// <summary>
        /// Completed packets are taken under lock(sock), but OnRecv is called outside the lock, so
        /// a slow handler does not hold up the receive callback. IsDisposed is checked before each
        /// packet, so a close that happens mid-batch drops the rest.
        /// </summary>
        private void RecvSock(SockStruct sock)
        {
            if (sock.IsDisposed)
                return;
            LinkedList<byte[]> Packets;
            lock (sock)
            {
                if (sock.IsDisposed)
                    return;
                Packets = sock.myRecvBuffers.GetAll();
                if (Packets == null)
                    return;
            }
            foreach (byte[] Packet in Packets)
            {
                if (sock.IsDisposed)
                    return;

                // Byte 0 of the stored packet is the token. The array passed to OnRecv still
                // starts with the 5-byte header.
                TOKEN_ID token = (TOKEN_ID)Packet[0];
                switch (token)
                {
                    case TOKEN_ID.ECHO:
                        //do nothing
                        break;

                    default:
                        OnRecv(sock.SockId, token, Packet);
                        break;
                }
            }
        }

        //send 큐에 있는 것을 꺼내어 보낸다
        public void InvokeSend(SOCK_ID SockId)
        {
            // Called from the send queue when it has data. It does nothing while closing or when
            // SockId is not the held socket.
            if (myIsClosing)
                return;
            SockStruct sock = FindSock(SockId);
            if (sock == null || sock.IsDisposed)
                return;
            lock (sock)
            {
                if (sock.IsDisposed)
                    return;
                __BeginSend(sock);
            }
        }

        /// <summary>
        /// A SendingSize above zero means a send is already in flight, so each socket has at most
        /// one outstanding BeginSend. Dequeue gives out CLOSING only after any packet given to
        /// SetClosed has been sent. When it appears, the socket is closed through the error path.
        /// </summary>
        private void __BeginSend(SockStruct sock)
        {
            if (myIsClosing)
                return;

            if (sock == null || sock.IsDisposed || sock.SendingSize > 0)
                return;
            BufferStruct buffer = sock.SendQueue.Dequeue();
            if (buffer == null)
                return;

            // the sentinel close packet is not sent; instead the socket is closed after the last packet
            if (buffer.IsClosing)
            {
                ErrorHandler(sock, (Exception)null);
                return;
            }

            sock.SendingBuffer = buffer;
            sock.SendingSize = buffer.Length;
            ContinueSend(sock);
        }

        /// <summary>
        /// Used both for a new packet and for the rest of a partial send. RemainingAfter always
        /// returns the list form, so continuations go through the gather overload.
        /// </summary>
        private void ContinueSend(SockStruct sock)
        {
            BufferStruct toSend = sock.SendingBuffer;

            SocketError err;
            if (toSend.Buffer == null)
            {
                // gathered send for non-contiguous packets
                sock.SocketHandle.BeginSend(toSend.BufferList, SocketFlags.None, out err, mySendCallback, sock);
            }
            else
            {
                sock.SocketHandle.BeginSend(toSend.Buffer, 0, toSend.Length, SocketFlags.None, out err, mySendCallback, sock);
            }

            // Recording the tick when a send starts means an echo sent by the echo thread also
            // resets the idle timer.
            sock.LastNetworkTick = Utils.AppMilliSec;

            if (err != SocketError.Success)
            {
                ErrorHandler(sock, err);
                return;
            }
        }

        /// <summary>
        /// Follows the same lock and disposal checks as RecvCallback. A completed send either
        /// continues the same packet or pulls the next one, which keeps the send chain going
        /// without any outside trigger.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            //어떤 소켓인가
            SockStruct sock = (SockStruct)ar.AsyncState;
            if (sock.IsDisposed)
                return;
            lock (sock)
            {
                try
                {
                    if (sock.IsDisposed)
                        return;

                    // 원치않게 닫힌 소켓 감지
                    if (!sock.SocketHandle.Connected)
                    {
                        ErrorHandler(sock, (Exception)null);
                        return;
                    }

                    //보낸 크기
                    SocketError errCode;
                    int bytesSent = sock.SocketHandle.EndSend(ar, out errCode);
                    if (errCode != SocketError.Success)
                    {
                        ErrorHandler(sock, errCode);
                        return;
                    }

                    sock.LastNetworkTick = Utils.AppMilliSec;
                    if (myIsClosing)
                        return;	//이미 소켓이 닫혔다

                    //상대방이 소켓을 닫았다
                    if (bytesSent == 0)
                    {
                        ErrorHandler(sock, (Exception)null);
                        return;
                    }

                    //통계용. 보낸 데이터의 양
                    Interlocked.Add(ref mySocketTotalSend, bytesSent);

                    //보낸 만큼 보냈음을 표시함
                    sock.AdvanceSend(bytesSent);

                    //덜보냈으면 보내기 이어서
                    if (sock.SendingSize > 0)
                    {
                        // Example: a 100-byte packet with 60 bytes sent leaves one segment at
                        // offset 60 with 40 bytes, so SendingSize is 40 and the remainder is sent
                        // before __BeginSend asks the queue again.
                        ContinueSend(sock);
                        return;
                    }

                    //다음 패킷 보내기
                    __BeginSend(sock);
                }
                catch (Exception e)
                {
                    ErrorHandler(sock, e);
                }
            }
        }

        #endregion

        #region connection

        #region Listen

        /// <summary>
        /// Listens on every local IPv4 address.
        /// </summary>
        protected void StartListening(int port)
        {
            StartListening(new IPEndPoint(IPAddress.Any, port));
        }

        /// <summary>
        /// Makes an IPv4 TCP listener and starts the accept loop. The accept state is null because
        /// the callback reads myListenerSocket directly.
        /// </summary>
        protected void StartListening(IPEndPoint ep)
        {
            myListenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            D.Write(D.LEVEL.NO_FILE, "try to port-binding to " + ep.Port);
            myListenerSocket.Bind(ep);
            myListenerSocket.Listen(100);	//backlog 100
            myListenerSocket.BeginAccept(myAcceptCallback, null);   //서버의 listen socket
        }

        /// <summary>
        /// Not started by the constructor. It must be called separately, and FreeRessources
        /// disposes the thread.
        /// </summary>
        public void StartEchoThread()
        {
            myEchoThread = new PortThread(PORT_THREAD_PRIORITY.BELOW_NORMAL,
                SockName + ".EchoThread", EchoThreadFunc);
            myEchoThread.Start();
        }

        /// <summary>
        /// Polls every 200 ms. After 2000 ms with no send or receive, SetEcho is called. Repeated
        /// calls only set the same flag, so one ECHO is pending until the queue runs empty. An
        /// accepted socket keeps a tick of 0 until its first traffic, so it is probed on the first
        /// pass. Exceptions are swallowed so that the loop keeps running.
        /// </summary>
        private void EchoThreadFunc()
        {
            while (true)
            {
                long curr = Utils.AppMilliSec;

                //send queue 하나마다 체크
                try
                {
                    SockStruct sock = _mySocketStruct;
                    if (sock != null)
                    {
                        if ((curr - sock.LastNetworkTick) >= 2000)
                        {
                            //마지막 송수신 후 2초가 지나면 ECHO 패킷을 보냄
                            sock.SendQueue.SetEcho();
                        }
                    }
                }
                catch { }

                Thread.Sleep(200);
            }//while
        }

        /// <summary>
        /// The new socket is sent to the event thread, and accept is re-posted at once. A failed
        /// EndAccept produces no event but still re-posts the accept.
        /// </summary>
        private void AcceptCallback(IAsyncResult ar)
        {
            Socket handle = null;
            try
            {
                handle = myListenerSocket.EndAccept(ar);    //새로운 클라이언트 소켓
            }
            catch
            {
                //리스닝 소켓의 종료로 인한 예외. 리스닝 소켓은 리스닝스레드가 소유하나 리소스해제는 별도의 스레드가 한다. 
                handle = null;
            }

            if (handle != null)
                myCaller.Enqueue2ThreadPool(new EventStruct(handle));

            try
            {
                myListenerSocket.BeginAccept(myAcceptCallback, null);
            }
            catch (ObjectDisposedException)
            {
                return;     //리스닝 소켓이 닫힘
            }
            catch (System.NullReferenceException)
            {
                return;     //리스닝 소켓이 닫힘
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.CRITICAL, e);
            }
        }

        /// <summary>
        /// Sends obj through the same event queue, so OnCustom runs in order with socket events.
        /// </summary>
        protected void EnqueueCustom(object obj)
        {
            myCaller.Enqueue2ThreadPool(new EventStruct(0, obj));
        }

        private enum EVENT_FLAG
        {
            EVENT_ACCEPT,
            EVENT_ERROR,
            EVENT_RECV,
            EVENT_CUSTOM,
        }

        /// <summary>
        /// The constructor overloads choose the event kind. The unused int argument separates the
        /// custom form from the receive form, which takes a SockStruct.
        /// </summary>
        private class EventStruct
        {
            public readonly EVENT_FLAG flag;
            public readonly object obj;
            public readonly Exception err;

            public EventStruct(Socket handle) //accept
            {
                flag = EVENT_FLAG.EVENT_ACCEPT;
                obj = handle;
                err = null;
            }

            public EventStruct(SockStruct sock, Exception e)
            {
                flag = EVENT_FLAG.EVENT_ERROR;
                obj = sock;
                err = e;
            }

            public EventStruct(SockStruct sock)
            {
                flag = EVENT_FLAG.EVENT_RECV;
                obj = sock;
                err = null;
            }

            public EventStruct(int dummy, object obj) //for custom event
            {
                flag = EVENT_FLAG.EVENT_CUSTOM;
                err = null;
                this.obj = obj;
            }
        }

        /// <summary>
        /// Per-connection state. Its mutable send and receive fields are changed inside lock(sock)
        /// by the callbacks.
        /// </summary>
        private class SockStruct : DisposableClass
        {
            public readonly SOCK_ID SockId;
            public readonly Socket SocketHandle;
            public readonly TSendQueue SendQueue;
            public long LastNetworkTick;
            public int SendingSize;
            public BufferStruct SendingBuffer;
            public byte[] BeginReceiveBuffer;
            public byte[] myRecvBuffer;
            public byte[] myRecvHeader;
            public bool myRecvHeaderFlag;
            public int myRecvIndex;
            public bool IsStartReceive;
            public MutexList<byte[]> myRecvBuffers;

            //보낸 만큼 송신 버퍼를 줄임
            public void AdvanceSend(int sent)
            {
                // RemainingAfter returns null when the whole buffer has gone, and that sets
                // SendingSize to 0, which is what lets __BeginSend take the next packet.
                SendingBuffer = SendingBuffer.RemainingAfter(sent);
                SendingSize = SendingBuffer == null ? 0 : SendingBuffer.Length;
            }

            /// <summary>
            /// Starts in header mode, so the first received bytes are read as a packet header.
            /// </summary>
            public SockStruct(SOCK_ID SockId, Socket SocketHandle, TSendQueue SendQueue)
            {
                this.SockId = SockId;
                this.SocketHandle = SocketHandle;
                this.SendQueue = SendQueue;
                LastNetworkTick = 0;
                SendingSize = 0;
                BeginReceiveBuffer = new byte[RECV_BUFFER_LENGTH];
                myRecvHeader = new byte[5];
                IsStartReceive = false;
                myRecvBuffers = new MutexList<byte[]>();
                SetRecvHeader();
            }

            /// <summary>
            /// Closes the socket before the receive list is disposed.
            /// </summary>
            protected override void FreeRessources()
            {
                SocketHandle.Close();
                ((IDisposable)SocketHandle).Dispose();
                SendingBuffer = null;
                SendingSize = 0;
                Utils.SafeDispose(ref myRecvBuffers);
            }

            //다음 패킷의 헤더부터 받도록 초기화
            public void SetRecvHeader()
            {
                // Clearing myRecvBuffer drops the reference to the previous packet, which by now
                // is owned by myRecvBuffers.
                myRecvHeaderFlag = true;
                myRecvIndex = 0;
                myRecvBuffer = null;
            }
        }

        /// <summary>
        /// Runs on myCaller's thread, so every abstract hook and each ___ErrorHandler call runs
        /// here. A failure while dispatching received packets also closes that socket.
        /// </summary>
        private void EventCallback(EventStruct ev)
        {
            switch (ev.flag)
            {
                case EVENT_FLAG.EVENT_ACCEPT:
                    SocketAccept((Socket)ev.obj);
                    break;
                case EVENT_FLAG.EVENT_ERROR:
                    try
                    {
                        ___ErrorHandler((SockStruct)ev.obj, ev.err);
                    }
                    catch (ThreadAbortException e) { D.Dump(D.LEVEL.WARNING, e); }
                    catch (Exception e) { D.Dump(D.LEVEL.CRITICAL, e); }
                    break;
                case EVENT_FLAG.EVENT_RECV:
                    SockStruct sock = (SockStruct)ev.obj;
                    try
                    {
                        RecvSock(sock);
                    }
                    catch (ThreadAbortException e)
                    {
                        ___ErrorHandler(sock, e);
                    }
                    catch (Exception e)
                    {
                        D.Dump(D.LEVEL.ERROR, e);
                        ___ErrorHandler(sock, e);
                    }
                    break;
                case EVENT_FLAG.EVENT_CUSTOM:
                    OnCustom(ev.obj);
                    break;
                default:
                    D.NeverHere();
                    break;
            }
        }

        /// <summary>
        /// If OnAccept returns false, no receive is started and the socket is closed.
        /// </summary>
        private void SocketAccept(Socket SocketHandle)
        {
            // If RegisterSocket throws, sock stays null, so ___ErrorHandler only reaches
            // D.NeverHere.
            SockStruct sock = null;
            try
            {
                sock = RegisterSocket(SocketHandle);
                if (OnAccept(sock.SockId, sock.SendQueue))
                {
                    StartReceive(sock.SockId);
                }
                else
                {
                    Close(sock.SockId);
                }
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
                ___ErrorHandler(sock, e);
            }
        }

        /// <summary>
        /// Unlike accepted sockets, this does not start receiving, so the caller must call
        /// StartReceive next. The tick is set so that the echo thread does not probe immediately.
        /// </summary>
        protected SOCK_ID RegisterClientSocket(Socket SocketHandle, string Name, IPEndPoint approvedEndpoint = null)
        {
            SockStruct sock = RegisterSocket(SocketHandle, approvedEndpoint);
            sock.SockId.Name = Name;
            sock.LastNetworkTick = Utils.AppMilliSec;
            return sock.SockId;
        }

        /// <summary>
        /// Replaces the held socket, its ID and its send queue with the new ones.
        /// </summary>
        private SockStruct RegisterSocket(Socket SocketHandle, IPEndPoint approvedEndpoint = null)
        {
            SOCK_ID SockId = new SOCK_ID(SocketHandle, approvedEndpoint);
            TSendQueue SendQueue = new TSendQueue();
            SendQueue.Bind(this, SockId);

            SockStruct sock = new SockStruct(SockId, SocketHandle, SendQueue);
            _mySocketId = SockId;
            _mySocketStruct = sock;
            _mySocketSendQueue = SendQueue;
            return sock;
        }

        internal void CloseOverloadedConnection(SOCK_ID socket)
        {
            Close(socket);
        }

        /// <summary>
        /// Closes at once through the error path with a null exception, so OnError sees a normal
        /// close. Anything still queued is not sent. SetClosed on the send queue is the path that
        /// sends a final packet first.
        /// </summary>
        protected void Close(SOCK_ID SockId)
        {
            SockStruct sock = FindSock(SockId);
            if (sock == null)
                return;

            ErrorHandler(sock, (Exception)null);
        }

        public int SocketCount
        {
            get
            {
                // 1 while a socket is held and 0 after ___ErrorHandler clears it.
                return _mySocketId != null ? 1 : 0;
            }
        }

        public string SockName
        {
            get
            {
                return mySockName;
            }
        }

        #endregion

        #region error handling

        private SockStruct FindSock(SOCK_ID SockId)
        {
            try
            {
                // Compares by reference with the only held ID.
                return (_mySocketId == SockId) ? _mySocketStruct : null;
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.WARNING, e);
                return null;
            }
        }

        private void ErrorHandler(SockStruct sock, SocketError err)
        {
            // The SocketError value is not forwarded: the queued event has a null exception,
            // exactly like a normal close.
            myCaller.Enqueue2ThreadPool(new EventStruct(sock, null));
        }

        private void ErrorHandler(SockStruct sock, Exception e)
        {
            // Queuing the error defers disposal to the event thread. Several errors for the same
            // socket can be queued.
            myCaller.Enqueue2ThreadPool(new EventStruct(sock, e));
        }

        /// <summary>
        /// Runs on the event thread. The socket is disposed before the fields are cleared and
        /// before OnError is called. The held fields are cleared only if they still belong to
        /// this socket.
        /// </summary>
        private void ___ErrorHandler(SockStruct sock, Exception e)
        {
            if (sock == null)
            {
                D.NeverHere();
                return;
            }

            SOCK_ID SockId = sock.SockId;
            TSendQueue SendQueue = sock.SendQueue;
            Utils.SafeDispose(ref sock);    //여기서 소켓 닫힘

            try
            {
                // The held fields are cleared only if this socket is still the held one, so a late
                // error for an old socket leaves a newer registration in place.
                if (_mySocketId == SockId)
                {
                    _mySocketId = null;
                    Utils.SafeDispose(ref _mySocketStruct);
                    _mySocketSendQueue = null;
                }
            }
            catch (Exception e2) { D.Dump(D.LEVEL.ERROR, e2); }

            // sometimes this error should be ignored, to not to log unneccessarily
            if (e != null)
            {
                if (e is SocketException)
                {
                    SocketException se = (SocketException)e;
                    int code = se.ErrorCode;
                    //10053: An established connection was aborted by the software in your host machine
                    //		 앱에서 강제로 닫았을 때 이런게 난다.
                    //10054: 원격 호스트에 의해 기존 연결이 강제로 끊겼습니다.
                    //		 현재는 클라이언트가 강제로 닫아도 서버는 이를 인식하지 못해 서버쪽에선 이런 에러가 남
                    if (code != 10053 && code != 10054)
                        D.Dump(D.LEVEL.ERROR, e);
                }
                else if (!(e is ThreadAbortException) && !(e is ObjectDisposedException))
                    D.Dump(D.LEVEL.ERROR, e);
            }

            // Called even when e is null, which is the normal-close case. An exception thrown by
            // the hook is logged and does not propagate.
            try { OnError(SockId, SendQueue, e); }
            catch (Exception e2) { D.Dump(D.LEVEL.ERROR, e2); }
        }

        #endregion

        #endregion
    };
}
