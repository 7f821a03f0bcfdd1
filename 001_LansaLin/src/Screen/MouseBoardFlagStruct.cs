/*
 * Mutable record of one whiteboard drawing item: its code, position, dot size, colour, text and
 * font.
 */
using System.Drawing;

namespace LansaLin.Screen
{
    internal class MouseBoardFlagStruct
    {
        public PACKET.WHITEBOARD_CODE type;
        public Point pt;
        public byte DotSize;
        public int color;
        public string txt;
        public string FontName;
    }
}
