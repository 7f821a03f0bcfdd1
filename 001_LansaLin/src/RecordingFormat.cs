using System;
using System.IO;
using System.Text;
using LansaLin.Sock;

namespace LansaLin
{
    /// <summary>
    /// Field encodings of a recording (*.lansalin), shared by everything that reads or writes one.
    /// Header numbers are little-endian (BinaryReader); each record is i64 elapsed ms, u8 snapshot
    /// flag, then one whole frame [token][big-endian i32 length][payload] as on the wire. The file
    /// ends with a 20-byte footer: FooterMagic, i64 data start, i64 file size.
    /// </summary>
    internal static class RecordingFormat
    {
        internal const string Signature = "LANSALIN_VOD";
        internal const int Version = 6;
        internal const int FooterLength = 20;
        static readonly byte[] FooterMagic = Encoding.ASCII.GetBytes("LVND");

        /// <summary>
        /// Length-prefixed UTF-8 (BinaryWriter.Write(string)).
        /// </summary>
        public static string ReadText(BinaryReader reader)
        {
            return reader.ReadString();
        }

        public static void WriteText(BinaryWriter writer, string text)
        {
            writer.Write(text ?? string.Empty);
        }

        /// <summary>
        /// An i32 count; a negative one or one above max means a damaged header.
        /// </summary>
        public static int ReadCount(BinaryReader reader, int max)
        {
            int count = reader.ReadInt32();
            if (count < 0 || count > max) throw new InvalidDataException("Invalid recording count.");
            return count;
        }

        public static void WriteCount(BinaryWriter writer, int count)
        {
            writer.Write(count);
        }

        /// <summary>
        /// Reads one record and returns its frame, token included. The frame length obeys the
        /// wire's limits for its token.
        /// </summary>
        public static byte[] ReadRecord(BinaryReader reader, out long elapsedMs, out bool snapshot)
        {
            elapsedMs = reader.ReadInt64();
            snapshot = reader.ReadByte() != 0;
            byte[] head = ReadExactly(reader, 5);
            int length = Utils.Int32(head, 1);
            if (!MultiSocket<ClientSendQueue>.IsValidPayloadLength((TOKEN_ID)head[0], length)) throw new InvalidDataException("Invalid recording record.");
            byte[] frame = new byte[5 + length];
            Array.Copy(head, frame, 5);
            Array.Copy(ReadExactly(reader, length), 0, frame, 5, length);
            return frame;
        }

        public static void WriteRecord(BinaryWriter writer, long elapsedMs, bool snapshot, byte[] frame)
        {
            writer.Write(elapsedMs);
            writer.Write(snapshot);
            writer.Write(frame);
        }

        /// <summary>
        /// Checks the footer at size - 20 against the header's data start and size, then leaves
        /// the stream at the data start, where playback begins.
        /// </summary>
        public static void VerifyFooter(BinaryReader reader, long dataStart, long size)
        {
            if (size - FooterLength < dataStart) throw new InvalidDataException("Recording too short.");
            reader.BaseStream.Seek(size - FooterLength, SeekOrigin.Begin);
            byte[] magic = ReadExactly(reader, FooterMagic.Length);
            long footerStart = reader.ReadInt64();
            long footerSize = reader.ReadInt64();
            for (int i = 0; i < magic.Length; i++)
            {
                if (magic[i] != FooterMagic[i]) throw new InvalidDataException("Invalid recording footer.");
            }
            if (footerStart != dataStart || footerSize != size) throw new InvalidDataException("Invalid recording footer.");
            reader.BaseStream.Seek(dataStart, SeekOrigin.Begin);
        }

        /// <summary>
        /// Writes the footer at the writer's position, which becomes size - 20.
        /// </summary>
        public static void WriteFooter(BinaryWriter writer, long dataStart)
        {
            writer.Write(FooterMagic);
            writer.Write(dataStart);
            writer.Write(writer.BaseStream.Position + 8);
        }

        static byte[] ReadExactly(BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count) throw new EndOfStreamException();
            return bytes;
        }
    }
}
