/*
 * Turns a run of raw 16-bit or 24-bit pixels into one bitmap-part packet, and turns a received
 * part back into pixels. Pack counts distinct colors: one color is sent alone, up to 256 are sent
 * as a palette plus packed indices, and more are sent as raw bytes. Pack then compresses the
 * result when that makes it smaller, and flag bits record each choice. Unpack reads the same flags
 * to decompress and expand the data to PixelCount pixels, rejecting lengths or indices that do not
 * fit. Pack reuses per-thread scratch buffers.
 */
using System;
using System.Collections.Generic;

namespace LansaLin.Screen
{
    public class PackLib
    {
        #region Pack
        /// <summary>
        /// One scratch set per thread, so concurrent Pack calls on different threads never share
        /// the dictionary, palette or index buffer.
        /// </summary>
        [System.ThreadStatic]
        private static PackingScratch packingScratch;

        public static byte[] Pack(byte[] src, int SmartPos, bool is16)
        {
            uint flag = 0;
            int n_bytes_per_pixel;
            if (is16)
            {
                flag |= (uint)PACKET.SMART.DATAFMT_16BIT;
                n_bytes_per_pixel = 2;
            } else
            {
                n_bytes_per_pixel = 3;
            }

            // Bytes left over after the last whole pixel are skipped by the color scan.
            int n_pixel_count = src.Length / n_bytes_per_pixel;
            byte[] pData = null;
            PackingScratch scratch = packingScratch ?? (packingScratch = new PackingScratch());
            Dictionary<int, int> dColors = scratch.Colors;
            dColors.Clear();
            byte[] aPalet = scratch.Palette;
            // The index buffer grows to the largest pixel count seen on this thread and is never
            // shrunk.
            if (scratch.Index.Length < n_pixel_count)
                scratch.Index = new byte[n_pixel_count];

            byte[] aIndex = scratch.Index;
            int nColorCount = 0;

            for (int p = 0; p < n_pixel_count; ++p)
            {
                int JJ;
                int nIndex;
                int nTmp = p * n_bytes_per_pixel;
                // Packs the pixel's bytes into one int key with the first byte highest. For
                // example, 24-bit bytes 0x12 0x34 0x56 give 0x123456.
                if (n_bytes_per_pixel == 2)
                    JJ = (src[nTmp] << 8) | src[nTmp + 1];
                else
                    JJ = (src[nTmp] << 16) | (src[nTmp + 1] << 8) | src[nTmp + 2];

                if (dColors.TryGetValue(JJ, out nIndex) == false)
                {
                    // A 257th distinct color stops the scan. A count of 257 fails both tests
                    // below, so the raw pixels are sent.
                    if (nColorCount == 256)
                    {
                        nColorCount = 257;
                        break;
                    }

                    nIndex = nColorCount;
                    dColors[JJ] = nIndex;

                    Array.Copy(src, nTmp, aPalet, nIndex * n_bytes_per_pixel, n_bytes_per_pixel);
                    ++nColorCount;
                }
                aIndex[p] = (byte)(nIndex);
            }

            // Only the first palette entry is kept; Unpack repeats it PixelCount times.
            if (nColorCount == 1)
            { // 한가지 색상이라 패킹했음.
                pData = new byte[n_bytes_per_pixel];
                Array.Copy(aPalet, 0, pData, 0, n_bytes_per_pixel);

                flag |= (uint)PACKET.SMART.PACK_SINGLE_COLOR;
            }
            else if (nColorCount <= 256)
            {
                // Returns null when packing would not be shorter than the input, and then no
                // palette kind is flagged. For example, three colors give PACK_4COLORS, with four
                // pixels per index byte.
                pData = Pack4Palette(src, aPalet, aIndex, n_pixel_count, nColorCount, n_bytes_per_pixel);
                if (pData != null)
                {
                    if (nColorCount == 2)
                        flag |= (uint)PACKET.SMART.PACK_MONOCHROME;
                    else if (nColorCount <= 4)
                        flag |= (uint)PACKET.SMART.PACK_4COLORS;
                    else if (nColorCount <= 16)
                        flag |= (uint)PACKET.SMART.PACK_16COLORS;
                    else
                        flag |= (uint)PACKET.SMART.PACK_256COLORS;
                }
            }

            if (pData == null)
                pData = src;

            // Compression is tried only for 32 bytes or more and kept only if it is smaller. A
            // null result throws instead of falling back.
            if (pData.Length >= 32)
            {
                byte[] tmp1 = Utils.Compress(pData);
                if (tmp1 == null)
                    throw new InvalidOperationException("Screen compression failed.");
                if (tmp1.Length < pData.Length)
                {
                    pData = tmp1;
                    flag |= (uint)PACKET.SMART.PDU_COMPRESSED;
                }
            }

            // No checksum is attached, so Unpack skips its MD5 check for these parts.
            byte[] md5 = null;
            return PacketMaker.MakeBitmapPart(SmartPos, flag, pData, md5);
        }

        /// <summary>
        /// Layout: a count byte holding ColorCount minus 1 (left out for two colors), then the
        /// palette, then indices packed low bits first, 8, 4, 2 or 1 per byte.
        /// </summary>
        static byte[] Pack4Palette(byte[] data, byte[] palette, byte[] index,
            int PixelCount, int ColorCount, int bpp)
        {
            int nPixelPerByte;
            if (ColorCount == 2)
                nPixelPerByte = 8;
            else if (ColorCount <= 4)
                nPixelPerByte = 4;
            else if (ColorCount <= 16)
                nPixelPerByte = 2;
            else if (ColorCount <= 256)
                nPixelPerByte = 1;
            else
            {
                D.NeverHere();
                return null;
            }

            int nIndexBytes = Utils.Div1(PixelCount, nPixelPerByte);
            int begin = ColorCount == 2 ? 0 : 1;
            int nLength = begin + ColorCount * bpp + nIndexBytes;
            if (data.Length <= nLength)
                return null; // 압축 속도가 느리니께.. 걍 보내는 걸루

            byte[] ret = new byte[nLength];
            if (begin == 1)
                ret[0] = (byte)(ColorCount - 1);

            Array.Copy(palette, 0, ret, begin, ColorCount * bpp);
            begin += ColorCount * bpp;

            if (ColorCount <= 16)
            {
                int __bit_per_pixel = 8 / nPixelPerByte;
                for (int iPixel = 0; iPixel < PixelCount; ++iPixel)
                {
                    int i = begin + iPixel / nPixelPerByte;
                    int j = iPixel % nPixelPerByte;
                    // The first pixel of each byte resets that byte. With four pixels per byte,
                    // pixel 5 goes into the second index byte shifted left by 2 bits.
                    if (j == 0) 
                        ret[i] = 0;
                    ret[i] |= (byte)(index[iPixel] << (__bit_per_pixel * j));
                }
            }
            else
            {
                // 1 + ColorCount * bpp equals the palette end here because begin started at 1.
                Array.Copy(index, 0, ret, 1 + ColorCount * bpp, PixelCount);
            }

            return ret;
        }
        #endregion Pack

        #region Unpack
        /// <summary>
        /// One received part: flag bits, payload, and an optional MD5.
        /// </summary>
        public class UnpackStruct
        {
            public readonly UInt32 flag;
            public readonly byte[] data;
            public readonly byte[] md5;

            public UnpackStruct(UInt32 flag, byte[] data, byte[] md5)
            {
                this.flag = flag;
                this.data = data;
                this.md5 = md5;
            }
        }

        /// <summary>
        /// Decompresses first if flagged, then expands according to the low five flag bits. Returns
        /// null for negative PixelCount, output larger than int.MaxValue bytes, a short payload or
        /// an out-of-range palette index. Lengths are computed in long so that large counts cannot
        /// wrap.
        /// </summary>
        public static byte[] Unpack(UnpackStruct unp, int PixelCount)
        {
            uint flag = unp.flag;
            byte[] data = unp.data;

            int bpp = ((flag & (uint)(PACKET.SMART.DATAFMT_16BIT)) != 0) ? 2 : 3;

            if ((flag & (uint)(PACKET.SMART.PDU_COMPRESSED)) != 0)
                data = Utils.Decompress(data);

            if (data == null || PixelCount < 0 || (long)PixelCount * bpp > int.MaxValue)
                return null;

            byte[] ret = null;

            switch (flag & 0x1Fu)
            {
                // Raw pixels are returned as they are, without a length check.
                case 0: // 팔레트 없이 압축만.
                    ret = data;
                    break;

                case (uint)PACKET.SMART.PACK_256COLORS:
                    {
                        if (data.Length < 1)
                            return null;
                        // The count byte stores colors minus one, so 0 means one color and 255
                        // means 256.
                        int nColorCount = data[0] + 1;
                        if (data.Length < 1L + nColorCount * bpp + PixelCount)
                            return null;
                        ret = new byte[PixelCount * bpp];

                        for (int p = 0; p < PixelCount; ++p)
                        {
                            int pos = 1 + nColorCount * bpp + p;
                            int n = data[pos];
                            if (n >= nColorCount)
                                return null;
                            Array.Copy(data, 1 + n * bpp, ret, p * bpp, bpp);
                        }
                    }
                    break;

                case (uint)PACKET.SMART.PACK_16COLORS:
                    {
                        if (data.Length < 1)
                            return null;
                        int nColorCount = data[0] + 1;
                        if (data.Length < 1L + nColorCount * bpp + ((long)PixelCount + 1) / 2)
                            return null;
                        ret = new byte[PixelCount * bpp];
                        for (int p = 0; p < PixelCount; ++p)
                        {
                            int pos = 1 + nColorCount * bpp + p / 2;
                            int n = (data[pos] >> ((p % 2) * 4)) & 0x0F;
                            if (n >= nColorCount)
                                return null;

                            Array.Copy(data, 1 + n * bpp, ret, p * bpp, bpp);
                        }
                    }
                    break;

                case (uint)PACKET.SMART.PACK_4COLORS:
                    {
                        if (data.Length < 1)
                            return null;
                        int nColorCount = data[0] + 1;
                        if (data.Length < 1L + nColorCount * bpp + ((long)PixelCount + 3) / 4)
                            return null;
                        ret = new byte[PixelCount * bpp];
                        for (int p = 0; p < PixelCount; ++p)
                        {
                            int pos = 1 + nColorCount * bpp + p / 4;
                            int n = (data[pos] >> ((p % 4) * 2)) & 0x03;
                            if (n >= nColorCount)
                                return null;

                            Array.Copy(data, 1 + n * bpp, ret, p * bpp, bpp);
                        }
                    }
                    break;

                case (uint)PACKET.SMART.PACK_MONOCHROME:
                    {
                        // Monochrome has no count byte: two palette entries come first, then one
                        // bit per pixel. For example, 24-bit pixel 10 reads bit 2 of byte 7.
                        int begin = 2;
                        if (data.Length < (long)begin * bpp + ((long)PixelCount + 7) / 8)
                            return null;
                        ret = new byte[PixelCount * bpp];
                        for (int p = 0; p < PixelCount; ++p)
                        {
                            int pos = begin * bpp + p / 8;
                            int n = ((data[pos] >> (p % 8)) & 0x1);

                            Array.Copy(data, n * bpp, ret, p * bpp, bpp);
                        }
                    }
                    break;

                case (uint)PACKET.SMART.PACK_SINGLE_COLOR:
                    if (data.Length < bpp)
                        return null;
                    ret = new byte[PixelCount * bpp];
                    for (int p = 0; p < PixelCount; ++p)
                    {
                        Array.Copy(data, 0, ret, p * bpp, bpp);
                    }
                    break;
                default:
                    D.NeverHere();
                    return null;
            }

            // The MD5 comparison runs only when a checksum was sent, and its result only feeds
            // D.Assert.
            if (unp.md5 != null)
            {
                byte[] md5 = Utils.GetMD5(ret);
                D.Assert(Utils.IsArrayEqual(unp.md5, md5));
            }

            return ret;
        }
        #endregion Unpack

        /// <summary>
        /// Pack's per-thread buffers: the color dictionary, a palette sized for 256 entries of 3
        /// bytes, and an index buffer that grows as needed.
        /// </summary>
        private sealed class PackingScratch
        {
            internal readonly Dictionary<int, int> Colors = new Dictionary<int, int>(256);
            internal readonly byte[] Palette = new byte[256 * 3];
            internal byte[] Index = new byte[1024];
        }

    }
}
