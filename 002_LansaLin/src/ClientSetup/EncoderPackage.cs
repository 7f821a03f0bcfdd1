using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace LansaLin.ClientSetup
{
    /// <summary>
    /// The teacher's encoder, ffmpeg\ffmpeg.exe. The payload carries a 64-bit build; on 32-bit
    /// Windows a 32-bit build is downloaded from GitHub in its place.
    /// </summary>
    static class EncoderPackage
    {
        const string Win32Download =
            "https://github.com/sudo-nautilus/FFmpeg-Builds-Win32/releases/download/latest/ffmpeg-master-latest-win32-gpl.zip";

        internal static void Prepare(string payloadDir, bool is64, Action<string, int> progress)
        {
            var relative = Path.Combine(PayloadSelection.EncoderFolder, "ffmpeg.exe");
            var encoder = Path.Combine(payloadDir, relative);
            if (!is64)
            {
                progress("방송송출 인코더를 내려받는 중", -1);
                var package = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(payloadDir)), "ffmpeg-win32.zip");
                using (var web = new WebClient()) web.DownloadFile(Win32Download, package);
                using (var archive = ZipFile.OpenRead(package))
                {
                    var entry = archive.Entries.FirstOrDefault(item =>
                        item.Name.Equals("ffmpeg.exe", StringComparison.OrdinalIgnoreCase));
                    if (entry == null) throw new IOException("내려받은 인코더 파일이 올바르지 않습니다.");
                    Directory.CreateDirectory(Path.GetDirectoryName(encoder));
                    entry.ExtractToFile(encoder, true);
                }
            }
            if (!File.Exists(encoder)) throw new IOException("방송송출 인코더가 설치 파일에 없습니다.");
            // The manifest must list the encoder, or the next update would not keep the role.
            var manifest = Path.Combine(payloadDir, ClientInstall.Manifest);
            if (!File.ReadAllLines(manifest, Encoding.UTF8).Any(PayloadSelection.IsEncoder))
                File.AppendAllLines(manifest, new[] { relative }, new UTF8Encoding(false));
        }

        /// <summary>
        /// The encoder must be built for this machine: x86, or x64 on a 64-bit system. The machine
        /// field is read from a Windows (PE) image, or from an ELF image where Debian's ffmpeg
        /// stands in for the Windows build.
        /// </summary>
        internal static void VerifyMachine(string ffmpegExe, bool is64)
        {
            int machine = 0;
            using (var reader = new BinaryReader(File.OpenRead(ffmpegExe)))
            {
                var magic = reader.BaseStream.Length > 0x40 ? reader.ReadUInt32() : 0;
                if ((magic & 0xFFFF) == 0x5A4D)
                {
                    reader.BaseStream.Position = 0x3C;
                    reader.BaseStream.Position = reader.ReadInt32();
                    var pe = reader.ReadUInt32() == 0x4550 ? reader.ReadUInt16() : 0;
                    machine = pe == 0x8664 ? 64 : pe == 0x14C ? 32 : 0;
                }
                else if (magic == 0x464C457F)
                {
                    reader.BaseStream.Position = 18;
                    var elf = reader.ReadUInt16();
                    machine = elf == 62 ? 64 : elf == 3 ? 32 : 0;
                }
            }
            if (machine == 0 || (machine == 64 && !is64))
                throw new IOException("이 PC에서 실행할 수 없는 인코더입니다.");
        }
    }
}
