namespace LansaLin.Screen
{
    /// <summary>
    /// What the teacher shares. A chosen external window is captured from its own surface as
    /// WINDOW_AREA (value 0, which the source preview also copies from the window) or from its
    /// place on the screen as WINDOW_ONLY (Grabber.thread4bitmap).
    /// </summary>
    internal enum SCREEN_TARGET_FLAG
    {
        WINDOW_AREA = 0,
        WINDOW_ONLY = 1,
        SCREEN_AREA = 2,
        SINGLE_COLOR = 3,
        SINGLE_IMAGE = 4,
        EXTERNAL_ONLY_WINDOW = WINDOW_ONLY,
        EXTERNAL_SINGLE_WINDOW = WINDOW_AREA,
    }
}
