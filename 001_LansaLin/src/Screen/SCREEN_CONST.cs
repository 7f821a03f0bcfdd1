/*
 * Holds screen capture limits, timing values and tile type flags, and converts between pixel
 * coordinates and 16-bit indices of 32-pixel blocks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace LansaLin.Screen
{
    public static class SCREEN_CONST
    {
        public const int MAX_WIDTH = 8192, MAX_HEIGHT = 8192;
        public const int REGION_CAPTURE_MAX_WIDTH = 1920, REGION_CAPTURE_MAX_HEIGHT = 1080;
        public const int BLOCK_SIZE = 32;
        /// <summary>
        /// Each axis has 8192 / 32 = 256 blocks, so a block number fits in one byte.
        /// </summary>
        const int X_COUNT = MAX_WIDTH / BLOCK_SIZE, Y_COUNT = MAX_HEIGHT / BLOCK_SIZE;
        public const int GRABBER_SLEEP_MINIMUM = 50;
        public const int GRABBER_SLEEP_NORMAL = 500;
        public const int BITMAP_DECODE_MAX_WAIT = 2000;

        public const UInt32 SC_TYPE_16BIT = 0x40000000;
        public const UInt32 SC_TYPE_MD5 = 0x20000000;				// The byte buffer contains 16 bytes of MD5 at the end.
        public const UInt32 SC_TYPE_C_DEFLATE = 0x01000000;
        public const UInt32 SC_TYPE_RAW = 0x00000000;
        public const UInt32 SC_TYPE_256COLOR_INDEX = 0x00000001;
        public const UInt32 SC_TYPE_16COLOR_INDEX = 0x00000002;
        public const UInt32 SC_TYPE_4COLOR_INDEX = 0x00000003;
        public const UInt32 SC_TYPE_2COLOR_INDEX = 0x00000004;
        public const UInt32 SC_TYPE_1COLOR = 0x00000005;

        /// <summary>
        /// The low five bits hold the encoding mode, from RAW to 1COLOR; higher bits such as 16BIT,
        /// MD5 and C_DEFLATE are independent flags.
        /// </summary>
        public const UInt32 SC_TYPE_MODE_BITMASK = 0x0000001f; // = 00011111

        /// <summary>
        /// Packs the block row into the high byte and the column into the low byte: (100, 70) gives
        /// column 3 and row 2, so the index is 0x0203. Coordinates outside 0..8191 assert and
        /// return 0xffff.
        /// </summary>
        public static UInt16 PointToIndex(int x, int y)
        {
            int xIndex = x / BLOCK_SIZE;
            int yIndex = y / BLOCK_SIZE;
            if (xIndex < 0 || xIndex >= X_COUNT || yIndex < 0 || yIndex >= Y_COUNT)
            {
                D.Assert(false);
                return 0xffff;
            }
            return unchecked((UInt16)(((byte)(yIndex & 0xff)) << 8 | ((byte)(xIndex & 0xff))));
        }
        /// <summary>
        /// Reverses PointToIndex to the block's top-left pixel, so 0x0203 gives (96, 64); only the
        /// low 16 bits of idx are used.
        /// </summary>
        public static Point IndexToPoint(int idx)
        {
            int yIndex = ((idx >> 8) & (0xff));
            int xIndex = (idx & (0xff));
            return new Point(xIndex * BLOCK_SIZE, yIndex * BLOCK_SIZE);
        }
        public static readonly Color TRANSPARENCY_KEY = Color.FromArgb(191, 192, 191);
    }
}
