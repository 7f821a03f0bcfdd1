using System.Collections.Generic;
using System.Drawing;
using LansaLin.Screen;

namespace LansaLin.Client
{
    /// <summary>
    /// Where the teacher's Grabber sends captured frames and whiteboard strokes.
    /// </summary>
    internal interface IUIClient4Grabber
    {
        void EnqueueScreenBitmap(Bitmap bmp16);
        void EnqueueScreenControlClear();
        void EnqueueScreenControlSingleImage(byte[] bytes);
        void EnqueueWhiteBoard(Queue<MouseBoardDataStruct> wbs);
    }
}
