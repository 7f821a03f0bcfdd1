/*
 * Sends a login request to a root server over BaseClient and turns the acknowledgement into a
 * ConnectionStruct with the returned endpoint, teacher flag and session credential. No commands
 * are expected from the server on this connection.
 */
using System.Net;

namespace LansaLin.ServerTools
{
    internal sealed class RootClient4ClientUser : BaseClient
    {
        public class ConnectionStruct
        {
            public readonly IPEndPoint ep;
            public readonly uint UserKey;
            public readonly bool IsTeacher;
            public readonly string SessionCredential;
            public ConnectionStruct(IPEndPoint ep, bool IsTeacher, string sessionCredential)
            {
                this.ep = ep;
                this.IsTeacher = IsTeacher;
                this.SessionCredential = sessionCredential;
            }
        }
        /// <summary>
        /// The version value passed here is also written at the start of each request.
        /// </summary>
        public RootClient4ClientUser(IPEndPoint ep) : base(ep, 2053046304)
        {
        }
        protected override void _Dispose()
        {
        }
        protected override void OnClientCommand(SERVER_TOOLS_CMD cmd, GetBuffer buf)
        {
            // Server-initiated commands are not expected on this connection.
            D.NeverHere();
        }

        public ConnectionStruct UserLogin4Rent(
            string UserLoginId, string Password, int UserLevel, string UserNickName,
            string SiteCode, uint LectureReference, string LectureTitle)
        {
            // Login ID, nickname and site code must be non-empty; password and lecture title are
            // not checked.
            if (UserLoginId.Length == 0 || UserNickName.Length == 0 || SiteCode.Length == 0)
                throw new LansaLinException(LANSALIN_ERROR_CODE.WRONG_EXECUTE_ARGUMENT);

            PutBuffer p = new PutBuffer();
            // The field order here is the wire layout: version, command, client version string,
            // then the user and lecture fields.
            p.Put32(2053046304);
            p.PutEnum(SERVER_TOOLS_CMD.ROOT_SERVER_USER_LOGIN_4_RENT);
            p.PutStr16("3.0.0");
            p.PutStr16(UserLoginId);
            p.PutStr16(Password);
            p.Put32(UserLevel);
            p.PutStr16(UserNickName);
            p.PutStr16(SiteCode);
            p.Put32(LectureReference);
            p.PutStr16(LectureTitle);
            return _UserLogin(SERVER_TOOLS_CMD.ROOT_SERVER_USER_LOGIN_4_RENT, p);
        }
        private ConnectionStruct _UserLogin(SERVER_TOOLS_CMD cmd, PutBuffer req)
        {
            // Command returns the acknowledgement buffer only for commands carrying
            // NEED_RETURN_FLAG. The reply starts with an error code, and any code other than OK is
            // thrown.
            GetBuffer gb = Command(cmd, req);
            LANSALIN_ERROR_CODE code = gb.GetEnum<LANSALIN_ERROR_CODE>();
            if (code != LANSALIN_ERROR_CODE.OK)
                throw new LansaLinException(code);
            // Reply fields follow in this order: endpoint, teacher flag, credential string.
            IPEndPoint ep = gb.GetIPEndPoint();
            bool IsTeacher = gb.GetBool();
            string SessionCredential = gb.GetStr16();
            return new ConnectionStruct(ep, IsTeacher, SessionCredential);
        }
    }
}
