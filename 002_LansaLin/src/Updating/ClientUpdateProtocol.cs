/*
 * Shared paths and checks for a per-user client self-update: install and download-cache folders
 * under local application data, version and package validation, a named-signal identifier, and
 * cleanup of a downloaded installer. ValidateUpgrade and VerifyPackage report failure by throwing
 * InvalidDataException. DeleteDownload instead returns silently when its path checks fail, and
 * swallows IO and access errors.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace LansaLin.Updating
{
    internal static class ClientUpdateProtocol
    {
        internal const string FeedUrl = "https://updates.example/download/client-update.json";
        internal static string InstallDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "LansaLin"); } }
        internal static string CacheDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LansaLin", "Updates"); } }
        internal static string InstalledExe { get { return Path.Combine(InstallDirectory, "LansaLin.exe"); } }
        /// <summary>
        /// Full paths are compared case-insensitively after trailing backslashes are trimmed, so
        /// "C:\App\" and "c:\app" match.
        /// </summary>
        internal static bool SamePath(string left, string right) { return string.Equals(Path.GetFullPath(left).TrimEnd('\\'), Path.GetFullPath(right).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase); }
        internal static void ValidateUpgrade(string incoming, string expected, string current)
        {
            Version actual = ClientUpdateRelease.ParseVersion(incoming);
            // The incoming version must equal the expected one exactly and be strictly newer than
            // the current one; incoming 2.1 with expected 2.1 and current 2.1 throws.
            if (actual != ClientUpdateRelease.ParseVersion(expected) || actual <= ClientUpdateRelease.ParseVersion(current)) throw new InvalidDataException("현재 버전보다 새로운 올바른 설치본이 아닙니다.");
        }
        internal static string SignalName(string directory)
        {
            // The current user's SID and the upper-cased full path are combined, so the same
            // folder gives a different name for each user.
            string context = System.Security.Principal.WindowsIdentity.GetCurrent().User.Value + "|" + Path.GetFullPath(directory).TrimEnd('\\').ToUpperInvariant();
            // The name is 64 hex digits of the SHA-256 hash, in the session-local namespace.
            using (SHA256 hash = SHA256.Create()) return @"Local\LansaLinUpdate-" + BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes(context))).Replace("-", "");
        }
        internal static void VerifyPackage(string path, ClientUpdateRelease release)
        {
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (SHA256 hash = SHA256.Create()) if (stream.Length != release.Size || !string.Equals(BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", ""), release.Sha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("다운로드한 업데이트 파일을 검증하지 못했습니다.");
        }
        internal static void DeleteDownload(string directory)
        {
            string root = Path.GetFullPath(CacheDirectory).TrimEnd('\\') + "\\";
            string full = Path.GetFullPath(directory).TrimEnd('\\');
            // Only a direct child of the cache folder whose name is a 32-digit GUID in "N" format
            // qualifies.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !Guid.TryParseExact(Path.GetFileName(full), "N", out Guid nonce) || !SamePath(Path.GetDirectoryName(full), CacheDirectory)) return;
            // A reparse point on the folder or any ancestor aborts the deletion.
            for (string item = full; item != null; item = Path.GetDirectoryName(item)) if (Directory.Exists(item) && (File.GetAttributes(item) & FileAttributes.ReparsePoint) != 0) return;
            try
            {
                File.Delete(Path.Combine(full, "ltxclsetup.exe"));
                // The folder is removed non-recursively, and only when it is empty.
                if (Directory.Exists(full) && Directory.GetFileSystemEntries(full).Length == 0) Directory.Delete(full, false);
            }
            catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
