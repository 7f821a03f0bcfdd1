/*
 * Builds a small recording file with the program's packet makers and RecordingFormat, for tests
 * that need a known file. Write lays out the header, reserves the total size and the keyframe
 * table with placeholder zeros, writes the user table and the timed records, adds the footer, and
 * then seeks back to fill in the size and both keyframe entries. ScreenFrames runs a bitmap
 * through ClientSendQueue to get its packets, and Tone makes the PCM samples for the audio
 * records.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using LansaLin.Sock;

namespace LansaLin.Tests
{
    /// <summary>
    /// Writes a 6-second recording from the program's own packet code: a title, a teacher and a
    /// student, chat at 500 ms (teacher) and 4000 ms (student), a red screen at 1000 ms, a tone as
    /// WAVE_48000_16_1 from 1000 to 3000 ms, a whiteboard stroke at 2000 ms, a green screen at
    /// 4500 ms, and keyframes at 0 and 3000 ms (the second with snapshot records).
    /// </summary>
    public static class MadeRecording
    {
        public const uint Teacher = 1, Student = 2;
        public const string TeacherChat = "안녕하세요", StudentChat = "질문 있습니다";
        /// <summary>
        /// Recording length in milliseconds, also the time of the final record-off packet.
        /// </summary>
        public const int Length = 6000;

        public static void Write(string path)
        {
            using (var w = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                RecordingFormat.WriteText(w, "LANSALIN_VOD");
                w.Write(6);
                RecordingFormat.WriteText(w, "김강사");
                RecordingFormat.WriteText(w, "녹화 강의");
                // Local time of writing, stored with DateTime.ToBinary.
                w.Write(DateTime.Now.ToBinary());
                w.Write((long)Length);
                // Offset of the total-size field, written as 0 now and overwritten once the size
                // is known.
                long sizeAt = w.BaseStream.Position;
                w.Write(0L);
                // Two keyframes; the 32 bytes reserved next hold two pairs of time and offset,
                // each a long.
                RecordingFormat.WriteCount(w, 2);
                long keyFramesAt = w.BaseStream.Position;
                w.Write(new byte[32]);
                var teacher = new ClientUserStruct(Teacher, "teacher", "김강사") { UserLevel = USER_LEVEL_CODE.TEACHER, Connected4Vod = true };
                var student = new ClientUserStruct(Student, "student", "이학생") { UserLevel = USER_LEVEL_CODE.STUDENT, Connected4Vod = true };
                // User table: a count, then key, alias and level byte for each user.
                RecordingFormat.WriteCount(w, 2);
                foreach (var user in new[] { teacher, student })
                {
                    w.Write(user.UserKey);
                    RecordingFormat.WriteText(w, user.UserAlias);
                    w.Write((byte)user.UserLevel);
                }

                // Offset where the timed records begin; it is also the first keyframe's offset and
                // is passed to the footer.
                long dataStart = w.BaseStream.Position;
                // Every caster slot gets an empty entry, and only the first is marked as the
                // connected teacher.
                var casters = new ClientCasterStruct[PACKET.MAX_CASTER_COUNT];
                for (int i = 0; i < casters.Length; i++) casters[i] = new ClientCasterStruct();
                casters[0].UserKey = Teacher;
                casters[0].Connected = true;
                var lecture = new LectureInfoStruct { ShowUserList = true };
                // Records at time 0 set up the lecture, caster and user state before any content.
                RecordingFormat.WriteRecord(w, 0, false, PacketMaker.MakeVodLectureInfo(lecture));
                RecordingFormat.WriteRecord(w, 0, false, PacketMaker.MakeVodCasterInfo(casters));
                RecordingFormat.WriteRecord(w, 0, false, PacketMaker.MakeVodUserInfo(teacher));
                RecordingFormat.WriteRecord(w, 0, false, PacketMaker.MakeVodUserInfo(student));
                RecordingFormat.WriteRecord(w, 500, false, PacketMaker.MakeVodChat(Teacher, 0, TeacherChat.StrToBytes()));
                // Every packet of the red screen carries the 1000 ms timestamp.
                foreach (var frame in ScreenFrames(Color.Red)) RecordingFormat.WriteRecord(w, 1000, false, frame);
                // Twenty audio packets at 1000, 1100, up to 2900 ms, each holding 100 ms of tone,
                // so the sound runs from 1000 to 3000 ms.
                for (int t = 1000; t < 3000; t += 100)
                {
                    RecordingFormat.WriteRecord(w, t, false, PacketMaker.MakeAudio(0, 48000, 16, PACKET.AUDIO_DATA_CODE.WAVE_48000_16_1, Tone(t)));
                    // The stroke (down at 8,8, a move through two points, up at 56,40) shares the
                    // 2000 ms timestamp with that audio packet.
                    if (t == 2000)
                    {
                        RecordingFormat.WriteRecord(w, t, false, PacketMaker.MakeMouseDown(PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FOLLOW, new Point(8, 8), 4, Color.Yellow.ToArgb()));
                        RecordingFormat.WriteRecord(w, t, false, PacketMaker.MakeMouseMove(new LinkedList<Point>(new[] { new Point(30, 20), new Point(56, 40) })));
                        RecordingFormat.WriteRecord(w, t, false, PacketMaker.MakeMouseUp(new Point(56, 40)));
                    }
                }

                // Offset of the second keyframe, stored in the table at the end.
                long secondKeyFrame = w.BaseStream.Position;
                // Keyframe record built by hand: the USER_CONNECT token, the value 2 and two true
                // flags.
                var connect = new PutBuffer();
                connect.Put16((ushort)PACKET.TOKEN_VOD_KEYFRAME_ID.USER_CONNECT);
                connect.Put16((ushort)2);
                connect.PutBool(true);
                connect.PutBool(true);
                // Records flagged true belong to the 3000 ms keyframe, which restates the
                // connections, lecture, casters and the current red screen.
                RecordingFormat.WriteRecord(w, 3000, true, connect.ToByteArray(TOKEN_ID.VOD_KEYFRAME));
                RecordingFormat.WriteRecord(w, 3000, true, PacketMaker.MakeVodLectureInfo(lecture));
                RecordingFormat.WriteRecord(w, 3000, true, PacketMaker.MakeVodCasterInfo(casters));
                foreach (var frame in ScreenFrames(Color.Red)) RecordingFormat.WriteRecord(w, 3000, true, frame);
                RecordingFormat.WriteRecord(w, 4000, false, PacketMaker.MakeVodChat(Student, 0, StudentChat.StrToBytes()));
                foreach (var frame in ScreenFrames(Color.Lime)) RecordingFormat.WriteRecord(w, 4500, false, frame);
                // Record-off at Length marks the end of the data.
                RecordingFormat.WriteRecord(w, Length, false, PacketMaker.MakeVodRecOff());
                RecordingFormat.WriteFooter(w, dataStart);

                // Total file size, including the footer.
                long size = w.BaseStream.Position;
                w.Seek((int)sizeAt, SeekOrigin.Begin);
                w.Write(size);
                // Keyframe table: time 0 at dataStart, then 3000 ms at secondKeyFrame.
                w.Seek((int)keyFramesAt, SeekOrigin.Begin);
                w.Write(0L);
                w.Write(dataStart);
                w.Write(3000L);
                w.Write(secondKeyFrame);
            }
        }

        /// <summary>
        /// A 64x48 screen of one colour as the teacher's ClientSendQueue sends it: size, tiles, end.
        /// </summary>
        static IEnumerable<byte[]> ScreenFrames(Color color)
        {
            var frames = new List<byte[]>();
            // The queue is only filled and drained here; Dequeue collects the packets the bitmap
            // produced.
            var queue = new ClientSendQueue { IsBlocked2Send = true };
            using (var bitmap = new Bitmap(64, 48, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                queue.EnqueueScreenBitmap(bitmap);
            }
            BufferStruct buffer;
            // Stops at null or an empty buffer; a buffer holds either one array or a list of
            // segments, and for a segment its whole underlying array is taken.
            while ((buffer = queue.Dequeue()) != null && buffer.Length > 0)
            {
                if (buffer.Buffer != null) frames.Add(buffer.Buffer);
                else foreach (var segment in buffer.BufferList) frames.Add(segment.Array);
            }
            // Stops the queue's thread once all packets have been taken.
            queue.StopThread();
            return frames;
        }

        /// <summary>
        /// 100 ms of a 440 Hz tone, 48 kHz 16-bit mono.
        /// </summary>
        static byte[] Tone(int startMs)
        {
            // 4800 samples make 100 ms at 48 kHz, two bytes each.
            var pcm = new byte[4800 * 2];
            for (int i = 0; i < 4800; i++)
            {
                // The phase continues from startMs: the sample index is startMs * 48 + i, so
                // startMs 1000 starts at sample 48000 and chunks join without a jump; the
                // amplitude is 8000 out of 32767.
                var v = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (startMs * 48 + i) / 48000.0));
                // Low byte first, then high byte (little-endian).
                pcm[i * 2] = (byte)v;
                pcm[i * 2 + 1] = (byte)(v >> 8);
            }
            return pcm;
        }
    }
}
