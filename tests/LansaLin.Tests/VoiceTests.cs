/*
 * Tests the voice path end to end using the audio files that LANSALIN_WAVE_IN and
 * LANSALIN_WAVE_OUT name. A made one-second 440 Hz tone serves as the microphone, and each client
 * writes what it plays to its output file. Each test opens the teacher's frmMain on a thread in
 * this process. It then joins a student, either as a separate LansaLin.exe under mono or as a bare
 * client from LectureServerTests.Join, and measures the played samples with Played and Rms. The
 * constructor and Dispose set and then restore Config, the environment variables and a temporary
 * work folder around each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LansaLin.Client;
using LectureServer;
using Xunit;

namespace LansaLin.Tests
{
    /// <summary>
    /// Voice through the sound-card stand-in: a made WAV is the microphone (LANSALIN_WAVE_IN),
    /// what a client plays is written to LANSALIN_WAVE_OUT. The teacher's window runs in this
    /// process as Program runs it; the other side is a LansaLin.exe process or a bare UIClient.
    /// </summary>
    public class VoiceTests : IDisposable
    {
        const int Rate = 48000;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes.
        /// </summary>
        readonly string work = Path.Combine(Path.GetTempPath(), "lansalin-voice-" + Guid.NewGuid().ToString("N"));
        readonly StandInServer server = new StandInServer(0, 0);
        /// <summary>
        /// Field initializers run before the constructor body, so this keeps the old path for
        /// Dispose to put back.
        /// </summary>
        readonly string settings = Config.FilePath;
        Thread thread;
        frmMain main;

        public VoiceTests()
        {
            Directory.CreateDirectory(work);
            // Settings go to a new ini file in the work folder, and the role flags are cleared
            // afterwards.
            Config.FilePath = Path.Combine(work, "LansaLin.ini");
            Config.Load();
            Config.IsTeacher = Config.IsSubTeacher = Config.UserClosing = false;
            // One second of a 440 Hz tone is what every microphone says, with one sample clipped
            // at the lowest 16-bit value, as a loud microphone gives.
            var tone = new byte[Rate * 2];
            for (int i = 0; i < Rate; i++)
            {
                // Amplitude 8000 out of 32767; the sample at index 24000 is -32768.
                short value = i == Rate / 2 ? short.MinValue : (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / Rate));
                // WAV stores 16-bit samples little-endian, so the low byte comes first.
                tone[2 * i] = (byte)value;
                tone[2 * i + 1] = (byte)(value >> 8);
            }
            WriteWav(Path.Combine(work, "voice.wav"), tone);
            // These are set for the whole process, so the teacher window opened later reads them,
            // and a child process inherits them unless it overrides them.
            Environment.SetEnvironmentVariable("LANSALIN_WAVE_IN", Path.Combine(work, "voice.wav"));
            Environment.SetEnvironmentVariable("LANSALIN_WAVE_OUT", Path.Combine(work, "teacher-out.wav"));
        }

        [Fact]
        public void TeachersMicrophoneReachesTheStudentsOutput()
        {
            OpenTeacherWindow();
            string output = Path.Combine(work, "student-out.wav");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LansaLin.exe") + "\" \"" + Link("lee", "Lee", USER_LEVEL_CODE.STUDENT) + "\"")
            {
                UseShellExecute = false
            };
            // The student process writes to its own student-out.wav, and its HOME points at the
            // work folder.
            start.EnvironmentVariables["HOME"] = work;
            start.EnvironmentVariables["LANSALIN_WAVE_OUT"] = output;
            using (var student = Process.Start(start))
            {
                try
                {
                    // Waits until the teacher's user list has an item keyed by the student's
                    // nickname.
                    Until(() => Ui(() => ((ListView)main.Controls.Find("lvExUsers", true).Single()).Items.ContainsKey("Lee")));
                    Thread.Sleep(1000);
                    // The microphone button is found by its accessible name anywhere in the
                    // window.
                    Ui(() => Controls(main).OfType<StudioButton>().First(b => b.AccessibleName == "마이크 켜기 / 끄기").PerformClick());
                    Assert.True(Ui(() => main.myVideoAudioIn.AudioOnAir));
                    // The played tone must last 43200 to 57600 samples, that is 0.9 to 1.2 seconds
                    // at 48 kHz.
                    short[] played = Played(output, 0);
                    // The tone at the student's saved receive volume (50 by default).
                    Assert.InRange(played.Length, Rate * 9 / 10, Rate * 6 / 5);
                    // The tone's RMS is near 8000 / √2 ≈ 5657, so halving it gives about 2828,
                    // which lies inside this range.
                    Assert.InRange(Rms(played), 1500, 3500);
                }
                finally
                {
                    student.Kill();
                }
            }
        }

        [Fact]
        public void ConsoleReceiveVolumeSetsWhatIsPlayedAndZeroIsSilence()
        {
            OpenTeacherWindow();
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The teacher invites the student to cast, and the student confirms once the
                // invitation chat arrives.
                Ui(() => ClientVar.myClient.SendCommand(CHAT_COMMAND.CASTER_ON, "Lee"));
                Until(() => student.GetChats()?.Any(chat => chat.type == CHAT_OUTPUT_CODE.CASTER_INVITATION) == true);
                student.SendCommand(CHAT_COMMAND.CASTER_CONFIRM, "1");
                Until(() => student.AmICaster);
                // The teacher's window plays into teacher-out.wav, the path set in the
                // constructor.
                string output = Path.Combine(work, "teacher-out.wav");
                var slider = Ui(() => (AntdUI.Slider)main.Controls.Find("receiveVolume", true).Single());
                // The bare student client sends the tone through its own VideoAudioIn.
                using (var microphone = new VideoAudioIn(student, null))
                {
                    Ui(() => slider.Value = 100);
                    microphone.AudioOnAir = true;
                    short[] loud = Played(output, 0);
                    // At full volume the tone's RMS of about 5657 lies inside 4000..7000.
                    Assert.InRange(Rms(loud), 4000, 7000);

                    Ui(() => slider.Value = 0);
                    // Turned on again so the tone is sent a second time.
                    microphone.AudioOnAir = true;
                    // Skips the first sending's samples; at volume 0 the new samples must be about
                    // one second of zeros.
                    short[] muted = Played(output, loud.Length);
                    Assert.InRange(muted.Length, Rate * 9 / 10, Rate * 6 / 5);
                    Assert.All(muted, sample => Assert.Equal(0, sample));
                }
            }
        }

        string Link(string id, string nickName, USER_LEVEL_CODE level)
        {
            return "lansalinv1://join?sitecode=demo&id=" + id + "&nickname=" + nickName + "&level=" + (int)level +
                "&lectureid=7&logip=127.0.0.1&logport=" + server.RootPort;
        }

        /// <summary>The teacher's main window on its own thread, as Program.Main opens it.</summary>
        void OpenTeacherWindow()
        {
            string link = Link("kim", "Kim", USER_LEVEL_CODE.TEACHER);
            var shown = new ManualResetEvent(false);
            // Not a background thread; Dispose ends its loop and joins it.
            thread = new Thread(() =>
            {
                main = new frmMain(new[] { link }) { StartupParameters = WebLaunch.Parse(link) };
                main.Shown += delegate { shown.Set(); };
                Application.Run(main);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.WaitOne(20000));
            // Waits until myVideoAudioIn is set, before the tests use it.
            Until(() => Ui(() => main.myVideoAudioIn != null));
        }

        T Ui<T>(Func<T> action)
        {
            return (T)main.Invoke(action);
        }

        void Ui(Action action)
        {
            main.Invoke(action);
        }

        static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
        }

        static void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // Fails the test after 30 seconds, polling every 50 ms.
                Assert.True(watch.ElapsedMilliseconds < 30000, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>The samples written after the first 'skip', once the file has stopped growing.</summary>
        static short[] Played(string file, int skip)
        {
            long length = -1;
            Until(() =>
            {
                long now = File.Exists(file) ? new FileInfo(file).Length : 0;
                // Stable means the same length at two checks about 0.75 s apart, and more than the
                // 44-byte header plus half a second of samples past skip; for skip 0 that is more
                // than 48044 bytes.
                bool still = now == length && now > 44 + (skip + Rate / 2) * 2;
                length = now;
                if (!still) Thread.Sleep(700);
                return still;
            });
            byte[] bytes = File.ReadAllBytes(file);
            // Assumes the 44-byte header that WriteWav also writes.
            var samples = new short[(bytes.Length - 44) / 2 - skip];
            Buffer.BlockCopy(bytes, 44 + skip * 2, samples, 0, samples.Length * 2);
            return samples;
        }

        static double Rms(short[] samples)
        {
            // Root of the mean square, in sample units; Average throws on an empty array.
            return Math.Sqrt(samples.Average(sample => (double)sample * sample));
        }

        static void WriteWav(string file, byte[] pcm)
        {
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // A 44-byte header: RIFF size of 36 plus the data, a 16-byte fmt chunk with PCM
                // format 1, one channel, 48000 Hz, byte rate 96000, block align 2 and 16 bits,
                // then the data chunk.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + pcm.Length); writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(Rate);
                writer.Write(Rate * 2); writer.Write((short)2); writer.Write((short)16);
                writer.Write("data".ToCharArray()); writer.Write(pcm.Length); writer.Write(pcm);
            }
        }

        public void Dispose()
        {
            if (thread != null && thread.IsAlive)
            {
                // The window is disposed and its loop ended on its own thread; Join waits at most
                // 10 seconds.
                main.BeginInvoke(new Action(() => { main.Dispose(); Application.ExitThread(); }));
                thread.Join(10000);
            }
            server.Dispose();
            // The teacher's login left the role and settings of this process set.
            Config.IsTeacher = false;
            Config.FilePath = settings;
            Config.Load();
            Environment.SetEnvironmentVariable("LANSALIN_WAVE_IN", null);
            Environment.SetEnvironmentVariable("LANSALIN_WAVE_OUT", null);
            // A file still held open leaves the folder behind instead of failing the test.
            try { Directory.Delete(work, true); } catch (IOException) { }
        }
    }
}
