/*
 * Holds the fixed per-user install and download-cache folders under local application data, plus
 * the checks an update must pass. A release must carry the expected version and be newer than the
 * current one, and its package must match the release's size and SHA-256. SignalName builds a
 * per-user, per-folder object name, and DeleteDownload removes a cached installer only from a
 * GUID-named folder inside the cache.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace LansaLin.Updating {
    static class ClientUpdateProtocol {
        internal const string FeedUrl = "https://updates.example/download/client-update.json";
        internal static string InstallDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "LansaLin"); } }
        internal static string CacheDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LansaLin", "Updates"); } }
        internal static string InstalledExe { get { return Path.Combine(InstallDirectory, "LansaLin.exe"); } }
        /// <summary>
        /// Full paths are compared ignoring case and a trailing separator, so "C:\Apps\" and
        /// "c:\apps" count as the same path.
        /// </summary>
        internal static bool SamePath(string left, string right) { return string.Equals(Path.GetFullPath(left).TrimEnd(Path.DirectorySeparatorChar),Path.GetFullPath(right).TrimEnd(Path.DirectorySeparatorChar),StringComparison.OrdinalIgnoreCase); }
        internal static void ValidateUpgrade(string incoming, string expected, string current) {
            Version next=ClientUpdateRelease.ParseVersion(incoming);
            if(next!=ClientUpdateRelease.ParseVersion(expected) || next<=ClientUpdateRelease.ParseVersion(current))throw new InvalidDataException("현재 버전보다 새로운 올바른 설치본이 아닙니다.");
        }
        internal static string SignalName(string directory) {
            // The current user's SID joined with the upper-cased full folder path gives one name
            // per user and folder, and the "Local\" prefix puts that name in the session
            // namespace.
            string message=WindowsIdentity.GetCurrent().User.Value+"|"+Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar).ToUpperInvariant();
            using(SHA256 sha=SHA256.Create()) return "Local\\LansaLinUpdate-"+BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(message))).Replace("-","");
        }
        internal static void VerifyPackage(string path, ClientUpdateRelease release){
            using(FileStream file=File.Open(path,FileMode.Open,FileAccess.Read,FileShare.Read))
            using(SHA256 sha=SHA256.Create()){
                // The length is checked before the hash, and the hex digest is compared ignoring
                // case.
                if(file.Length!=release.Size||!string.Equals(BitConverter.ToString(sha.ComputeHash(file)).Replace("-",""),release.Sha256,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("다운로드한 업데이트 파일을 검증하지 못했습니다.");
            }
        }
        internal static void DeleteDownload(string directory) {
            string root=Path.GetFullPath(CacheDirectory).TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar;
            string target=Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar);
            Guid id;
            // A folder is only touched when its name parses as a 32-digit "N" GUID and its parent
            // is the cache folder itself.
            if(!target.StartsWith(root,StringComparison.OrdinalIgnoreCase)||!Guid.TryParseExact(Path.GetFileName(target),"N",out id)||!SamePath(Path.GetDirectoryName(target),CacheDirectory))return;
            for(string item=target;item!=null;item=Path.GetDirectoryName(item))
                if(Directory.Exists(item)&&(File.GetAttributes(item)&FileAttributes.ReparsePoint)!=0)return;
            try{
                // Only the installer file is deleted, and the folder only when it is then empty;
                // I/O and access errors are ignored.
                File.Delete(Path.Combine(target,"ltxclsetup.exe"));
                if(Directory.Exists(target)&&Directory.GetFileSystemEntries(target).Length==0)Directory.Delete(target,false);
            }catch(IOException){}catch(UnauthorizedAccessException){}
        }
    }
}
