using System;

namespace LansaLin
{
    /// <summary>
    /// One event handed from the client to the window: chat, whisper, notice, system message,
    /// user info, or a code-only event. For EXIT and DISCONNECT, msg holds the LANSALIN_ERROR_CODE.
    /// </summary>
    internal class ChatOutputStruct
    {
        public CHAT_OUTPUT_CODE type;
        public object msg;
        public uint UserKey;
        public string UserLoginId;
        public string RecvUserLoginId;
        public long Ticks = DateTime.Now.Ticks;

        private ChatOutputStruct(CHAT_OUTPUT_CODE type, object msg)
        {
            this.type = type;
            this.msg = msg;
        }

        public static ChatOutputStruct NewOnlyType(CHAT_OUTPUT_CODE type) => new ChatOutputStruct(type, null);
        public static ChatOutputStruct NewSysMsg(string msg) => new ChatOutputStruct(CHAT_OUTPUT_CODE.SYS_MSG, msg);
        public static ChatOutputStruct NewNoitce(string msg) => new ChatOutputStruct(CHAT_OUTPUT_CODE.NOTICE, msg);
        public static ChatOutputStruct NewExit(LANSALIN_ERROR_CODE code) => new ChatOutputStruct(CHAT_OUTPUT_CODE.EXIT, code);
        public static ChatOutputStruct NewDisconnect(LANSALIN_ERROR_CODE code) => new ChatOutputStruct(CHAT_OUTPUT_CODE.DISCONNECT, code);

        public static ChatOutputStruct NewUserInfo(Client.IUIClient client, uint UserKey)
        {
            return new ChatOutputStruct(CHAT_OUTPUT_CODE.USER_INFO, null)
            {
                UserKey = UserKey,
                UserLoginId = client.GetUserAlias(UserKey),
            };
        }

        public static ChatOutputStruct NewChat(Client.IUIClient client, uint UserKey, long Ticks, byte[] BytesStr)
        {
            return new ChatOutputStruct(CHAT_OUTPUT_CODE.CHAT, BytesToStr(BytesStr))
            {
                UserKey = UserKey,
                UserLoginId = client.GetUserAlias(UserKey),
                Ticks = Ticks,
            };
        }

        public static ChatOutputStruct NewWhisper(Client.IUIClient client, uint Sender, uint Receiver, long Ticks, byte[] BytesStr)
        {
            return new ChatOutputStruct(CHAT_OUTPUT_CODE.WHISPER, BytesToStr(BytesStr))
            {
                UserKey = Sender,
                UserLoginId = client.GetUserAlias(Sender),
                RecvUserLoginId = client.GetUserAlias(Receiver),
                Ticks = Ticks,
            };
        }

        /// <summary>
        /// An empty text arrives as null (GetBuffer.GetBytes16).
        /// </summary>
        private static string BytesToStr(byte[] bytes)
        {
            return bytes == null ? string.Empty : StringLib.BytesToStr(bytes);
        }
    }

    /// <summary>
    /// Commands travel as chat text: "//" and the command's name in lower case, e.g.
    /// "//kick_for #12 60".
    /// </summary>
    internal static class CHAT_COMMAND_STR
    {
        public static string GetStr(CHAT_COMMAND cmd)
        {
            return "//" + cmd.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// The command named by the first word of str; INVALID when there is none.
        /// </summary>
        public static CHAT_COMMAND GetCommand(string str)
        {
            string word = (str ?? string.Empty).Trim().Split(' ')[0];
            foreach (CHAT_COMMAND cmd in Enum.GetValues(typeof(CHAT_COMMAND)))
            {
                if (cmd != CHAT_COMMAND.INVALID && StringLib.StrEquals(word, GetStr(cmd), false))
                    return cmd;
            }
            return CHAT_COMMAND.INVALID;
        }
    }
}
