using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using FragLabs.Audio.Codecs;
using LansaLin.Client;

namespace LansaLin
{
    /// <summary>
    /// Turns a recording into an MP4 (H.264 video of the shared screen with the whiteboard drawn
    /// over it, AAC audio) with the bundled ffmpeg. The screen and whiteboard are composed by
    /// UIClient as in playback; the audio is written to a temporary WAV first.
    /// </summary>
    internal static class VodMp4Export
    {
        const int FramesPerSecond = 10;
        const int SamplesPerMs = 48;

        /// <summary>
        /// ffmpeg\ffmpeg.exe beside the program, where a teacher install puts the encoder.
        /// </summary>
        internal static string EncoderPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg", "ffmpeg.exe");

        internal sealed class Header
        {
            public long FullLength;
            public long Size;
        }

        /// <summary>
        /// Reads and checks the header and footer as VodFileReader.DoHeader does and leaves the
        /// stream at the first record. A bad file throws with the code's own message.
        /// </summary>
        internal static Header ReadHeader(BinaryReader reader)
        {
            int version;
            try
            {
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                if (RecordingFormat.ReadText(reader) != "LANSALIN_VOD") throw new InvalidDataException();
                version = reader.ReadInt32();
            }
            catch (Exception e)
            {
                throw new InvalidDataException(LANSALIN_ERROR_CODE.NOT_VOD_FILE.Enum2String(), e);
            }
            if (version != 6) throw new InvalidDataException(LANSALIN_ERROR_CODE.VOD_OLD_VERSION.Enum2String());
            try
            {
                RecordingFormat.ReadText(reader);
                RecordingFormat.ReadText(reader);
                reader.ReadInt64();
                var header = new Header { FullLength = reader.ReadInt64(), Size = reader.ReadInt64() };
                if (header.FullLength < 0) throw new InvalidDataException();
                reader.BaseStream.Seek(16L * RecordingFormat.ReadCount(reader, 1000000), SeekOrigin.Current);
                int users = RecordingFormat.ReadCount(reader, 100000);
                for (int i = 0; i < users; i++)
                {
                    reader.ReadUInt32();
                    RecordingFormat.ReadText(reader);
                    reader.ReadByte();
                }
                RecordingFormat.VerifyFooter(reader, reader.BaseStream.Position, header.Size);
                return header;
            }
            catch (Exception e)
            {
                throw new InvalidDataException(LANSALIN_ERROR_CODE.NOT_VOD_FILE.Enum2String(), e);
            }
        }

        /// <summary>
        /// Writes targetFolder\name.mp4 (name (2).mp4 and so on when taken) and returns its path.
        /// The source is only read; a cancelled or failed export leaves no MP4 behind.
        /// </summary>
        internal static string Export(string source, string targetFolder, CancellationToken token, Action<int, string> progress)
        {
            // The chosen folder (My Videos by default) may not exist yet.
            Directory.CreateDirectory(targetFolder);
            string name = Path.GetFileNameWithoutExtension(source), target = Path.Combine(targetFolder, name + ".mp4");
            for (int n = 2; File.Exists(target); n++) target = Path.Combine(targetFolder, name + " (" + n + ").mp4");
            string wave = Path.GetTempFileName();
            try
            {
                using (var reader = new BinaryReader(File.Open(source, FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.UTF8))
                {
                    var header = ReadHeader(reader);
                    long dataStart = reader.BaseStream.Position;
                    progress(0, "오디오 추출");
                    Size size = WriteAudio(reader, header, wave, token);
                    reader.BaseStream.Seek(dataStart, SeekOrigin.Begin);
                    EncodeVideo(reader, header, source, size, wave, target, token, progress);
                }
                return target;
            }
            catch
            {
                try { File.Delete(target); } catch { }
                throw;
            }
            finally
            {
                try { File.Delete(wave); } catch { }
            }
        }

        /// <summary>
        /// The records played in order, without the snapshots that only serve seeking.
        /// </summary>
        static IEnumerable<(long Elapsed, byte[] Frame)> Records(BinaryReader reader, Header header)
        {
            while (reader.BaseStream.Position < header.Size - RecordingFormat.FooterLength)
            {
                var frame = RecordingFormat.ReadRecord(reader, out long elapsed, out bool snapshot);
                if (!snapshot) yield return (elapsed, frame);
            }
        }

        /// <summary>
        /// Mixes every caster's audio (WAVE or Opus) into one 48 kHz 16-bit mono WAV at the records'
        /// times, and returns the first screen size (1280x720 without a screen), made even.
        /// </summary>
        static Size WriteAudio(BinaryReader reader, Header header, string wave, CancellationToken token)
        {
            var size = Size.Empty;
            var ends = new Dictionary<ushort, long>();
            var decoders = new Dictionary<ushort, OpusDecoder>();
            try
            {
                using (var output = new FileStream(wave, FileMode.Create, FileAccess.ReadWrite))
                {
                    output.SetLength(44 + header.FullLength * SamplesPerMs * 2);
                    foreach (var record in Records(reader, header))
                    {
                        token.ThrowIfCancellationRequested();
                        var lsp = LansaLinPacket.FromBytes(record.Frame);
                        if (lsp.TokenId == TOKEN_ID.SCREEN && lsp.ScreenCode == PACKET.SCREEN_CODE.BITMAP_SIZE && size.IsEmpty)
                            size = new Size(Utils.Int16(record.Frame, 9), Utils.Int16(record.Frame, 11));
                        if (lsp.TokenId != TOKEN_ID.AUDIO) continue;
                        var gb = new GetBuffer(record.Frame);
                        gb.Get16u();
                        if ((PACKET.AUDIO_VIDEO_CODE)gb.Get16u() != PACKET.AUDIO_VIDEO_CODE.DATA) continue;
                        var code = (PACKET.AUDIO_DATA_CODE)gb.Get16u();
                        gb.Get64();
                        byte[] pcm = gb.Get(gb.Remain);
                        if (code == PACKET.AUDIO_DATA_CODE.OPUS_48000_16_1)
                        {
                            if (!decoders.ContainsKey(lsp.CasterPos)) decoders[lsp.CasterPos] = OpusDecoder.Create(48000, 1);
                            pcm = decoders[lsp.CasterPos].Decode(pcm);
                        }
                        else if (code != PACKET.AUDIO_DATA_CODE.WAVE_48000_16_1) continue;
                        ends.TryGetValue(lsp.CasterPos, out long end);
                        // A caster's buffers follow each other; a gap in sending becomes silence.
                        long at = Math.Max(end, record.Elapsed * SamplesPerMs);
                        Mix(output, at, pcm);
                        ends[lsp.CasterPos] = at + pcm.Length / 2;
                    }
                    WriteWaveHeader(output);
                }
            }
            finally
            {
                foreach (var decoder in decoders.Values) decoder.Dispose();
            }
            if (size.Width <= 0 || size.Height <= 0) size = new Size(1280, 720);
            return new Size((size.Width + 1) & ~1, (size.Height + 1) & ~1);
        }

        static void Mix(FileStream output, long sample, byte[] pcm)
        {
            var mixed = new byte[pcm.Length & ~1];
            long position = 44 + sample * 2;
            if (position + mixed.Length > output.Length) output.SetLength(position + mixed.Length);
            output.Position = position;
            output.Read(mixed, 0, mixed.Length);
            AudioGain.MixPcm16(mixed, pcm);
            output.Position = position;
            output.Write(mixed, 0, mixed.Length);
        }

        static void WriteWaveHeader(FileStream output)
        {
            int data = (int)(output.Length - 44);
            var writer = new BinaryWriter(output);
            output.Position = 0;
            writer.Write(Encoding.ASCII.GetBytes("RIFF")); writer.Write(36 + data);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); writer.Write(16);
            writer.Write((short)1); writer.Write((short)1); writer.Write(48000); writer.Write(48000 * 2);
            writer.Write((short)2); writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data")); writer.Write(data);
            writer.Flush();
        }

        /// <summary>
        /// Plays the screen and whiteboard records into a UIClient that is never started, takes its
        /// composed screen at each frame time and pipes the frames to ffmpeg as raw BGRA.
        /// </summary>
        static void EncodeVideo(BinaryReader reader, Header header, string source, Size size, string wave, string target,
            CancellationToken token, Action<int, string> progress)
        {
            var start = new ProcessStartInfo(EncoderPath,
                "-hide_banner -loglevel error -y -f rawvideo -pix_fmt bgra -s " + size.Width + "x" + size.Height + " -framerate " + FramesPerSecond +
                " -i - -i \"" + wave + "\" -map 0:v -map 1:a -c:v libx264 -preset veryfast -pix_fmt yuv420p -c:a aac -b:a 128k -movflags +faststart \"" + target + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true, CreateNoWindow = true };
            var errors = new StringBuilder();
            using (var ffmpeg = Process.Start(start))
            using (var client = new UIClient(source))
            using (var canvas = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb))
            {
                ffmpeg.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
                ffmpeg.BeginErrorReadLine();
                try
                {
                    var pixels = new byte[size.Width * size.Height * 4];
                    var records = Records(reader, header).GetEnumerator();
                    bool more = records.MoveNext();
                    long frames = header.FullLength * FramesPerSecond / 1000 + 1;
                    int percent = -1;
                    for (long i = 0; i < frames; i++)
                    {
                        token.ThrowIfCancellationRequested();
                        bool fed = false, screen = false;
                        for (; more && records.Current.Elapsed <= i * 1000 / FramesPerSecond; more = records.MoveNext())
                        {
                            var lsp = LansaLinPacket.FromBytes(records.Current.Frame);
                            // The screen frames VodFileReader replays: size, parts and the start,
                            // refresh and end controls.
                            bool screenFrame = lsp.TokenId == TOKEN_ID.SCREEN && (lsp.ScreenCode != PACKET.SCREEN_CODE.CONTROL
                                || lsp.ScreenControlCode == PACKET.SCREEN_CONTROL_CODE.REFRESH || lsp.ScreenControlCode == PACKET.SCREEN_CONTROL_CODE.START_BITMAP_PART
                                || lsp.ScreenControlCode == PACKET.SCREEN_CONTROL_CODE.END_BITMAP_PART);
                            if (!screenFrame && lsp.TokenId != TOKEN_ID.WHITEBOARD) continue;
                            client.ClientRecv_AudioVideoScreen(lsp.TokenId, records.Current.Frame);
                            fed = true;
                            screen |= screenFrame && lsp.ScreenControlCode == PACKET.SCREEN_CONTROL_CODE.END_BITMAP_PART;
                        }
                        if (fed) Draw(client, screen, canvas, pixels);
                        // A closed pipe means ffmpeg stopped; its exit code and message tell why.
                        try { ffmpeg.StandardInput.BaseStream.Write(pixels, 0, pixels.Length); }
                        catch (IOException) { break; }
                        int now = (int)(i * 100 / frames);
                        if (now != percent) progress(percent = now, "영상 변환");
                    }
                    try { ffmpeg.StandardInput.Close(); } catch (IOException) { }
                    ffmpeg.WaitForExit();
                }
                finally
                {
                    if (!ffmpeg.HasExited) ffmpeg.Kill();
                }
                if (ffmpeg.ExitCode != 0 || !File.Exists(target))
                {
                    string message;
                    lock (errors) message = errors.ToString().Trim();
                    throw new IOException("MP4 변환에 실패했습니다. " + message);
                }
            }
        }

        /// <summary>
        /// Takes the client's composed screen into canvas and pixels. After a complete screen it
        /// waits for the background decode; whiteboard strokes are drawn at once.
        /// </summary>
        static void Draw(UIClient client, bool screen, Bitmap canvas, byte[] pixels)
        {
            if (screen) client.Request2DecodeScreenOut();
            var watch = Stopwatch.StartNew();
            BitmapOutStruct output;
            while ((output = client.GetScreenOut(false)) == null)
            {
                if (!screen || watch.ElapsedMilliseconds > 5000) return;
                Thread.Sleep(5);
            }
            using (var g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.Black);
                var image = output.Bitmap?.ToBitmap();
                if (image != null)
                {
                    // Fits the screen into the frame, keeping its proportions.
                    float scale = Math.Min((float)canvas.Width / image.Width, (float)canvas.Height / image.Height);
                    int w = (int)(image.Width * scale), h = (int)(image.Height * scale);
                    g.DrawImage(image, (canvas.Width - w) / 2, (canvas.Height - h) / 2, w, h);
                }
            }
            output.Bitmap?.Dispose();
            var data = canvas.LockBits(new Rectangle(Point.Empty, canvas.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try { Marshal.Copy(data.Scan0, pixels, 0, pixels.Length); }
            finally { canvas.UnlockBits(data); }
        }
    }
}
