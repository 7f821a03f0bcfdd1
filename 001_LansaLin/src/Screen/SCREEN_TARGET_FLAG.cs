namespace LansaLin.Screen
{
    /// <summary>
    /// What the teacher shares. A chosen external window is captured as WINDOW_ONLY (its client
    /// area, value 0) or WINDOW_AREA (its place on the screen).
    /// </summary>
    internal enum SCREEN_TARGET_FLAG
    {
        WINDOW_ONLY = 0,
        WINDOW_AREA = 1,
        SCREEN_AREA = 2,
        SINGLE_COLOR = 3,
        SINGLE_IMAGE = 4,
        EXTERNAL_ONLY_WINDOW = WINDOW_ONLY,
        EXTERNAL_SINGLE_WINDOW = WINDOW_AREA,
    }
}
