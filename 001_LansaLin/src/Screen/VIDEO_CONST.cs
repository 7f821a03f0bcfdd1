/*
 * Tile geometry for video frames. It uses the same 32-pixel blocks within 8192 × 8192 and the same
 * packing as SCREEN_CONST: row in the high byte, column in the low byte.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace LansaLin.Screen
{
    public static class VIDEO_CONST
    {
        public const int MAX_WIDTH = 8192, MAX_HEIGHT = 8192;
        public const int BLOCK_SIZE = 32;
        const int X_COUNT = MAX_WIDTH / BLOCK_SIZE, Y_COUNT = MAX_HEIGHT / BLOCK_SIZE;
        public static UInt16 PointToIndex(int x, int y)
        {
            int xIndex = x / BLOCK_SIZE;
            int yIndex = y / BLOCK_SIZE;
            // Out-of-range coordinates assert and yield 0xffff, which IndexToPoint maps to (8160,
            // 8160).
            if (xIndex < 0 || xIndex >= X_COUNT || yIndex < 0 || yIndex >= Y_COUNT)
            {
                D.Assert(false);
                return 0xffff;
            }
            return unchecked((UInt16)(((byte)(yIndex & 0xff)) << 8 | ((byte)(xIndex & 0xff))));
        }
        public static Point IndexToPoint(int idx)
        {
            int yIndex = ((idx >> 8) & (0xff));
            int xIndex = (idx & (0xff));
            return new Point(xIndex * BLOCK_SIZE, yIndex * BLOCK_SIZE);
        }
    }
}
