// Stand-in for the sound card and microphone (devices) that LumiSoft.Media.Wave drives on Windows:
// what is played is appended to the WAV file named by LANSALIN_WAVE_OUT; the microphone reads the
// WAV file named by LANSALIN_WAVE_IN, and the PC sound (loopback) the one named by LANSALIN_WAVE_LOOPBACK.
using System;
using System.IO;
using System.Threading;

namespace LumiSoft.Media.Wave
{
    public class WavOutDevice
    {
        internal readonly string FileName;
        internal WavOutDevice(string fileName) { FileName = fileName; }
        public string Name { get { return Path.GetFileNameWithoutExtension(FileName); } }
    }

    public class WavInDevice
    {
        internal readonly string FileName;
        internal WavInDevice(string fileName) { FileName = fileName; }
        public string Name { get { return Path.GetFileNameWithoutExtension(FileName); } }
    }

    /// <summary>Plays 16-bit PCM by appending it, with volume and mute applied, to its WAV file.</summary>
    public class WaveOut : IDisposable
    {
        static readonly object FileLock = new object();
        readonly WavOutDevice myDevice;
        readonly int myRate, myBits, myChannels;
        bool myMute;

        public static WavOutDevice[] Devices
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("LANSALIN_WAVE_OUT");
                return string.IsNullOrEmpty(file) ? new WavOutDevice[0] : new[] { new WavOutDevice(file) };
            }
        }

        public WaveOut(WavOutDevice outDevice, int samplesPerSec, int bitsPerSample, int channels)
        {
            if (outDevice == null) throw new ArgumentNullException("outDevice");
            myDevice = outDevice;
            myRate = samplesPerSec;
            myBits = bitsPerSample;
            myChannels = channels;
            Volume = 100;
        }

        /// <summary>0 to 100.</summary>
        public int Volume { get; set; }

        public void SetMute(bool mute) { myMute = mute; }

        /// <summary>Returns the ticks of the packet now playing.</summary>
        public long Play(byte[] audioData, int offset, int count, long ticks)
        {
            byte[] samples = new byte[count & ~1];
            int volume = myMute ? 0 : Math.Max(0, Math.Min(100, Volume));
            for (int i = 0; i + 1 < count; i += 2)
            {
                int value = (short)(audioData[offset + i] | (audioData[offset + i + 1] << 8)) * volume / 100;
                samples[i] = (byte)value;
                samples[i + 1] = (byte)(value >> 8);
            }
            lock (FileLock)
            {
                using (FileStream file = new FileStream(myDevice.FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                using (BinaryWriter writer = new BinaryWriter(file))
                {
                    if (file.Length < 44)
                    {
                        file.SetLength(0);
                        writer.Write("RIFF".ToCharArray()); writer.Write(36); writer.Write("WAVEfmt ".ToCharArray());
                        writer.Write(16); writer.Write((short)1); writer.Write((short)myChannels); writer.Write(myRate);
                        writer.Write(myRate * myChannels * myBits / 8); writer.Write((short)(myChannels * myBits / 8)); writer.Write((short)myBits);
                        writer.Write("data".ToCharArray()); writer.Write(0);
                    }
                    file.Seek(0, SeekOrigin.End);
                    writer.Write(samples);
                    file.Seek(4, SeekOrigin.Begin); writer.Write((int)file.Length - 8);
                    file.Seek(40, SeekOrigin.Begin); writer.Write((int)file.Length - 44);
                }
            }
            return ticks;
        }

        /// <summary>
        /// The library's WaveOut releases its output device on Dispose; this stub holds nothing
        /// open between calls, since each Play opens and closes the WAV file itself.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Records from its WAV file in real time, one buffer of bufferSize bytes at a time.</summary>
    public class WaveIn : IDisposable
    {
        readonly WavInDevice myDevice;
        readonly int myBytesPerSec, myBufferSize;
        Thread myThread;
        volatile bool myRunning;

        public static WavInDevice[] Devices { get { return Find("LANSALIN_WAVE_IN"); } }
        public static WavInDevice[] LoopbackDevices { get { return Find("LANSALIN_WAVE_LOOPBACK"); } }

        static WavInDevice[] Find(string variable)
        {
            string file = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(file) || !File.Exists(file) ? new WavInDevice[0] : new[] { new WavInDevice(file) };
        }

        public event Action<byte[]> BufferFull;

        public WaveIn(WavInDevice device, int samplesPerSec, int bitsPerSample, int channels, int bufferSize)
        {
            if (device == null) throw new ArgumentNullException("device");
            myDevice = device;
            myBytesPerSec = samplesPerSec * bitsPerSample / 8 * channels;
            myBufferSize = bufferSize;
        }

        public void Start()
        {
            if (myRunning) return;
            myRunning = true;
            myThread = new Thread(Record) { IsBackground = true, Name = "WaveIn" };
            myThread.Start();
        }

        public void Stop()
        {
            myRunning = false;
            if (myThread != null && myThread != Thread.CurrentThread) myThread.Join();
            myThread = null;
        }

        void Record()
        {
            using (FileStream file = new FileStream(myDevice.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader reader = new BinaryReader(file))
            {
                // Skips the RIFF header and every chunk before "data".
                file.Seek(12, SeekOrigin.Begin);
                while (file.Position + 8 <= file.Length && new string(reader.ReadChars(4)) != "data")
                {
                    file.Seek(reader.ReadInt32(), SeekOrigin.Current);
                }
                if (file.Position + 4 <= file.Length) reader.ReadInt32();
                DateTime start = DateTime.UtcNow;
                long delivered = 0;
                while (myRunning)
                {
                    byte[] buffer = new byte[myBufferSize];
                    int read = 0, n;
                    while (read < buffer.Length && (n = file.Read(buffer, read, buffer.Length - read)) > 0) read += n;
                    if (read == 0) break;
                    delivered += read;
                    int wait = (int)(delivered * 1000 / myBytesPerSec - (DateTime.UtcNow - start).TotalMilliseconds);
                    if (wait > 0) Thread.Sleep(wait);
                    Action<byte[]> handler = BufferFull;
                    if (handler != null && myRunning) handler(buffer);
                }
            }
        }

        public void Dispose() { Stop(); }
    }
}
