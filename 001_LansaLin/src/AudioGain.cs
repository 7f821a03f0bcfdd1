/*
 * Scales and mixes little-endian 16-bit PCM byte buffers. ScalePcm16 returns a volume-scaled copy,
 * and MixPcm16 adds one buffer into another in place, clipping each sum to the 16-bit range.
 */
using System;

namespace LansaLin
{
    // PCM16 음량 배율(0-100%).
    internal static class AudioGain
    {
        internal static volatile int TransmitPercent = 100;

        internal static byte[] ScalePcm16(byte[] source, int percent)
        {
            // Out-of-range percentages are clamped, so 150 behaves as 100 and -5 gives silence.
            percent = Math.Max(0, Math.Min(100, percent));
            // At 100 percent the same array is returned, not a copy, so writing to the result
            // changes the source.
            if (source == null || percent == 100) return source;
            byte[] scaled = new byte[source.Length];
            // An odd trailing byte is never processed and stays zero in the copy.
            for (int offset = 0; offset + 1 < source.Length; offset += 2)
            {
                short value = (short)(source[offset] | (source[offset + 1] << 8));
                // Division truncates toward zero: -1001 at 50 percent gives -500.
                short output = (short)((value * percent) / 100);
                scaled[offset] = (byte)output;
                scaled[offset + 1] = (byte)(output >> 8);
            }
            return scaled;
        }

        /// <summary>
        /// Adds the PCM16 samples of source into target, clipped to 16 bits, over the shorter of
        /// the two.
        /// </summary>
        internal static void MixPcm16(byte[] target, byte[] source)
        {
            for (int offset = 0; offset + 1 < target.Length && offset + 1 < source.Length; offset += 2)
            {
                int value = (short)(target[offset] | (target[offset + 1] << 8)) + (short)(source[offset] | (source[offset + 1] << 8));
                // For example, 30000 plus 10000 gives 40000, which is clipped to 32767.
                value = Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
                target[offset] = (byte)value;
                target[offset + 1] = (byte)(value >> 8);
            }
        }
    }
}
