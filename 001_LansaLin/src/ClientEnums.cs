namespace LansaLin
{
    /// <summary>
    /// Sent as one byte. The staff levels rank above the student levels (ChatView compares with
    /// TEACHER).
    /// </summary>
    internal enum USER_LEVEL_CODE : byte
    {
        GUEST = 0,
        WATCHER = 1,
        MOBILE = 2,
        STUDENT_WITHOUT_CAST = 3,
        STUDENT = 4,
        SUB_TEACHER = 5,
        TEACHER = 6,
        SYSTEM = 7,
    }

    /// <summary>
    /// A command with NEED_RETURN_FLAG waits for the server's MANAGER_ACK.
    /// </summary>
    [System.Flags]
    internal enum SERVER_TOOLS_CMD : uint
    {
        NEED_RETURN_FLAG = 0x80000000,
        ROOT_SERVER_USER_LOGIN_4_RENT = NEED_RETURN_FLAG | 0x0001,
    }

    internal enum PORT_THREAD_PRIORITY
    {
        LOWEST,
        BELOW_NORMAL,
        NORMAL,
        ABOVE_NORMAL,
        HIGHEST,
    }

    /// <summary>
    /// SOCKET_EVENT jobs run in their own pool; flags inside __PRIORITY_MASK go ahead of the other
    /// jobs of a pool.
    /// </summary>
    [System.Flags]
    internal enum PORT_THREAD_POOL_PRIORITY
    {
        SOCKET_EVENT = 0x0001,
        BITMAP_CACHE_THREAD = 0x0002,
        WAVE_OUT_WRITE = 0x0100,
        __PRIORITY_MASK = 0xFF00,
    }

    internal enum CLIENT_CASTER_POS_TYPE
    {
        NONE,
        MINE,
        OTHERS,
    }

    /// <summary>
    /// Whiteboard tools; sent in the low byte of PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FLAG codes.
    /// </summary>
    internal enum DrawStyleType : byte
    {
        NONE = 0,
        FOLLOW = 1,
        LINE = 2,
        ARROW = 3,
        RECT = 4,
        ELLIPSE = 5,
        F_RECT = 6,
        F_ELLIPSE = 7,
    }
}
