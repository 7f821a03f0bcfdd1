/*
 * Manages one client-side network session over a SingleSocket. Outgoing login, logout, chat and
 * screen-refresh requests are encoded as chat-token byte buffers and queued on the socket's send
 * queue. Incoming data and socket errors arrive through callbacks and pass through
 * DispatchReceived. ProcessReceived then sends media tokens straight to BaseClient and chat tokens
 * to ChatReceived. ChatReceived reads an optional header (server sequence and key array), then
 * loops over packet codes until END, forwarding each decoded packet to BaseClient. The receive
 * side updates the last accepted server sequence and the login packet reads it; Start must be
 * called before anything is received, and disposal sets receiveStopped first so late callbacks are
 * ignored.
 */
using System;
using System.Net;
using System.Net.Sockets;
using LansaLin.Client;
using LansaLin.Sock;

namespace LansaLin.ClientSession
{
    /// <summary>Client Windows Relayサーバ のセッションを管理</summary>
    internal sealed class NetworkClientSession : NetworkBaseClientSession
    {
        /// <summary>
        /// Receives every decoded packet through BaseClient; it is assigned only after the base
        /// constructor has created the socket, and receiving waits until Start.
        /// </summary>
        private IClient myClient;
        /// <summary>クライアントから接続要求された場合のコンストラクタ</summary>
        /// <param name="client">講義を行っているClient Windows Relayのインスタンス</param>
        /// <param name="ep">接続先のエンドポイント</param>
        public NetworkClientSession(IClient client, IPEndPoint ep)
            : base(ep)
        {
            myClient = client;
        }
        /// <summary>
        /// Supplies the base class's abstract handler property, so every ClientRecv_* call in the
        /// base class lands on the client passed to the constructor.
        /// </summary>
        protected override IBaseClient BaseClient => myClient;
    }

    #region 土台となるセッション処理
    /// <summary>Client Windows Relayのセッションを管理
    /// Client Windows Relayサーバ側とやり取りをするセッション
    /// </summary>
    internal abstract class NetworkBaseClientSession : BaseClientSession
    {
        #region private 定数
        /// <summary>
        /// Upper bound on entries in one relay screen catalog; a larger count throws,
        /// ProcessReceived logs it, and the rest of that chat message is dropped.
        /// </summary>
        private const int MAX_SCREEN_CATALOG_COUNT = 4096;
        /// <summary>
        /// CASTER_INFO must announce exactly this many entries, or the packet is abandoned.
        /// </summary>
        private const int CASTER_COUNT = 16;
        #endregion private 定数

        #region private メンバ変数
        /// <summary>
        /// Volatile because FreeRessources writes it on the disposing thread while socket callbacks
        /// read it on their own threads.
        /// </summary>
        private volatile bool receiveStopped;
        private SingleSocket<ClientSendQueue> mySocket = null;
        /// <summary>
        /// Example: with the counter at 5, a message carrying sequence 5 or 3 is discarded, while
        /// sequence 7 is processed and the counter becomes 7. Sequence 0 never changes it.
        /// </summary>
        private ulong myServerRecvCounter = 0UL; // サーバから受信したシーケンス番号を記録
        protected abstract IBaseClient BaseClient { get; }
        #endregion private メンバ変数

        #region public プロパティ
        public long SocketTotalSend => mySocket.SocketTotalSend;
        public long SocketTotalRecv => mySocket.SocketTotalRecv;
        #endregion public プロパティ

        #region private ロックオブジェクト
        /// <summary>
        /// Held while a packet that involves myLocalSeq is built and enqueued, so the sequence
        /// increment and the queue order stay in step across threads.
        /// </summary>
        protected readonly object LOCK_OBJ = new object();
        #endregion private ロックオブジェクト

        #region private 送受信管理
        /// <summary>
        /// Starts at 1 and is advanced after each chat and each screen refresh, always under
        /// LOCK_OBJ.
        /// </summary>
        private uint myLocalSeq = 1; // 送信シーケンス番号
        #endregion private 送受信管理

        #region コンストラクタ
        /// <summary>
        /// Wraps an already connected socket and starts its echo thread; received data is not
        /// processed until Start calls StartReceive.
        /// </summary>
        protected NetworkBaseClientSession(Socket socket)
        {
            mySocket = new SingleSocket<ClientSendQueue>("NativeControlSession", socket, OnErrorCallback, OnRecvCallback);
            mySocket.StartEchoThread();
        }
        #endregion コンストラクタ
        /// <summary>
        /// Opens a session to ep with a null bind address, leaving the local binding choice to
        /// SingleSocket.
        /// </summary>
        public NetworkBaseClientSession(IPEndPoint ep)
        {
            IPAddress bindAddress = null;
            mySocket = new SingleSocket<ClientSendQueue>("NetworkClientSession", ep, bindAddress, OnErrorCallback, OnRecvCallback);
            mySocket.StartEchoThread();
        }

        #region DisposableClass基底クラスの実装
        protected override void FreeRessources()
        {
            // Set before teardown so errors raised while the socket closes are not reported to the
            // client as a local disconnect, and queued receive work is skipped.
            receiveStopped = true;
            try
            {
                // The send queue thread is stopped before the socket is disposed; any exception is
                // logged and swallowed so disposal still completes.
                mySocket.SendQueue.StopThread();
                Utils.SafeDispose(ref mySocket);
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
            }
        }
        #endregion DisposableClass基底クラスの実装

        public override ClientSendQueue SendQueue => mySocket.SendQueue;

        public override void Start()
        {
            // Separate from the constructor so the caller can finish wiring its handler before the
            // first receive callback can fire.
            mySocket.StartReceive();
        }

        #region User情報のEnque処理
        /// <summary>ログインデータ送信用の関数</summary>
        /// <param name="UserLoginId">UserLoginId</param>
        /// <param name="Password">Password</param>
        public override void SendLogin(string UserLoginId, string Password)
        {
            // Login layout: packet code, a fixed version string, login id, password, the last
            // accepted server sequence (0 if none yet), then END.
            PutBuffer sb = new PutBuffer();

            sb.PutEnum(CHAT_PACKET_CODE.USER_LOGIN);
            sb.PutStr16("3.0.0");   // Client Windows Relay Version (非表示)
            sb.PutStr16(UserLoginId);
            sb.PutStr16(Password);
            sb.Put64(myServerRecvCounter);
            sb.Put16((ushort)CHAT_PACKET_CODE.END);
            mySocket.SendQueue.EnqueueChat(sb.ToByteArray(TOKEN_ID.CHAT));
        }
        /// <summary>ログアウトデータ送信の関数</summary>
        public override void SendLogout(uint UserKey)
        {
            // UInt32.MaxValue is rejected and nothing is sent.
            if (UserKey == UInt32.MaxValue)
            {
                D.NeverHere();
                return;
            }
            PutBuffer sb = new PutBuffer();

            sb.Put16((ushort)CHAT_PACKET_CODE.USER_LOGOUT);
            sb.Put32(UserKey);
            sb.Put16((ushort)CHAT_PACKET_CODE.END);

            mySocket.SendQueue.EnqueueChat(sb.ToByteArray(TOKEN_ID.CHAT));
        }
        /// <summary>Chat文字列送信の関数</summary>
        public override void SendChat(uint UserKey, byte[] BytesStr)
        {
            // Locking keeps reading myLocalSeq, enqueueing and incrementing atomic with respect to
            // other SendChat and ScreenRefesh calls.
            lock (LOCK_OBJ)
            {
                PutBuffer sb = new PutBuffer();

                sb.Put16((ushort)CHAT_PACKET_CODE.CHAT);
                sb.Put32(UserKey);
                sb.Put32(myLocalSeq);
                // The local clock's tick count is sent, so the timestamp reflects this machine's
                // time.
                sb.Put64(DateTime.Now.Ticks);
                sb.PutStr16(BytesStr);
                sb.Put16((ushort)CHAT_PACKET_CODE.END);
                mySocket.SendQueue.EnqueueChat(sb.ToByteArray(TOKEN_ID.CHAT));
                myLocalSeq++; // 送信シーケンス番号更新
            }
        }
        #endregion Userの入退室情報のEnque処理

        #region 落語データ再生位置情報
        /// <summary>落語データを再生するときの全体の時間</summary>
        public override int VodPlayLength => 0;
        /// <summary>落語データを再生するときの全体の時間</summary>
        public override int VodPlayFullLength => 0;
        /// <summary>落語データの再生位置</summary>
        public override int VodPlayBackTime
        {
            // This session has no playback state: both lengths are 0, position 0, speed 1, never
            // paused, and every setter ignores its value.
            get { return 0; }
            set
            {
            }
        }
        /// <summary>落語データの再生速度</summary>
        public override float VodPlaySpeed
        {
            get { return 1; }
            set
            {
            }
        }
        /// <summary>落語データ再生の休止, 開始</summary>
        public override bool VodPlayPause
        {
            get { return false; }
            set
            {
            }
        }
        #endregion 落語データ再生位置情報

        /// <summary>
        /// Runs the action inline on the calling socket thread; a subclass can override it to run
        /// the action on another thread or context.
        /// </summary>
        protected virtual void DispatchReceived(Action action)
        {
            action();
        }

        private void OnErrorCallback(Exception e)
        {
            // Every socket error is reported as LOGOUT_LOCAL_DISCONNECTED with a null key array,
            // unless receiving has already been stopped.
            DispatchReceived(() =>
            {
                if (!receiveStopped)
                {
                    BaseClient.ClientRecv_ErrorCode(null, LANSALIN_ERROR_CODE.LOGOUT_LOCAL_DISCONNECTED);
                }
            });
        }
        private void OnRecvCallback(TOKEN_ID TokId, byte[] bytes)
        {
            DispatchReceived(() => ProcessReceived(TokId, bytes));
        }

        private void ProcessReceived(TOKEN_ID TokId, byte[] bytes)
        {
            // Checked again here because DispatchReceived may run the action later, after disposal
            // has begun.
            if (receiveStopped) return;
            try
            {
                switch (TokId)
                {
                    case TOKEN_ID.CHAT:
                        ChatReceived(bytes);
                        break;
                    case TOKEN_ID.AUDIO:
                    case TOKEN_ID.VIDEO:
                    case TOKEN_ID.SCREEN:
                    case TOKEN_ID.WHITEBOARD:
                        // Media payloads are forwarded unparsed, with their token id.
                        BaseClient.ClientRecv_AudioVideoScreen(TokId, bytes);
                        break;
                    default:
                        D.NeverHere();
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException) { return; }
            catch (System.ObjectDisposedException) { return; }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
            }
        }

        /// <summary>netechoからのchat受信処理</summary>
        /// <param name="data">受信したデータ</param>
        private void ChatReceived(byte[] data)
        {
            // A chat message is a header code, an optional header, then a run of packet code plus
            // body pairs ending with END.
            GetBuffer gb = new GetBuffer(data);
            CHAT_PACKET_HEADER_CODE headerCode = gb.GetEnum<CHAT_PACKET_HEADER_CODE>();
            uint[] KeyArray = null;
            switch (headerCode)
            {
                case CHAT_PACKET_HEADER_CODE.NO_HEADER:
                    // ヘッダはなし
                    break;
                case CHAT_PACKET_HEADER_CODE.HEADER_NORMAL:
                    // ヘッダは通常のShort+Keyのフォーマット
                    {
                        ulong serverSeq = gb.Get64u();
                        // A server sequence of 0 skips the duplicate check and leaves the counter
                        // unchanged.
                        if (serverSeq != 0)
                        {
                            // サーバからのシーケンス番号を受信している場合
                            if (myServerRecvCounter >= serverSeq)
                            {
                                // 受信していた番号が、現在より少ない時は古いので捨てる
                                D.Write(D.LEVEL.WARNING, "CLIENT_CHAT) OLD SERVER SEQUENCE : CUR=" + myServerRecvCounter + " RECV=" + serverSeq);
                                return;
                            }
                            // 受信して、現在記録しているシーケンス番号より大きいければ、記録
                            myServerRecvCounter = serverSeq;
                        }
                        // Gets the key array
                        ushort keyLength = gb.Get16u();
                        KeyArray = new uint[keyLength];
                        for (int i = 0; i < keyLength; i++) KeyArray[i] = gb.Get32u();
                    }
                    break;
                default:
                    // An unrecognised header code drops the whole message.
                    D.NeverHere();
                    return;
            }
            CHAT_PACKET_CODE packetCode;
            // Each case must read exactly its own fields so the next 16 bits line up with the next
            // packet code; a code without a case reads no body.
            do
            {
                packetCode = (CHAT_PACKET_CODE)gb.Get16u();
                switch (packetCode)
                {
                    case CHAT_PACKET_CODE.END:
                        // ENDの場合は、ループを抜ける。
                        break;

                    case CHAT_PACKET_CODE.RELAY_SCREEN_SIGNAL:
                        {
                            // One byte and four strings are read and discarded to step past this
                            // packet.
                            gb.GetByte();
                            for (int i = 0; i < 4; i++)
                            {
                                gb.GetStr16();
                            }
                        }
                        break;
                    case CHAT_PACKET_CODE.RELAY_SCREEN_CATALOG:
                    case CHAT_PACKET_CODE.RELAY_SCREEN_CATALOG_V2:
                        {
                            // The V2 form adds an identity string per entry; an empty identity is
                            // accepted, otherwise it must parse as a GUID in the 32-digit "N"
                            // format or the message is abandoned.
                            bool extended = packetCode == CHAT_PACKET_CODE.RELAY_SCREEN_CATALOG_V2;
                            ushort count = gb.Get16u();
                            if (count > MAX_SCREEN_CATALOG_COUNT)
                            {
                                throw new InvalidOperationException("Screen catalog size exceeded");
                            }
                            for (int i = 0; i < count; i++)
                            {
                                IPEndPoint endpoint = gb.GetIPEndPoint();
                                ushort port = gb.Get16u();
                                byte displayIndex = gb.GetByte();
                                bool deviceVerified = gb.GetBool();
                                string identity = extended ? gb.GetStr16() : "";
                                System.Guid identityGuid;
                                if (identity.Length != 0 &&
                                    !System.Guid.TryParseExact(identity, "N", out identityGuid))
                                {
                                    throw new InvalidOperationException("Invalid relay identity");
                                }
                            }
                        }
                        break;
                    case CHAT_PACKET_CODE.RELAY_SCREEN_DELIVERY:
                        {
                            // Only the flag is consumed.
                            bool verified = gb.GetBool();
                        }
                        break;
                    case CHAT_PACKET_CODE.USER_LOGIN:
                        {
                            string SerVer = gb.GetStr16();
                            LANSALIN_ERROR_CODE loginResult = gb.GetEnum<LANSALIN_ERROR_CODE>();
                            // On a failed login the client is notified and parsing of this message
                            // stops, so later packets in it are ignored.
                            if (loginResult != LANSALIN_ERROR_CODE.OK)
                            {
                                BaseClient.ClientRecv_UserLoginFailed(loginResult);
                                return;
                            }
                            // On success, the remaining fields follow in this fixed order and are
                            // passed together.
                            uint UserKey = gb.Get32u();
                            string UserName = gb.GetStr16();
                            USER_LEVEL_CODE UserLevel = gb.GetEnum<USER_LEVEL_CODE>();
                            uint RelayClientKey = gb.Get32u();
                            string RelayClientAddress = gb.GetStr16();
                            string RelayClientUserId = gb.GetStr16();
                            BaseClient.ClientRecv_UserLogin(UserKey, SerVer, UserName, UserLevel, RelayClientKey, RelayClientAddress, RelayClientUserId);
                        }
                        break;
                    case CHAT_PACKET_CODE.ERROR_CODE:
                        {
                            LANSALIN_ERROR_CODE ErrorCode = gb.GetEnum<LANSALIN_ERROR_CODE>();
                            BaseClient.ClientRecv_ErrorCode(KeyArray, ErrorCode);
                        }
                        break;
                    case CHAT_PACKET_CODE.CHAT:
                        {
                            uint SaveKey = gb.Get32u();
                            long Ticks = gb.Get64();
                            byte[] ByteStr = gb.GetBytes16();
                            BaseClient.ClientRecv_Chat(SaveKey, Ticks, ByteStr);
                        }
                        break;
                    case CHAT_PACKET_CODE.WHISPER:
                        {
                            uint Sender = gb.Get32u();
                            uint Target = gb.Get32u();
                            long Ticks = gb.Get64();
                            byte[] ByteStr = gb.GetBytes16();
                            BaseClient.ClientRecv_Whisper(Sender, Target, Ticks, ByteStr);
                        }
                        break;
                    case CHAT_PACKET_CODE.NOTICE:
                        {
                            string Message = gb.GetStr16();
                            BaseClient.ClientRecv_Notice(Message);
                        }
                        break;
                    case CHAT_PACKET_CODE.SYS_MSG:
                        {
                            string Message = gb.GetStr16();
                            BaseClient.ClientRecv_SysMsg(KeyArray, Message);
                        }
                        break;
                    case CHAT_PACKET_CODE.SYS_COMMAND:
                        {
                            var commandStr = gb.GetStr16();
                            var com = CHAT_COMMAND_STR.GetCommand(commandStr);
                            BaseClient.ClientRecv_SysCmd(KeyArray, com);
                        }
                        break;
                    case CHAT_PACKET_CODE.USER_INFO:
                        {
                            uint Key = gb.Get32u();
                            string Id = gb.GetStr16();
                            string Name = gb.GetStr16();
                            // The level is read here as a single byte, not through GetEnum as in
                            // the login reply.
                            USER_LEVEL_CODE Level = (USER_LEVEL_CODE)gb.GetByte();
                            DateTime EntTime = gb.GetDateTime();
                            // A fixed 32-byte block is handed over raw.
                            byte[] MyIP = gb.Get(4 * 8);
                            BaseClient.ClientRecv_UserInfo(Key, Id, Name, Level, EntTime, MyIP);
                        }
                        break;
                    case CHAT_PACKET_CODE.LECTURE_INFO:
                        {
                            LectureInfoStruct lect = LectureInfoStruct.GetFromBuffer(gb);
                            BaseClient.ClientRecv_LectureInfo(lect);
                        }
                        break;
                    case CHAT_PACKET_CODE.CASTER_INFO:
                        {
                            ushort m_ScreenCount = gb.Get16u();
                            // Any count other than 16 abandons the message before any entry is
                            // read or forwarded.
                            if (m_ScreenCount != CASTER_COUNT)
                            {
                                D.NeverHere();
                                return;
                            }
                            ClientCasterStruct[] screens = new ClientCasterStruct[CASTER_COUNT];
                            for (int i = 0; i < screens.Length; ++i)
                            {
                                screens[i] = ClientCasterStruct.GetFromBuffer(gb);
                            }
                            BaseClient.ClientRecv_CasterInfo(screens);
                        }
                        break;
                    default:
                        D.NeverHere();
                        break;
                }
            } while (packetCode != CHAT_PACKET_CODE.END);
            // After END the buffer should be fully consumed; leftover bytes are only flagged, not
            // processed.
            if (gb.Remain != 0)
            {
                D.NeverHere();
            }
        }

        public override void ScreenRefesh()
        {
            // Uses the same lock as SendChat, so this request and chats are queued in sequence
            // order.
            lock (LOCK_OBJ)
            {
                PutBuffer sb = new PutBuffer();

                sb.Put16((ushort)CHAT_PACKET_CODE.SCREEN_REFRESH);
                sb.Put16((ushort)CHAT_PACKET_CODE.END);
                mySocket.SendQueue.EnqueueChat(sb.ToByteArray(TOKEN_ID.CHAT));
                ++myLocalSeq; // 送信シーケンス番号更新
            }
        }
    }

    /// <summary>Clientのセッションを管理</summary>
    internal abstract class BaseClientSession : DisposableClass, IClientSession
    {
        /// <summary>
        /// Abstract contract for a client session; the network session implements each member,
        /// including the playback properties that it answers with fixed values.
        /// </summary>
        public abstract ClientSendQueue SendQueue { get; }
        public abstract void Start();
        public abstract void SendLogin(string UserLoginId, string Password);
        public abstract void SendLogout(uint UserKey);
        public abstract void SendChat(uint UserKey, byte[] BytesStr);
        public abstract int VodPlayLength { get; }
        public abstract int VodPlayFullLength { get; }
        public abstract int VodPlayBackTime { get; set; }
        public abstract float VodPlaySpeed { get; set; }
        public abstract bool VodPlayPause { get; set; }
        public abstract void ScreenRefesh();

        /// <summary>
        /// Protected so only subclasses can be constructed.
        /// </summary>
        protected BaseClientSession() { }
    }
    #endregion 土台となるセッション処理
}
