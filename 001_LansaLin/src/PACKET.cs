namespace LansaLin
{
    /// <summary>
    /// First byte of every frame ([token][int32 length][payload]). UNKNOWN is never sent: it
    /// selects the headerless form of PutBuffer.
    /// </summary>
    internal enum TOKEN_ID : byte
    {
        UNKNOWN = 0,
        ECHO = 1,
        CHAT = 2,
        AUDIO = 3,
        VIDEO = 4,
        SCREEN = 5,
        WHITEBOARD = 6,
        VOD_CONTROL = 7,
        VOD_KEYFRAME = 8,
        VOD_CHAT = 9,
        VOD_REDIRECT_URL = 10,
        MANAGER = 11,
        MANAGER_ACK = 12,
    }

    /// <summary>
    /// Codes written inside the frames. Where a sender writes one name and the reader tests
    /// another, both names carry one value.
    /// </summary>
    internal static class PACKET
    {
        public const ushort MAX_CASTER_COUNT = 16;

        /// <summary>
        /// The low byte of a mouse-down code carries the DrawStyleType.
        /// </summary>
        internal enum WHITEBOARD_CODE : ushort
        {
            INVALID = 0,
            MOUSE_MOVE = 1,
            MOUSE_UP = 2,
            CLEAR_WHITEBOARD = 3,
            UNDO_WHITEBOARD = 4,
            ADD_TEXT_LINE = 5,
            CLEAR = CLEAR_WHITEBOARD,
            UNDO = UNDO_WHITEBOARD,
            ADD_TEXT = ADD_TEXT_LINE,
            MOUSE_DOWN_FLAG = 0x0100,
            MOUSE_DOWN_FOLLOW = MOUSE_DOWN_FLAG | (byte)DrawStyleType.FOLLOW,
        }

        internal enum AUDIO_DATA_CODE : ushort
        {
            WAVE_48000_16_1 = 1,
            OPUS_48000_16_1 = 2,
        }

        internal enum AUDIO_VIDEO_CODE : ushort
        {
            DATA = (ushort)SCREEN_CONTROL_CODE.SINGLE_IMAGE,
        }

        internal enum SCREEN_CODE : ushort
        {
            CONTROL = 1,
            BITMAP_SIZE = 2,
            BITMAP_PART_V2 = 3,
        }

        /// <summary>
        /// BITMAP_SIZE and BITMAP_FRAGMENT are written into the SCREEN_CODE slot; the others
        /// follow SCREEN_CODE.CONTROL.
        /// </summary>
        internal enum SCREEN_CONTROL_CODE : ushort
        {
            BITMAP_SIZE = (ushort)SCREEN_CODE.BITMAP_SIZE,
            BITMAP_FRAGMENT = (ushort)SCREEN_CODE.BITMAP_PART_V2,
            CLEAR = 10,
            END_BITMAP_PART = 11,
            SINGLE_IMAGE = 12,
            REFRESH = 13,
            START_BITMAP_PART = 14,
        }

        internal enum SCREEN_CONTROL_SINGLE_IMAGE_CODE : ushort
        {
            COLOR = 1,
            MEMORY_STREAM = 2,
        }

        /// <summary>
        /// Flag bits of a packed screen tile (SCREEN_CONST.SC_TYPE_*): the pack mode in the low 5
        /// bits, the pixel format and compression above them.
        /// </summary>
        internal enum SMART : uint
        {
            PACK_256COLORS = Screen.SCREEN_CONST.SC_TYPE_256COLOR_INDEX,
            PACK_16COLORS = Screen.SCREEN_CONST.SC_TYPE_16COLOR_INDEX,
            PACK_4COLORS = Screen.SCREEN_CONST.SC_TYPE_4COLOR_INDEX,
            PACK_MONOCHROME = Screen.SCREEN_CONST.SC_TYPE_2COLOR_INDEX,
            PACK_SINGLE_COLOR = Screen.SCREEN_CONST.SC_TYPE_1COLOR,
            PDU_COMPRESSED = Screen.SCREEN_CONST.SC_TYPE_C_DEFLATE,
            DATAFMT_16BIT = Screen.SCREEN_CONST.SC_TYPE_16BIT,
        }

        internal enum TOKEN_VOD_KEYFRAME_ID : ushort
        {
            FILE_POSITIONS = 1,
            USER_CONNECT = 2,
        }

        internal enum VOD_CHAT_CODE : ushort
        {
            CHAT = 1,
            USER_INFO = 2,
            LECTURE_INFO = 3,
            CASTER_INFO = 4,
            CHAT_REPLY = 5,
            CHAT_PAGE = 6,
            WHISPER = 7,
            TITLE = 8,
            COMMAND = 9,
            SYS_MSG = 10,
        }

        internal enum VOD_CONTROL_CODE : ushort
        {
            VOD_REC_ON = 1,
            VOD_REC_OFF = 2,
        }
    }
}
