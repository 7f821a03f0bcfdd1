// Stand-in for the lecture server: one lecture in memory, answering what the client sends on its CHAT token and relaying media.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using LansaLin;

namespace LectureServer
{
    internal sealed class Lecture
    {
        internal sealed class User
        {
            public uint Key;
            public string LoginId, NickName;
            public USER_LEVEL_CODE Level;
            public DateTime LoginTime;
            public Peer Peer; // null while disconnected
            public bool Muted, Kicked;
        }

        private sealed class Admission
        {
            public string LoginId, NickName;
            public USER_LEVEL_CODE Level;
        }

        private sealed class Ban
        {
            public User User;
            public DateTime Until;
        }

        private const uint EMPTY_SLOT = uint.MaxValue;
        private const uint DEFAULT_KICK_SECONDS = 600;

        private readonly object LOCK_OBJ = new object();
        private readonly Dictionary<string, Admission> myGrants = new Dictionary<string, Admission>();
        private readonly Dictionary<string, User> myUsers = new Dictionary<string, User>();
        private readonly Dictionary<string, Ban> myBans = new Dictionary<string, Ban>();
        private readonly HashSet<uint> myInvited = new HashSet<uint>();
        private readonly uint[] myCasters = new uint[PACKET.MAX_CASTER_COUNT];
        private LectureInfoStruct myInfo = new LectureInfoStruct();
        private string myTitle = string.Empty, myNotice;
        private uint myNextKey = 1;

        private byte[] myScreenSize, myScreenImage;
        private readonly SortedDictionary<ushort, byte[]> myScreenTiles = new SortedDictionary<ushort, byte[]>();

        public Lecture()
        {
            Reset();
        }

        /// <summary>Root side: a fresh credential that this lecture accepts for that login id.</summary>
        public string Grant(string loginId, string nickName, USER_LEVEL_CODE level, string title)
        {
            string credential = Guid.NewGuid().ToString("N");
            lock (LOCK_OBJ)
            {
                myGrants[credential] = new Admission { LoginId = loginId, NickName = nickName, Level = level };
                if (level == USER_LEVEL_CODE.TEACHER && !string.IsNullOrEmpty(title)) myTitle = title;
            }
            return credential;
        }

        private IEnumerable<User> Connected => myUsers.Values.Where(u => u.Peer != null);

        #region receive

        public void OnRecv(Peer peer, TOKEN_ID tok, byte[] bytes)
        {
            lock (LOCK_OBJ)
            {
                switch (tok)
                {
                    case TOKEN_ID.CHAT:
                        OnChatPacket(peer, new GetBuffer(bytes));
                        break;
                    case TOKEN_ID.SCREEN:
                    case TOKEN_ID.AUDIO:
                    case TOKEN_ID.VIDEO:
                    case TOKEN_ID.WHITEBOARD:
                        if (peer.User == null) return;
                        if (tok == TOKEN_ID.SCREEN) CacheScreen(bytes);
                        foreach (User u in Connected)
                            if (u.Peer != peer) u.Peer.Send(bytes);
                        break;
                }
            }
        }

        public void OnClosed(Peer peer)
        {
            lock (LOCK_OBJ)
            {
                Disconnect(peer);
            }
        }

        /// <summary>The client's records (NetworkClientSession.cs:94-147,441-454), up to END.</summary>
        private void OnChatPacket(Peer peer, GetBuffer gb)
        {
            while (gb.Remain >= 2)
            {
                switch ((CHAT_PACKET_CODE)gb.Get16u())
                {
                    case CHAT_PACKET_CODE.USER_LOGIN:
                        {
                            gb.GetStr16(); // client version
                            string loginId = gb.GetStr16();
                            string credential = gb.GetStr16();
                            gb.Get64u(); // last server sequence seen
                            Login(peer, loginId, credential);
                        }
                        break;
                    case CHAT_PACKET_CODE.USER_LOGOUT:
                        gb.Get32u();
                        Disconnect(peer);
                        break;
                    case CHAT_PACKET_CODE.CHAT:
                        {
                            gb.Get32u(); // key: the connection's own user is the sender
                            gb.Get32u(); // local sequence
                            long ticks = gb.Get64();
                            byte[] text = gb.GetBytes16();
                            if (peer.User != null && text != null) OnChat(peer.User, ticks, text);
                        }
                        break;
                    case CHAT_PACKET_CODE.SCREEN_REFRESH:
                        if (peer.User != null) SendScreen(peer);
                        break;
                    default:
                        return;
                }
            }
        }

        private void Login(Peer peer, string loginId, string credential)
        {
            Admission grant;
            Ban ban;
            LANSALIN_ERROR_CODE result = LANSALIN_ERROR_CODE.OK;
            if (!myGrants.TryGetValue(credential, out grant) || grant.LoginId != loginId)
                result = LANSALIN_ERROR_CODE.DB_WRONG_USER_PASSWORD;
            else if (myBans.TryGetValue(loginId, out ban) && ban.Until > DateTime.Now)
                result = LANSALIN_ERROR_CODE.LOGOUT_KICKED;
            PutBuffer pb = new PutBuffer();
            pb.PutEnum(CHAT_PACKET_CODE.USER_LOGIN);
            pb.PutStr16(loginId);
            pb.PutEnum(result);
            if (result != LANSALIN_ERROR_CODE.OK)
            {
                Send(peer, pb);
                return;
            }
            User user;
            if (!myUsers.TryGetValue(loginId, out user))
            {
                user = new User { Key = myNextKey++, LoginId = loginId, Level = grant.Level };
                myUsers[loginId] = user;
            }
            if (user.Peer != null && user.Peer != peer)
            {
                // the same login id from another connection takes over
                Peer old = user.Peer;
                old.User = null;
                Close(old, Error(LANSALIN_ERROR_CODE.LOGOUT_DUPLICATED));
            }
            myBans.Remove(loginId);
            user.NickName = grant.NickName;
            user.LoginTime = DateTime.Now;
            user.Kicked = false;
            user.Peer = peer;
            peer.User = user;
            bool casterChanged = user.Level == USER_LEVEL_CODE.TEACHER && myCasters[0] != user.Key;
            if (casterChanged) myCasters[0] = user.Key;

            pb.Put32(user.Key);
            pb.PutStr16(user.NickName);
            pb.PutEnum(user.Level);
            pb.Put32(1u); // lecture key
            pb.PutStr16(myTitle);
            User teacher = myUsers.Values.FirstOrDefault(u => u.Level == USER_LEVEL_CODE.TEACHER);
            pb.PutStr16(teacher == null ? string.Empty : teacher.NickName);
            foreach (User u in Connected) PutUserInfo(pb, u);
            PutLectureInfo(pb);
            PutCasterInfo(pb);
            if (!string.IsNullOrEmpty(myNotice))
            {
                pb.PutEnum(CHAT_PACKET_CODE.NOTICE);
                pb.PutStr16(myNotice);
            }
            Send(peer, pb);
            SendScreen(peer);

            pb = new PutBuffer();
            PutUserInfo(pb, user);
            if (casterChanged) PutCasterInfo(pb);
            SendAll(pb, user);
        }

        /// <summary>Logout, LOGOUT command or a dropped socket: the others see the user leave.</summary>
        private void Disconnect(Peer peer)
        {
            User user = peer.User;
            peer.User = null;
            if (user == null || user.Peer != peer) return;
            user.Peer = null;
            myInvited.Remove(user.Key);
            PutBuffer pb = new PutBuffer();
            PutUserInfo(pb, user);
            if (FreeCaster(user)) PutCasterInfo(pb);
            SendAll(pb, null);
        }

        private void OnChat(User user, long ticks, byte[] text)
        {
            string str = Encoding.UTF8.GetString(text);
            int space = str.IndexOf(' ');
            CHAT_COMMAND cmd = CHAT_COMMAND_STR.GetCommand(space < 0 ? str : str.Substring(0, space));
            if (cmd != CHAT_COMMAND.INVALID)
            {
                OnCommand(user, cmd, space < 0 ? string.Empty : str.Substring(space + 1), ticks);
                return;
            }
            if (user.Muted || !myInfo.CanSendPublicChat(user.Level))
            {
                SendTo(user, Error(LANSALIN_ERROR_CODE.CHAT_NOT_ALLOWED));
                return;
            }
            PutBuffer pb = new PutBuffer();
            pb.PutEnum(CHAT_PACKET_CODE.CHAT);
            pb.Put32(user.Key);
            pb.Put64(ticks);
            pb.PutStr16(text);
            SendAll(pb, null);
        }

        #endregion

        #region commands

        /// <summary>Chat text that is a CHAT_COMMAND (UIClient.SendCommand): "command[ arg]".</summary>
        private void OnCommand(User user, CHAT_COMMAND cmd, string arg, long ticks)
        {
            switch (cmd)
            {
                case CHAT_COMMAND.WHISPER:
                    Whisper(user, arg, ticks);
                    return;
                case CHAT_COMMAND.CASTER_CONFIRM:
                    if (!myInvited.Remove(user.Key) || arg != "1" || IsCaster(user)) return;
                    int slot = Array.IndexOf(myCasters, EMPTY_SLOT, 1);
                    if (slot < 0)
                    {
                        SendTo(user, Error(LANSALIN_ERROR_CODE.CASTER_IS_FULL));
                        return;
                    }
                    myCasters[slot] = user.Key;
                    SendAll(CasterInfo(), null);
                    return;
                case CHAT_COMMAND.CASTER_OFF_SELF:
                    if (user.Level != USER_LEVEL_CODE.TEACHER && FreeCaster(user)) SendAll(CasterInfo(), null);
                    return;
                case CHAT_COMMAND.LOGOUT:
                    Disconnect(user.Peer);
                    return;
            }
            // the rest are the teacher's and sub-teacher's
            if (user.Level != USER_LEVEL_CODE.TEACHER && user.Level != USER_LEVEL_CODE.SUB_TEACHER) return;
            switch (cmd)
            {
                case CHAT_COMMAND.NOTICE:
                    {
                        myNotice = arg;
                        PutBuffer pb = new PutBuffer();
                        pb.PutEnum(CHAT_PACKET_CODE.NOTICE);
                        pb.PutStr16(arg);
                        SendAll(pb, null);
                    }
                    return;
                case CHAT_COMMAND.LECTURE_TITLE_SET:
                    {
                        // base64 of the title or "0" (LectureMetadata.EncodeTitle); the clients decode it
                        try { myTitle = arg == "0" ? string.Empty : Encoding.UTF8.GetString(Convert.FromBase64String(arg)); }
                        catch (FormatException) { return; }
                        SendAll(SysMsg("\u001ELANSALIN_TITLE:" + arg), null);
                    }
                    return;
                case CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_ON:
                    myInfo.ChatPermission = 0;
                    break;
                case CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_OFF:
                    myInfo.ChatPermission = 1;
                    break;
                case CHAT_COMMAND.CHAT_TEACHER_ONLY:
                    myInfo.ChatPermission = 2;
                    break;
                case CHAT_COMMAND.SCREEN_CAPTURE_PROTECTION_ON:
                case CHAT_COMMAND.SCREEN_CAPTURE_PROTECTION_OFF:
                    myInfo.AllowScreenCapture = cmd == CHAT_COMMAND.SCREEN_CAPTURE_PROTECTION_OFF;
                    break;
                case CHAT_COMMAND.RECORDER_SAVING_ON:
                case CHAT_COMMAND.RECORDER_SAVING_OFF:
                case CHAT_COMMAND.RECORDER_QUIT:
                    myInfo.RecorderSaving = cmd == CHAT_COMMAND.RECORDER_SAVING_ON;
                    break;
                case CHAT_COMMAND.CLOSE_LECTURE:
                    if (user.Level != USER_LEVEL_CODE.TEACHER) return;
                    foreach (User u in Connected.ToList())
                    {
                        u.Peer.User = null;
                        Close(u.Peer, Error(LANSALIN_ERROR_CODE.LOGOUT_CLOSED));
                        u.Peer = null;
                    }
                    Reset();
                    return;
                case CHAT_COMMAND.KICK_LIST:
                    SendKickList(user);
                    return;
                case CHAT_COMMAND.UNKICK:
                    {
                        Ban ban = myBans.Values.FirstOrDefault(b => "#" + b.User.Key == arg);
                        if (ban == null) return;
                        myBans.Remove(ban.User.LoginId);
                        ban.User.Kicked = false;
                        SendKickList(user);
                    }
                    return;
                case CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_ON:
                case CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_OFF:
                case CHAT_COMMAND.CASTER_ON:
                case CHAT_COMMAND.CASTER_OFF:
                case CHAT_COMMAND.TEACHER_SUB_SET:
                case CHAT_COMMAND.TEACHER_SUB_OFF:
                case CHAT_COMMAND.KICK_FOR:
                    OnTargetCommand(user, cmd, arg);
                    return;
                default:
                    // BROADCAST_STARTED, CLEAR_CHAT: nothing the other clients read
                    return;
            }
            SendAll(LectureInfo(), null);
        }

        /// <summary>Commands on one participant, named "#key" or by alias, with an optional tail.</summary>
        private void OnTargetCommand(User user, CHAT_COMMAND cmd, string arg)
        {
            string tail = string.Empty;
            if (cmd == CHAT_COMMAND.KICK_FOR && arg.IndexOf(' ') > 0)
            {
                tail = arg.Substring(arg.IndexOf(' ') + 1);
                arg = arg.Substring(0, arg.IndexOf(' '));
            }
            User target = FindUser(arg);
            if (target == null || target.Peer == null)
            {
                SendTo(user, Error(LANSALIN_ERROR_CODE.TARGET_NOT_CONNECTED));
                return;
            }
            PutBuffer pb = new PutBuffer();
            switch (cmd)
            {
                case CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_ON:
                case CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_OFF:
                    target.Muted = cmd == CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_OFF;
                    PutUserInfo(pb, target);
                    break;
                case CHAT_COMMAND.CASTER_ON:
                    if (IsCaster(target))
                    {
                        SendTo(user, Error(LANSALIN_ERROR_CODE.TARGET_ALREADY_CASTER));
                        return;
                    }
                    myInvited.Add(target.Key);
                    SendTo(target, SysCmd(CHAT_COMMAND.CASTER_ON));
                    return;
                case CHAT_COMMAND.CASTER_OFF:
                    if (target.Level == USER_LEVEL_CODE.TEACHER || !FreeCaster(target))
                    {
                        SendTo(user, Error(LANSALIN_ERROR_CODE.TARGET_NOT_CASTER));
                        return;
                    }
                    PutCasterInfo(pb);
                    break;
                case CHAT_COMMAND.TEACHER_SUB_SET:
                case CHAT_COMMAND.TEACHER_SUB_OFF:
                    if (user.Level != USER_LEVEL_CODE.TEACHER || target.Level == USER_LEVEL_CODE.TEACHER) return;
                    // a user-info of its own with SUB_TEACHER is the target's TEACHER_SUB_SET (UIClient.cs:229)
                    target.Level = cmd == CHAT_COMMAND.TEACHER_SUB_SET ? USER_LEVEL_CODE.SUB_TEACHER : USER_LEVEL_CODE.STUDENT;
                    if (cmd == CHAT_COMMAND.TEACHER_SUB_OFF) SendTo(target, SysCmd(cmd));
                    PutUserInfo(pb, target);
                    break;
                case CHAT_COMMAND.KICK_FOR:
                    {
                        uint seconds;
                        if (!uint.TryParse(tail, NumberStyles.None, CultureInfo.InvariantCulture, out seconds) || seconds == 0)
                            seconds = myInfo.KickedSeconds != 0 ? myInfo.KickedSeconds : DEFAULT_KICK_SECONDS;
                        if (target == user || target.Level == USER_LEVEL_CODE.TEACHER) return;
                        myBans[target.LoginId] = new Ban { User = target, Until = DateTime.Now.AddSeconds(seconds) };
                        target.Kicked = true;
                        Peer peer = target.Peer;
                        peer.User = null;
                        target.Peer = null;
                        myInvited.Remove(target.Key);
                        Close(peer, Error(LANSALIN_ERROR_CODE.LOGOUT_KICKED));
                        PutUserInfo(pb, target);
                        if (FreeCaster(target)) PutCasterInfo(pb);
                        pb.PutEnum(CHAT_PACKET_CODE.SYS_MSG);
                        pb.PutStr16("@participant-chat-remove:" + target.Key);
                    }
                    break;
            }
            SendAll(pb, null);
        }

        /// <summary>"alias text" (ChatBox.cs:174) to both ends.</summary>
        private void Whisper(User user, string arg, long ticks)
        {
            User target = Connected.Where(u => arg.StartsWith(u.NickName + " ", StringComparison.Ordinal))
                .OrderByDescending(u => u.NickName.Length).FirstOrDefault();
            if (target == null || target == user)
            {
                SendTo(user, Error(target == null ? LANSALIN_ERROR_CODE.TARGET_NOT_CONNECTED : LANSALIN_ERROR_CODE.NOT_TO_SELF));
                return;
            }
            PutBuffer pb = new PutBuffer();
            pb.PutEnum(CHAT_PACKET_CODE.WHISPER);
            pb.Put32(user.Key);
            pb.Put32(target.Key);
            pb.Put64(ticks);
            pb.PutStr16(arg.Substring(target.NickName.Length + 1));
            SendTo(user, pb);
            SendTo(target, pb);
        }

        /// <summary>The rows frmMain.HandleParticipantModerationMessage reads: begin, then key,remaining seconds,base64 name.</summary>
        private void SendKickList(User user)
        {
            PutBuffer pb = SysMsg("@participant-kicks:begin");
            foreach (Ban ban in myBans.Values)
            {
                double remain = Math.Ceiling((ban.Until - DateTime.Now).TotalSeconds);
                if (remain <= 0) continue;
                pb.PutEnum(CHAT_PACKET_CODE.SYS_MSG);
                pb.PutStr16("@participant-kicks:row:" + ban.User.Key + "," + remain.ToString(CultureInfo.InvariantCulture) + "," +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(ban.User.NickName)));
            }
            SendTo(user, pb);
        }

        private User FindUser(string arg)
        {
            uint key;
            if (arg.StartsWith("#", StringComparison.Ordinal) &&
                uint.TryParse(arg.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out key))
                return myUsers.Values.FirstOrDefault(u => u.Key == key);
            return Connected.FirstOrDefault(u => u.NickName == arg);
        }

        private bool IsCaster(User user)
        {
            return Array.IndexOf(myCasters, user.Key) >= 0;
        }

        private bool FreeCaster(User user)
        {
            int slot = Array.IndexOf(myCasters, user.Key);
            if (slot < 0) return false;
            myCasters[slot] = EMPTY_SLOT;
            if (slot == 0) ResetScreen();
            return true;
        }

        private void Reset()
        {
            for (int i = 0; i < myCasters.Length; i++) myCasters[i] = EMPTY_SLOT;
            myInfo = new LectureInfoStruct();
            myNotice = null;
            myInvited.Clear();
            myBans.Clear();
            ResetScreen();
        }

        #endregion

        #region screen

        /// <summary>The last screen: its size, the latest tile per index, or a single image; CLEAR empties it.</summary>
        private void CacheScreen(byte[] bytes)
        {
            GetBuffer gb = new GetBuffer(bytes);
            gb.Get16u();
            switch ((PACKET.SCREEN_CODE)gb.Get16u())
            {
                case PACKET.SCREEN_CODE.BITMAP_SIZE:
                    if (myScreenSize == null || Utils.Int32(myScreenSize, 9) != Utils.Int32(bytes, 9)) ResetScreen();
                    myScreenSize = bytes;
                    break;
                case PACKET.SCREEN_CODE.BITMAP_PART_V2:
                    myScreenTiles[gb.Get16u()] = bytes;
                    break;
                case PACKET.SCREEN_CODE.CONTROL:
                    PACKET.SCREEN_CONTROL_CODE control = (PACKET.SCREEN_CONTROL_CODE)gb.Get16u();
                    if (control == PACKET.SCREEN_CONTROL_CODE.CLEAR || control == PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE)
                        ResetScreen();
                    if (control == PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE) myScreenImage = bytes;
                    break;
            }
        }

        private void ResetScreen()
        {
            myScreenSize = null;
            myScreenImage = null;
            myScreenTiles.Clear();
        }

        private void SendScreen(Peer peer)
        {
            if (myScreenSize == null && myScreenImage == null) return;
            peer.Send(PacketMaker.MakeScreenControlClear());
            if (myScreenImage != null) peer.Send(myScreenImage);
            if (myScreenSize == null) return;
            peer.Send(myScreenSize);
            foreach (byte[] tile in myScreenTiles.Values) peer.Send(tile);
            peer.Send(PacketMaker.MakeScreenControlEndBitmapPart());
        }

        #endregion

        #region records (read by NetworkClientSession.cs:240-439)

        private void PutUserInfo(PutBuffer pb, User user)
        {
            pb.PutEnum(CHAT_PACKET_CODE.USER_INFO);
            pb.Put32(user.Key);
            pb.PutStr16(user.LoginId);
            pb.PutStr16(user.NickName);
            pb.PutByte((byte)user.Level);
            pb.PutDateTime(user.LoginTime);
            ClientUserStruct flags = new ClientUserStruct(user.Key, user.LoginId, user.NickName)
            {
                connected = user.Peer != null,
                kicked = user.Kicked,
                muted = user.Muted,
            };
            BitFields.PutIntoBuffer(flags, pb, 4 * 8);
        }

        private void PutLectureInfo(PutBuffer pb)
        {
            pb.PutEnum(CHAT_PACKET_CODE.LECTURE_INFO);
            myInfo.PutIntoBuffer(pb);
        }

        private PutBuffer LectureInfo()
        {
            PutBuffer pb = new PutBuffer();
            PutLectureInfo(pb);
            return pb;
        }

        private void PutCasterInfo(PutBuffer pb)
        {
            pb.PutEnum(CHAT_PACKET_CODE.CASTER_INFO);
            pb.Put16((ushort)myCasters.Length);
            foreach (uint key in myCasters)
                new ClientCasterStruct { UserKey = key, Connected = key != EMPTY_SLOT }.PutIntoVodBuffer(pb);
        }

        private PutBuffer CasterInfo()
        {
            PutBuffer pb = new PutBuffer();
            PutCasterInfo(pb);
            return pb;
        }

        private static PutBuffer Error(LANSALIN_ERROR_CODE code)
        {
            PutBuffer pb = new PutBuffer();
            pb.PutEnum(CHAT_PACKET_CODE.ERROR_CODE);
            pb.PutEnum(code);
            return pb;
        }

        private static PutBuffer SysMsg(string msg)
        {
            PutBuffer pb = new PutBuffer();
            pb.PutEnum(CHAT_PACKET_CODE.SYS_MSG);
            pb.PutStr16(msg);
            return pb;
        }

        private static PutBuffer SysCmd(CHAT_COMMAND cmd)
        {
            PutBuffer pb = new PutBuffer();
            pb.PutEnum(CHAT_PACKET_CODE.SYS_COMMAND);
            pb.PutStr16(CHAT_COMMAND_STR.GetStr(cmd));
            return pb;
        }

        /// <summary>One CHAT packet: HEADER_NORMAL with this connection's rising sequence, the records, END.</summary>
        private static byte[] Packet(Peer peer, PutBuffer records)
        {
            PutBuffer pb = new PutBuffer();
            pb.PutEnum(CHAT_PACKET_HEADER_CODE.HEADER_NORMAL);
            pb.Put64(++peer.Seq);
            pb.Put16((ushort)0); // no recipient keys
            pb.PutRawBytes(records.ToRawByteArray());
            pb.PutEnum(CHAT_PACKET_CODE.END);
            return pb.ToByteArray(TOKEN_ID.CHAT);
        }

        private static void Send(Peer peer, PutBuffer records)
        {
            peer.Send(Packet(peer, records));
        }

        private static void SendTo(User user, PutBuffer records)
        {
            if (user.Peer != null) Send(user.Peer, records);
        }

        private void SendAll(PutBuffer records, User except)
        {
            if (records.IsEmpty) return;
            foreach (User u in Connected)
                if (u != except) Send(u.Peer, records);
        }

        /// <summary>Sends the records last, then closes the connection.</summary>
        private static void Close(Peer peer, PutBuffer records)
        {
            peer.Socket.SendQueue.SetClosed(Packet(peer, records));
        }

        #endregion
    }
}
