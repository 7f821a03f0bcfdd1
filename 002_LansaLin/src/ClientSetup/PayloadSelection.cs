using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace LansaLin.ClientSetup
{
    /// <summary>
    /// Unpacks the client payload. A student gets no encoder: the entries under ffmpeg\ are left out
    /// of the files and of the manifest.
    /// </summary>
    static class PayloadSelection
    {
        internal const string EncoderFolder = "ffmpeg";

        internal static bool IsEncoder(string relative)
        {
            return relative.Replace('\\', '/').StartsWith(EncoderFolder + "/", StringComparison.OrdinalIgnoreCase);
        }

        internal static void Extract(string zip, string dir, bool teacher)
        {
            Directory.CreateDirectory(dir);
            using (var archive = ZipFile.OpenRead(zip))
                foreach (var entry in archive.Entries)
                {
                    if (entry.Name.Length == 0 || (!teacher && IsEncoder(entry.FullName))) continue;
                    // Child refuses a name that would land outside the payload folder.
                    var target = ClientInstall.Child(dir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target);
                }
            if (teacher) return;
            var manifest = Path.Combine(dir, ClientInstall.Manifest);
            File.WriteAllLines(manifest, File.ReadAllLines(manifest, Encoding.UTF8)
                .Where(file => !IsEncoder(file)), new UTF8Encoding(false));
        }
    }
}
