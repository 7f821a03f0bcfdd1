using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using LansaLin.Client;
using Xunit;

namespace LansaLin.Tests
{
    public class RecordingTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "vod-" + Guid.NewGuid().ToString("N"));
        readonly string file;

        public RecordingTests()
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "lecture.lansalin");
            MadeRecording.Write(file);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Polls the client as frmMain's timer does, until found gives true or the time is up.
        /// </summary>
        static bool WaitFor(UIClient client, int ms, Func<Color?, bool> found)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                if (client.Need2Decode) client.Request2DecodeScreenOut();
                var screen = client.GetScreenOut(false);
                if (found(screen?.Bitmap?.ToBitmap().GetPixel(48, 40))) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        static bool HasChat(UIClient client, string text, System.Collections.Generic.List<string> seen)
        {
            seen.AddRange((client.GetChats() ?? new System.Collections.Generic.LinkedList<ChatOutputStruct>()).Where(c => c.type == CHAT_OUTPUT_CODE.CHAT).Select(c => (string)c.msg));
            return seen.Contains(text);
        }

        /// <summary>
        /// Playback through VodClientSession: the teacher's chat line comes at 500 ms, the red
        /// screen at 1000 ms, not before.
        /// </summary>
        [Fact]
        public void ChatAndScreenArriveAtTheirTimes()
        {
            using (var client = new UIClient(file))
            {
                var chats = new System.Collections.Generic.List<string>();
                long chatAt = -1, screenAt = -1;
                var watch = Stopwatch.StartNew();
                client.Start();
                Assert.True(WaitFor(client, 5000, color =>
                {
                    if (chatAt < 0 && HasChat(client, MadeRecording.TeacherChat, chats)) chatAt = watch.ElapsedMilliseconds;
                    if (screenAt < 0 && color?.R > 200 && color?.G < 60) screenAt = watch.ElapsedMilliseconds;
                    return chatAt >= 0 && screenAt >= 0;
                }));
                Assert.InRange(chatAt, 450, 2500);
                Assert.InRange(screenAt, 950, 3500);
                Assert.True(chatAt < screenAt);
            }
        }

        /// <summary>
        /// A seek to 3500 ms starts at the keyframe at 3000 ms: its snapshot gives the red screen
        /// at once (the next live screen is green, at 4500 ms), its user list shows both users
        /// online again, and the 500 ms chat is not replayed.
        /// </summary>
        [Fact]
        public void SeekLandsOnTheKeyframe()
        {
            using (var client = new UIClient(file))
            {
                var chats = new System.Collections.Generic.List<string>();
                client.VodPlayBackTime = 3500;
                client.Start();
                Color? first = null;
                Assert.True(WaitFor(client, 3000, color => (first = color) != null));
                Assert.True(first.Value.R > 200 && first.Value.G < 60);
                Assert.True(client.FindUser(MadeRecording.Teacher).connected && client.FindUser(MadeRecording.Student).connected);
                Assert.True(WaitFor(client, 3000, color => HasChat(client, MadeRecording.StudentChat, chats)));
                Assert.DoesNotContain(MadeRecording.TeacherChat, chats);
            }
        }

        /// <summary>
        /// One changed byte in the footer: the player refuses the file as not a recording.
        /// </summary>
        [Fact]
        public void DamagedFooterIsRefused()
        {
            var bytes = File.ReadAllBytes(file);
            bytes[bytes.Length - 20] ^= 0xFF;
            File.WriteAllBytes(file, bytes);
            using (var client = new UIClient(file))
            {
                client.Start();
                var watch = Stopwatch.StartNew();
                ChatOutputStruct exit = null;
                while (exit == null && watch.ElapsedMilliseconds < 3000)
                {
                    exit = client.GetChats()?.FirstOrDefault(c => c.type == CHAT_OUTPUT_CODE.EXIT);
                    Thread.Sleep(10);
                }
                Assert.Equal(LANSALIN_ERROR_CODE.NOT_VOD_FILE, exit?.msg);
            }
        }

        /// <summary>
        /// A recording named *.wav opens the virtual test session, whose picture folder this
        /// machine lacks: the player started from a vod link keeps running.
        /// </summary>
        [Fact]
        public void VirtualSessionWithoutItsPicturesKeepsThePlayerRunning()
        {
            string wav = Path.Combine(folder, "lecture.wav");
            File.Copy(file, wav);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LansaLin.exe") + "\" \"lansalinv1://vod?vod=" + wav + "\"")
                { UseShellExecute = false, WorkingDirectory = folder };
            start.EnvironmentVariables["HOME"] = folder;
            using (var player = Process.Start(start))
            {
                bool ended = player.WaitForExit(8000);
                if (!ended) { player.Kill(); player.WaitForExit(); }
                Assert.False(ended);
            }
        }

        /// <summary>
        /// VodMp4Export with the ffmpeg placed beside the program writes an MP4 that ffprobe reads
        /// as 6 seconds long.
        /// </summary>
        [Fact]
        public void ExportWritesAnMp4()
        {
            string mp4 = VodMp4Export.Export(file, folder, CancellationToken.None, (value, stage) => { });
            Assert.Equal(Path.Combine(folder, "lecture.mp4"), mp4);
            var probe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + mp4 + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            string duration = probe.StandardOutput.ReadToEnd();
            probe.WaitForExit();
            Assert.InRange(double.Parse(duration, System.Globalization.CultureInfo.InvariantCulture), 5.5, 6.6);
        }
    }
}
