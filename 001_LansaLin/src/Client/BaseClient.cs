/*
 * Manages one client's link to a lecture, whether live over the network or replayed from a
 * recording file. The constructor picks the session type, and Start sends the login and starts it.
 * The session then calls the public ClientRecv_* methods. Each one updates local state (own
 * identity, lecture info, two user maps and 16 caster slots) and then calls the matching abstract
 * hook for the subclass. Reconnect swaps in a fresh network session. Disposal sends a logout and
 * runs the subclass hooks around disposing the session. The user maps are guarded by LOCK_OBJ.
 */
using LansaLin.ClientSession;
using System;
using System.Collections.Generic;
using System.Net;

namespace LansaLin.Client
{
    internal abstract class BaseClient : DisposableClass, IClient, IBaseClient
    {
        /// <summary>
        /// The active session; Reconnect replaces it and FreeRessources disposes it, so read it
        /// fresh each time rather than keeping a copy.
        /// </summary>
        private BaseClientSession myClientSession;

        private readonly string myUserLoginId;
        /// <summary>
        /// Set only when a matching login reply arrives; until then it stays zero, and that zero is
        /// what FreeRessources sends in the logout.
        /// </summary>
        private uint myUserKey;
        private USER_LEVEL_CODE myUserLevel;
        private string myUserNickName;
        private string myLectureTitle;
        private string myTeacherAlias;

        private string myPassword;

        private IPEndPoint myEndPoint;

        protected IClientSession mySession { get { return myClientSession; } }

        protected abstract void FreeBeforeSession();
        protected abstract void FreeAfterSession();
        protected abstract void ClientRecv_UserLogin();
        public abstract void ClientRecv_UserLoginFailed(LANSALIN_ERROR_CODE ErrorCode);
        protected abstract void ClientRecv_ErrorCodeNormal(LANSALIN_ERROR_CODE ErrorCode);
        protected abstract void ClientRecv_ErrorCodeLogout(LANSALIN_ERROR_CODE ErrorCode);
        public abstract void ClientRecv_Chat(uint UserKey, long Ticks, byte[] BytesStr);
        public abstract void ClientRecv_Whisper(uint Sender, uint Receiver, long Ticks, byte[] BytesStr);
        public abstract void ClientRecv_Notice(string msg);
        protected abstract void ClientRecv_SysMsg(string msg);
        protected abstract void ClientRecv_SysCmd(CHAT_COMMAND cmd);
        protected abstract void ClientRecv_UserInfo(ClientUserStruct user);
        protected abstract void ClientRecv_LectureInfo();
        protected abstract void ClientRecv_CasterInfo();
        public abstract void ClientRecv_AudioVideoScreen(TOKEN_ID TokId, byte[] bytes);
        protected readonly object LOCK_OBJ = new object();
        private LectureInfoStruct myLectureInfo = new LectureInfoStruct();


        /// <summary>
        /// Two indexes over the same ClientUserStruct objects, one by key and one by UserAlias;
        /// NewUser fills both and the FindUser overloads read them under LOCK_OBJ.
        /// </summary>
        private Dictionary<uint, ClientUserStruct> myUserKey2User = new Dictionary<uint, ClientUserStruct>();
        private Dictionary<string, ClientUserStruct> myUserAlias2User = new Dictionary<string, ClientUserStruct>();

        /// <summary>
        /// Fixed at 16 slots for the object's lifetime; the CasterUserKeys setter copies into this
        /// array instead of replacing it, so an array returned by the getter reflects later
        /// updates.
        /// </summary>
        private readonly ClientCasterStruct[] myCasterUserKeys = new ClientCasterStruct[16]
        {
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct(),
            new ClientCasterStruct()
        }; //null은 없다,

        /// <summary>
        /// Builds the network session at once but sends nothing; Start must be called to log in.
        /// </summary>
        protected BaseClient(string UserLoginId, string Password, IPEndPoint ep)
        {
            myUserLoginId = UserLoginId;
            myPassword = Password;
            myEndPoint = ep;
            myClientSession = new NetworkClientSession(this, myEndPoint);
        }
        /// <summary>
        /// Password and endpoint stay unset here. A name ending in .wav gets a VirtualClientSession
        /// and any other name a VodClientSession. This fixed login id equals the one
        /// VodFileReader.DoHeader reports, which is what lets ClientRecv_UserLogin accept that
        /// reply.
        /// </summary>
        protected BaseClient(string VodFileName)
        {
            myUserLoginId = "VOD재생";
            if (VodFileName.StrEqualsRight(".wav", false))
            {
                myClientSession = new VirtualClientSession(this, VodFileName);
            }
            else
            {
                myClientSession = new VodClientSession(this, VodFileName);
            }
        }

        /// <summary>
        /// Login is sent before the session is started; Reconnect repeats the same order on its
        /// replacement session.
        /// </summary>
        public void Start()
        {
            myClientSession.SendLogin(myUserLoginId, myPassword);
            myClientSession.Start();
        }

        /// <summary>
        /// Logout failures are swallowed so teardown always reaches the hooks: FreeBeforeSession
        /// runs while the session still exists, FreeAfterSession after it is disposed.
        /// </summary>
        sealed protected override void FreeRessources()
        {
            try
            {
                myClientSession.SendLogout(myUserKey);
            }
            catch
            {
            }
            FreeBeforeSession();
            Utils.SafeDispose(ref myClientSession);
            FreeAfterSession();
        }
        public void Reconnect(IPEndPoint ep)
        {
            myEndPoint = ep;
            Reconnect();
        }

        protected virtual bool AllowReconnect()
        {
            return true;
        }

        /// <summary>
        /// AllowReconnect lets a subclass veto this. A NetworkClientSession is always built from
        /// the stored endpoint, and the old session is disposed before the new one logs in. If
        /// login or start throws, the replacement is disposed and the exception goes back to the
        /// caller.
        /// </summary>
        protected void Reconnect()
        {
            if (!AllowReconnect()) return;
            var old = myClientSession;
            BaseClientSession replacement = new NetworkClientSession(this, myEndPoint);
            myClientSession = replacement;
            Utils.SafeDispose(ref old);
            try
            {
                replacement.SendLogin(myUserLoginId, myPassword);
                replacement.Start();
            }
            catch
            {
                Utils.SafeDispose(ref replacement);
                throw;
            }
        }



        public void ClientRecv_UserLogin(uint UserKey, string UserLoginId, string UserNickName, USER_LEVEL_CODE UserLevel, uint LectureKey, string LectureTitle, string TeacherAlias)
        {
            // A reply for a different login id is ignored, leaving the stored identity unchanged.
            if (!UserLoginId.StrEquals(myUserLoginId, true))
            {
                D.NeverHere();
                return;
            }
            D.Write(D.LEVEL.NOTICE, "USER_LOGIN) LectureKey = " + LectureKey.ToString() + " UserLoginId = " + UserLoginId + "=>" + UserNickName + ":" + UserKey.ToString());

            myUserKey = UserKey;
            myUserLevel = UserLevel;
            myUserNickName = UserNickName;
            myTeacherAlias = TeacherAlias;
            myLectureTitle = LectureTitle;
            ClientRecv_UserLogin();
        }

        /// <summary>
        /// The recipients array is not used; IsLogout alone chooses which hook gets the code.
        /// </summary>
        public void ClientRecv_ErrorCode(uint[] recipients, LANSALIN_ERROR_CODE ErrorCode)
        {
            if (ErrorCode.IsLogout())
            {
                ClientRecv_ErrorCodeLogout(ErrorCode);
            }
            else
            {
                ClientRecv_ErrorCodeNormal(ErrorCode);
            }
        }
        public void ClientRecv_LectureInfo(LectureInfoStruct li)
        {
            myLectureInfo = li;
            ClientRecv_LectureInfo();
        }
        public void ClientRecv_UserInfo(uint UserKey, string UserLoginId, string UserNickName, USER_LEVEL_CODE UserLevel, DateTime LoginTime, byte[] flags)
        {
            // Key 0xFFFFFFFE is the same key VodFileReader passes for its own user in
            // ClientRecv_UserLogin; such updates are dropped and never enter the user maps.
            if (UserKey == 0xFFFFFFFE) return;
            ClientUserStruct user = FindUser(UserKey);
            // A known user keeps its original login id and nickname; only level, login time and
            // flags are refreshed, and a TEACHER level also makes this nickname the TeacherAlias.
            if (user == null)
            {
                user = NewUser(UserKey, UserLoginId, UserNickName);               
            }
            user.UserLevel = UserLevel;
            user.LoginTime = LoginTime;
            user.Bytes = flags;
            if(UserLevel == USER_LEVEL_CODE.TEACHER)
            {
                myTeacherAlias = UserNickName;
            }
            ClientRecv_UserInfo(user);
        }
        public void ClientRecv_VodUserInfo(uint UserKey, string UserLoginId, USER_LEVEL_CODE UserLevel, DateTime LoginTime, bool Connected)
        {
            // New users get the login id as their nickname, and LoginTime is set to the current
            // time rather than the passed value.
            ClientUserStruct user = FindUser(UserKey);
            if (user == null) user = NewUser(UserKey, UserLoginId, UserLoginId);
            user.UserLevel = UserLevel;
            user.LoginTime = DateTime.Now;
            user.Connected4Vod = Connected;
            ClientRecv_UserInfo(user);
        }

        public void ClientRecv_CasterInfo(ClientCasterStruct[] Casters)
        {
            // Goes through the setter, so a rejected array still raises ClientRecv_CasterInfo, and
            // the subclass then sees the previous slots.
            CasterUserKeys = Casters;
            ClientRecv_CasterInfo();
        }
        public void ClientRecv_SysMsg(uint[] recipients, string msg)
        {
            // A message with this prefix carries a lecture title and is consumed here whether or
            // not decoding succeeds; only a successful decode updates LectureTitle and raises the
            // lecture-info hook.
            if (msg != null && msg.StartsWith("\u001ELANSALIN_TITLE:", StringComparison.Ordinal))
            {
                string title;
                if (LectureMetadata.TryDecodeTitle(msg.Substring("\u001ELANSALIN_TITLE:".Length), out title))
                {
                    myLectureTitle = title;
                    ClientRecv_LectureInfo();
                }
                return;
            }
            ClientRecv_SysMsg(msg);
        }
        public void ClientRecv_SysCmd(uint[] recipients, CHAT_COMMAND cmd)
        {
            ClientRecv_SysCmd(cmd);
        }
        public ClientCasterStruct[] CasterUserKeys
        {
            get { return myCasterUserKeys; }
            set
            {
                // Null, more than 16 entries, or any null element rejects the whole array. A
                // shorter array overwrites only its own length: 4 casters replace slots 0-3, and
                // slots 4-15 keep their earlier entries.
                if(value == null || value.Length > 16)
                {
                    D.NeverHere();
                    return;
                }
                for (int vpi = 0; vpi < value.Length; ++vpi)
                {
                    if(value[vpi] == null)
                    {
                        D.NeverHere();
                        return;
                    }
                }
                Array.Copy(value, myCasterUserKeys, value.Length);
            }
        }

        public CLIENT_CASTER_POS_TYPE GetCasterPosType(ushort CasterPos)
        {
            // UInt16.MaxValue, a position of 16 or more, and a slot whose key is uint.MaxValue all
            // give NONE. For example, position 2 holding MyUserKey gives MINE, and any other key
            // gives OTHERS.
            if (CasterPos == UInt16.MaxValue) return CLIENT_CASTER_POS_TYPE.NONE;
            if (CasterPos >= myCasterUserKeys.Length) return CLIENT_CASTER_POS_TYPE.NONE;
            uint UserKey = myCasterUserKeys[CasterPos].UserKey;
            if (UserKey == uint.MaxValue) return CLIENT_CASTER_POS_TYPE.NONE;
            if (UserKey == MyUserKey) return CLIENT_CASTER_POS_TYPE.MINE;
            return CLIENT_CASTER_POS_TYPE.OTHERS;
        }
        public uint MyUserKey { get { return myUserKey; } }
        public string MyUserAlias { get { return COMMON_COMPILE_CONST.GetAlias(myUserLoginId, myUserNickName); } }
        protected bool AmITeacher { get { return myUserLevel == USER_LEVEL_CODE.TEACHER; } }
        public string LectureTitle { get { return myLectureTitle; } }
        public string TeacherAlias { get { return myTeacherAlias; } }
        /// <summary>
        /// True when lecture rules forbid public chat at this client's own level; if the own key is
        /// not in the user map, the level checked is GUEST.
        /// </summary>
        public bool MutedAll { get { return !myLectureInfo.CanSendPublicChat(GetUserLevel(myUserKey)); } }
        public bool ShowUserList { get { return myLectureInfo.ShowUserList; } }
        public LectureInfoStruct LectureInfo { get { return myLectureInfo; } }
        public ClientUserStruct FindUser(uint UserKey)
        {
            lock (LOCK_OBJ)
            {
                ClientUserStruct ret = myUserKey2User.GetValue(UserKey);
                return ret;
            }
        }

        public ClientUserStruct FindUser(string UserLoginId)
        {
            // The string is matched against the alias-keyed map, so it finds a user only when it
            // equals a stored UserAlias.
            if (UserLoginId == null) return null;
            lock (LOCK_OBJ)
            {
                var ret = myUserAlias2User.GetValue(UserLoginId);
                return ret;
            }
        }

        public ClientUserStruct NewUser(uint UserKey, string UserLoginId, string UserNickName)
        {
            lock (LOCK_OBJ)
            {
                // A duplicate key returns null and changes neither map, so callers must check. An
                // existing alias entry for a different key is overwritten.
                if (myUserKey2User.ContainsKey(UserKey)) return null;
                ClientUserStruct newUser = new ClientUserStruct(UserKey, UserLoginId, UserNickName);
                myUserKey2User[UserKey] = newUser;
                myUserAlias2User[newUser.UserAlias] = newUser;
                return newUser;
            }
        }
       
        public string GetUserAlias(uint UserKey)
        {
            // Unknown keys yield an empty alias here, GUEST in GetUserLevel and false in
            // GetUserMuted.
            ClientUserStruct user = FindUser(UserKey);
            if (user == null) return String.Empty;
            return user.UserAlias;
        }

        public USER_LEVEL_CODE GetUserLevel(uint UserKey)
        {
            ClientUserStruct user = FindUser(UserKey);
            if (user == null) return USER_LEVEL_CODE.GUEST;
            return user.UserLevel;
        }

        public bool GetUserMuted(uint UserKey)
        {
            ClientUserStruct user = FindUser(UserKey);
            if (user == null) return false;
            return user.muted;
        }

        public bool IsUserCaster(uint UserKey)
        {
            // Scans every one of the 16 slots with no early exit on empty slots.
            for (int vpi = 0; vpi < myCasterUserKeys.Length; ++vpi)
            {
                if (myCasterUserKeys[vpi].UserKey == UserKey)
                    return true;
            }
            return false;
        }

        public void ScreenRefresh()
        {
            myClientSession.ScreenRefesh();
        }
    }
}
