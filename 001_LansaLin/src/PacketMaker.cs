/*
 * Builds the byte packets the program sends for whiteboard drawing, screen sharing, audio and VOD
 * (recording and chat) messages. Each method makes its own PutBuffer, writes fields in a fixed
 * order, and seals it with ToByteArray and a TOKEN_ID that tells the receiver which family the
 * packet belongs to. No state is shared between calls, so the methods may be called in any order.
 * Most whiteboard and screen packets begin with a 16-bit zero marked Time; the VOD packets start
 * directly with their code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Drawing.Imaging;
using System.Diagnostics;
using static LansaLin.PACKET;
using System.IO;
using LansaLin;

namespace LansaLin
{
    internal static class PacketMaker
   {

        public static byte[] MakeWhiteBoardClear()
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            pb.Put16((UInt16)PACKET.WHITEBOARD_CODE.CLEAR);

            return pb.ToByteArray(TOKEN_ID.WHITEBOARD);
        }

        public static byte[] MakeAudio(UInt16 CasterPos, int SampleRate, int BitsPerSample,
            PACKET.AUDIO_DATA_CODE DataCode,
            byte[] data)
        {
            // Only 48000 Hz, 16-bit audio is packed; any other format yields null instead of a
            // packet, so callers must handle a null result.
            if (SampleRate != 48000 || BitsPerSample != 16) return null;
            if (Utils.IsArrayEmpty(data))
            {
                D.NeverHere();
                return null;
            }
            return MakeAudioVideo(TOKEN_ID.AUDIO, CasterPos, (UInt16)DataCode, data, false);
        }

        /// <summary>
        /// Shared layout for audio and video: caster position, the SINGLE_IMAGE control code, the
        /// caller's data code, a 64-bit timestamp, then the payload bytes with no length field
        /// written ahead of them.
        /// </summary>
        private static byte[] MakeAudioVideo(TOKEN_ID TokId, UInt16 CasterPos, UInt16 DataCode,
                                                                                byte[] bytes, bool isStill)
        {
            if (Utils.IsArrayEmpty(bytes))
            {
                D.NeverHere();
                return null;
            }
            Int64 ts;
            // Still frames carry a zero timestamp; other frames carry DateTime.Now.Ticks, the
            // local time in 100-nanosecond units.
            if (isStill) ts = 0;
            else ts = DateTime.Now.Ticks;
            PutBuffer pb = new PutBuffer();

            pb.Put16(CasterPos);

            pb.Put16((UInt16)PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE);

            pb.Put16(DataCode);

            pb.Put64(ts);

            pb.PutRawBytes(bytes);

            var ret = pb.ToByteArray(TokId);
            return ret;
        }

        public static byte[] MakeBitmapSize(Size size)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((UInt16)0); // Time
            pb.Put16((UInt16)PACKET.SCREEN_CONTROL_CODE.BITMAP_SIZE);
            // Casting to Int16 keeps only the low 16 bits, so a width of 40000 would be written as
            // -25536.
            pb.Put16((Int16)size.Width);
            pb.Put16((Int16)size.Height);

            return pb.ToByteArray(TOKEN_ID.SCREEN);
        }

        public static byte[] MakeBitmapPart(int pos, uint flag, byte[] packed, byte[] md5)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((UInt16)0); // Time
            pb.Put16((UInt16)PACKET.SCREEN_CONTROL_CODE.BITMAP_FRAGMENT);

            // pos is cut to 16 bits, so 70000 would be written as 4464.
            pb.Put16((UInt16)pos);
            // Bit 0x20000000 is set only when an MD5 is given, which marks that the digest follows
            // the packed bytes; for example, flag 0x5 with an MD5 becomes 0x20000005.
            pb.Put32((uint)(flag | (md5 == null ? 0 : 0x20000000)));

            pb.PutRawBytes(packed);
            if (md5 != null) pb.PutRawBytes(md5);


            var ret = pb.ToByteArray(TOKEN_ID.SCREEN);

            return ret;
        }


        /// <summary>
        /// Unlike the other screen packets, this one writes the enums through PutEnum and carries a
        /// single ARGB colour in place of image data.
        /// </summary>
        public static byte[] MakeControlSingleImageColor(Size sz, Color c)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((UInt16)0); // Time
            pb.PutEnum(PACKET.SCREEN_CODE.CONTROL);
            pb.PutEnum(PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE);
            pb.PutEnum(PACKET.SCREEN_CONTROL_SINGLE_IMAGE_CODE.COLOR);
            pb.Put16((Int16)sz.Width);
            pb.Put16((Int16)sz.Height);
            pb.Put32(c.ToArgb());

            return pb.ToByteArray(TOKEN_ID.SCREEN);
        }

        public static byte[] MakeControlSingleImage(Size sz, Image img)
        {
            MemoryStream ms = new MemoryStream();
            // If saving fails, the error is only traced and the packet is still built from
            // whatever bytes the stream holds.
            try { img.Save(ms, ImageFormat.Png); }
            catch (Exception ex) { Trace.WriteLine("MakeControlSingleImage Error " + ex.ToString()); }

            byte[] fileContents = ms.ToArray();



            PutBuffer pb = new PutBuffer();

            pb.Put16((UInt16)0); // Time
            pb.PutEnum(PACKET.SCREEN_CODE.CONTROL);
            pb.PutEnum(PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE);
            pb.PutEnum(PACKET.SCREEN_CONTROL_SINGLE_IMAGE_CODE.MEMORY_STREAM);

            pb.Put16((Int16)sz.Width);
            pb.Put16((Int16)sz.Height);

            // The PNG length is written before the bytes so the receiver knows where the image
            // ends.
            pb.Put32(fileContents.Length);

            pb.PutRawBytes(fileContents);

            return pb.ToByteArray(TOKEN_ID.SCREEN);
        }



        public static byte[] MakeWhiteBoardUndo()
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            pb.Put16((UInt16)PACKET.WHITEBOARD_CODE.UNDO);

            return pb.ToByteArray(TOKEN_ID.WHITEBOARD);
        }

        /// <summary>
        /// type is written as given, so the same layout serves any whiteboard code that takes a
        /// point, a dot size and a colour.
        /// </summary>
        public static byte[] MakeMouseDown(PACKET.WHITEBOARD_CODE type, Point pt,
                                                        byte DotSize, int color)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            pb.Put16((UInt16)type);
            pb.Put16((Int16)pt.X);
            pb.Put16((Int16)pt.Y);
            pb.PutByte(DotSize);
            pb.Put32(color);

            return pb.ToByteArray(TOKEN_ID.WHITEBOARD);
        }

        public static byte[] MakeMouseMove(LinkedList<Point> points)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            // Each point repeats the MOUSE_MOVE code before its X and Y, so three points give
            // three code-X-Y triples after the one Time field; an empty list gives only the Time
            // field.
            foreach (var pt in points)
            {
                pb.Put16((UInt16)PACKET.WHITEBOARD_CODE.MOUSE_MOVE);

                pb.Put16((Int16)pt.X);
                pb.Put16((Int16)pt.Y);
            }
            return pb.ToByteArray(TOKEN_ID.WHITEBOARD);
        }
        public static byte[] MakeMouseUp(Point pt)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            pb.Put16((UInt16)PACKET.WHITEBOARD_CODE.MOUSE_UP);
            pb.Put16((Int16)pt.X);
            pb.Put16((Int16)pt.Y);

            return pb.ToByteArray(TOKEN_ID.WHITEBOARD);
        }

        public static byte[] MakeAddTextLine(string txt, string FontName, byte FontSize, int color,
                                                    Point location)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            pb.Put16((UInt16)PACKET.WHITEBOARD_CODE.ADD_TEXT);
            // Both strings are written with PutStr16, the same writer used for the user alias and
            // the chat text.
            pb.PutStr16(txt);
            pb.PutStr16(FontName);
            pb.PutByte(FontSize);
            pb.Put32(color);
            pb.Put16((Int16)location.X);
            pb.Put16((Int16)location.Y);

            return pb.ToByteArray(TOKEN_ID.WHITEBOARD);
        }

        public static byte[] MakeScreenControlEndBitmapPart()
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            pb.Put16((UInt16)PACKET.SCREEN_CODE.CONTROL);
            pb.Put16((UInt16)PACKET.SCREEN_CONTROL_CODE.END_BITMAP_PART);

            return pb.ToByteArray(TOKEN_ID.SCREEN);
        }
        public static byte[] MakeScreenControlClear()
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)0); // Time
            pb.Put16((UInt16)PACKET.SCREEN_CODE.CONTROL);
            pb.Put16((UInt16)PACKET.SCREEN_CONTROL_CODE.CLEAR);

            return pb.ToByteArray(TOKEN_ID.SCREEN);
        }



        public static byte[] MakeVodRecOn()
        {
            PutBuffer pb = new PutBuffer();
            // The VOD control packets carry only their code and no Time field.
            pb.Put16((ushort)PACKET.VOD_CONTROL_CODE.VOD_REC_ON);
            return pb.ToByteArray(TOKEN_ID.VOD_CONTROL);
        }
        public static byte[] MakeVodRecOff()
        {
            PutBuffer pb = new PutBuffer();
            pb.Put16((ushort)PACKET.VOD_CONTROL_CODE.VOD_REC_OFF);
            return pb.ToByteArray(TOKEN_ID.VOD_CONTROL);
        }

        /// <summary>
        /// Ticks is supplied by the caller rather than read from the clock, unlike the timestamp in
        /// MakeAudioVideo.
        /// </summary>
        public static byte[] MakeVodChat(uint UserKey, Int64 Ticks, byte[] BytesStr)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)PACKET.VOD_CHAT_CODE.CHAT);
            pb.Put32(UserKey);
            pb.Put64(Ticks);
            pb.PutStr16(BytesStr);
            return pb.ToByteArray(TOKEN_ID.VOD_CHAT);
        }

        public static byte[] MakeVodUserInfo(ClientUserStruct user)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)PACKET.VOD_CHAT_CODE.USER_INFO);
            pb.Put32(user.UserKey);
            pb.PutStr16(user.UserAlias);
            // UserLevel is cut to a single byte, so values above 255 keep only their low 8 bits.
            pb.PutByte((byte)user.UserLevel);
            pb.PutBool(user.connected);

            return pb.ToByteArray(TOKEN_ID.VOD_CHAT);
        }

        public static byte[] MakeVodLectureInfo(LectureInfoStruct li)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)PACKET.VOD_CHAT_CODE.LECTURE_INFO);
            // The lecture fields are written by LectureInfoStruct itself, after the code has been
            // written here.
            li.PutIntoVodBuffer(pb);

            return pb.ToByteArray(TOKEN_ID.VOD_CHAT);
        }
        public static byte[] MakeVodCasterInfo(ClientCasterStruct[] CasterUserKeys)
        {
            PutBuffer pb = new PutBuffer();

            pb.Put16((ushort)PACKET.VOD_CHAT_CODE.CASTER_INFO);
            // The count written is the constant MAX_CASTER_COUNT, not CasterUserKeys.Length; each
            // caster then writes its own fields.
            pb.Put16((UInt16)PACKET.MAX_CASTER_COUNT);
            foreach (var c in CasterUserKeys)
                c.PutIntoVodBuffer(pb);
            return pb.ToByteArray(TOKEN_ID.VOD_CHAT);
        }


    }
}
