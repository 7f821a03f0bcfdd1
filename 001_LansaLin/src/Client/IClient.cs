using System;

namespace LansaLin
{
    /// <summary>
    /// What a session hands received records to.
    /// </summary>
    internal interface IBaseClient
    {
        void ClientRecv_UserLogin(uint UserKey, string UserLoginId, string UserNickName, USER_LEVEL_CODE UserLevel, uint LectureKey, string LectureTitle, string TeacherAlias);
        void ClientRecv_UserLoginFailed(LANSALIN_ERROR_CODE ErrorCode);
        void ClientRecv_ErrorCode(uint[] recipients, LANSALIN_ERROR_CODE ErrorCode);
        void ClientRecv_Chat(uint UserKey, long Ticks, byte[] BytesStr);
        void ClientRecv_Whisper(uint Sender, uint Receiver, long Ticks, byte[] BytesStr);
        void ClientRecv_Notice(string msg);
        void ClientRecv_SysMsg(uint[] recipients, string msg);
        void ClientRecv_SysCmd(uint[] recipients, CHAT_COMMAND cmd);
        void ClientRecv_UserInfo(uint UserKey, string UserLoginId, string UserNickName, USER_LEVEL_CODE UserLevel, DateTime LoginTime, byte[] flags);
        void ClientRecv_LectureInfo(LectureInfoStruct li);
        void ClientRecv_CasterInfo(ClientCasterStruct[] Casters);
        void ClientRecv_AudioVideoScreen(TOKEN_ID TokId, byte[] bytes);
    }

    /// <summary>
    /// A client that can also be fed from a recording.
    /// </summary>
    internal interface IClient : IBaseClient
    {
        void ClientRecv_VodUserInfo(uint UserKey, string UserLoginId, USER_LEVEL_CODE UserLevel, DateTime LoginTime, bool Connected);
    }
}
