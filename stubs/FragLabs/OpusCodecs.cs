// Stand-in for the FragLabs Opus wrapper: the calls the client makes, handed on to Concentus (Opus in C#).
using System;
using System.IO;
using Concentus;
using Concentus.Enums;

namespace FragLabs.Audio.Codecs
{
    /// <summary>
    /// Encodes 16-bit little-endian PCM. A buffer may be longer than one Opus frame (the client
    /// sends 50 ms), so it is cut into frames of equal length and each frame is written with a
    /// 2-byte length in front; OpusDecoder.Decode reads the same layout back.
    /// </summary>
    public sealed class OpusEncoder : IDisposable
    {
        private IOpusEncoder myEncoder;
        private readonly int myChannels;
        private readonly int mySampleRate;

        private OpusEncoder(int sampleRate, int channels, OpusApplication application)
        {
            myEncoder = OpusCodecFactory.CreateEncoder(sampleRate, channels, application, null);
            mySampleRate = sampleRate;
            myChannels = channels;
        }

        public static OpusEncoder CreateBroadcast(int sampleRate, int channels)
        {
            return new OpusEncoder(sampleRate, channels, OpusApplication.OPUS_APPLICATION_AUDIO);
        }

        public byte[] Encode(byte[] pcm)
        {
            if (myEncoder == null)
                throw new ObjectDisposedException(nameof(OpusEncoder));
            short[] samples = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, samples, 0, samples.Length * 2);

            int perChannel = samples.Length / myChannels;
            int frame = FrameSize(perChannel);
            int frames = (perChannel + frame - 1) / frame;
            // A tail shorter than a frame is padded with silence.
            Array.Resize(ref samples, frames * frame * myChannels);

            var output = new MemoryStream();
            byte[] packet = new byte[4000];
            for (int i = 0; i < frames; i++)
            {
                int len = myEncoder.Encode(new ReadOnlySpan<short>(samples, i * frame * myChannels, frame * myChannels), frame, packet, packet.Length);
                output.WriteByte((byte)len);
                output.WriteByte((byte)(len >> 8));
                output.Write(packet, 0, len);
            }
            return output.ToArray();
        }

        /// <summary>
        /// The longest Opus frame (20, 10, 5 or 2.5 ms) that divides the buffer; 2.5 ms otherwise.
        /// </summary>
        private int FrameSize(int perChannel)
        {
            foreach (int ms10 in new[] { 200, 100, 50 })
            {
                int size = mySampleRate * ms10 / 10000;
                if (perChannel % size == 0)
                    return size;
            }
            return mySampleRate / 400;
        }

        public void Dispose()
        {
            (myEncoder as IDisposable)?.Dispose();
            myEncoder = null;
        }
    }

    public sealed class OpusDecoder : IDisposable
    {
        private IOpusDecoder myDecoder;
        private readonly int myChannels;

        private OpusDecoder(int sampleRate, int channels)
        {
            myDecoder = OpusCodecFactory.CreateDecoder(sampleRate, channels, null);
            myChannels = channels;
        }

        public static OpusDecoder Create(int sampleRate, int channels)
        {
            return new OpusDecoder(sampleRate, channels);
        }

        /// <summary>
        /// Returns 16-bit little-endian PCM of every frame that OpusEncoder.Encode put in the buffer.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            if (myDecoder == null)
                throw new ObjectDisposedException(nameof(OpusDecoder));
            const int MaxFrame = 5760;
            short[] pcm = new short[MaxFrame * myChannels];
            var output = new MemoryStream();
            int pos = 0;
            while (pos + 2 <= data.Length)
            {
                int len = data[pos] | (data[pos + 1] << 8);
                pos += 2;
                if (len == 0 || pos + len > data.Length)
                    throw new InvalidDataException("Opus frame length runs past the packet.");
                int samples = myDecoder.Decode(new ReadOnlySpan<byte>(data, pos, len), pcm, MaxFrame, false);
                pos += len;
                byte[] bytes = new byte[samples * myChannels * 2];
                Buffer.BlockCopy(pcm, 0, bytes, 0, bytes.Length);
                output.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }

        public void Dispose()
        {
            (myDecoder as IDisposable)?.Dispose();
            myDecoder = null;
        }
    }
}
