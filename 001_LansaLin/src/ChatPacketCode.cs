using System.Security.Cryptography;

namespace LansaLin
{
    // 관리자 방송 메시지에 붙는 접두어
    internal static class AdminBroadcastMessage
    {
        // 메시지를 구분하는 접두어
        internal const string Prefix = "@LansaLin.AdminBroadcast:";
        // 화면에 표시할 때 붙이는 접두어
        internal const string DisplayPrefix = "SYSTEM : ";
    }

    // 체팅 패킷 순번의 시작 값
    internal static class CHAT_CONST
    {
        /// <summary>
        /// Receive numbering starts at 0 and send numbering at 1.
        /// </summary>
        public const uint START_RECV_SEQ_NUM = 0;
        public const uint START_SEND_SEQ_NUM = 1;
    }
}
