/*
 * Installs, updates or removes the LansaLin client for the current Windows user. Main reads the
 * command-line switches and picks one of three paths. The installed uninstaller copies itself to a
 * temporary folder and relaunches with "/remove <root> <pid>". The "/remove" form deletes the
 * installation. Any other run extracts the embedded client.zip payload and installs it. A named
 * mutex lets only one install or removal run at a time. ClientInstall does the file and registry
 * work. It confines every relative path to its root through Child, records installed files in a
 * manifest, and checks files and registry keys for access before deleting or replacing anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LansaLin.ClientSetup
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Switches are read first and then stripped from args, so the later checks see only
            // positional arguments. For example, "/update=3.1.0 /quiet" leaves args empty, which
            // an update run requires.
            var quiet = Array.IndexOf(args, "/quiet") >= 0;
            var destination = "";
            var roleSpecified = args.Contains("/teacher") || args.Contains("/student");
            // Both switches may be given; teacher is then true, because only the presence of
            // "/teacher" is tested.
            var teacher = args.Contains("/teacher");
            // Only the first "/update=" argument supplies the version, but every one of them is
            // removed below.
            var updatingArgument = args.FirstOrDefault(argument =>
                argument.StartsWith("/update=", StringComparison.Ordinal));
            var updating = updatingArgument != null;
            // Substring(8) drops the eight-character "/update=" prefix, so "/update=3.1.0" yields
            // "3.1.0".
            var updateVersion = updating ? updatingArgument.Substring(8) : null;
            args = Array.FindAll(args, argument => !argument.StartsWith("/update=",
                StringComparison.Ordinal));
            args = Array.FindAll(args, argument => argument != "/teacher" &&
                argument != "/student");
            args = Array.FindAll(args, argument => argument != "/quiet");
            // A GUID in "N" format (32 hex digits) gives each run its own scratch folder under the
            // temp path.
            var temporary = Path.Combine(Path.GetTempPath(),
                "LansaLinSetup-" + Guid.NewGuid().ToString("N"));
            // Set only when the installed uninstaller hands off to its temporary copy; the finally
            // block then keeps the folder because the child process is still running from it.
            var keepTemporaryForDeferredSetup = false;
            // True for the uninstaller executable and for the three-argument "/remove" form; used
            // in the update argument check and to choose the error message.
            var uninstalling =
                Path.GetFileName(Application.ExecutablePath).Equals(
                    "LansaLin-Uninstall.exe", StringComparison.OrdinalIgnoreCase) ||
                (args.Length == 3 && args[0] == "/remove");
            // The only folder a "/remove" request may target, and the same folder used as the
            // install destination.
            var installRoot = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "Programs", "LansaLin");
            try
            {
                if (updating)
                {
                    // The version is parsed before any other work. An update run must then have no
                    // positional argument, no role switch, and must not be an uninstall.
                    Updating.ClientUpdateRelease.ParseVersion(updateVersion);
                    if (uninstalling || args.Length != 0 || roleSpecified)
                        throw new IOException("업데이트 실행 인수가 올바르지 않습니다.");
                }
                if (Path.GetFileName(Application.ExecutablePath).Equals(
                    "LansaLin-Uninstall.exe", StringComparison.OrdinalIgnoreCase))
                {
                    // The default button is No; declining returns 1223, the same code a cancelled
                    // run returns.
                    if (!quiet && MessageBox.Show(
                        "LansaLin 클라이언트와 URL 연결·설치 정보를 제거하시겠습니까?\r\n" +
                        "사용자 설정과 녹화 파일은 보존됩니다.", "LansaLin 제거",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        return 1223;
                    Directory.CreateDirectory(temporary);
                    var executable = Path.Combine(temporary, "Remove.exe");
                    // The uninstaller copies itself into a temporary folder and runs from there,
                    // so the installed LansaLin-Uninstall.exe is not locked while the removal
                    // deletes it.
                    File.Copy(Application.ExecutablePath, executable);
                    // True only when running as the uninstaller inside installRoot. This process's
                    // id is then passed so the child waits for this process to exit, and this
                    // process returns 0 at once. From anywhere else, 0 is passed and this process
                    // waits and returns the child's exit code.
                    var installedCopy = string.Equals(Path.GetFullPath(
                        Application.ExecutablePath), Path.Combine(installRoot,
                        "LansaLin-Uninstall.exe"), StringComparison.OrdinalIgnoreCase);
                    keepTemporaryForDeferredSetup = installedCopy;
                    // Builds, for example, "/remove "...\Programs\LansaLin" 4312 /quiet"; the
                    // child strips "/quiet" and is left with exactly three arguments.
                    var start = new ProcessStartInfo(executable, "/remove \"" + installRoot +
                        "\" " + (installedCopy ? Process.GetCurrentProcess().Id : 0) +
                        (quiet ? " /quiet" : ""));
                    start.UseShellExecute = false;
                    using (var process = Process.Start(start))
                    {
                        if (installedCopy) return 0;
                        process.WaitForExit();
                        return process.ExitCode;
                    }
                }
                if (args.Length == 3 && args[0] == "/remove")
                {
                    // The target is normalised and compared without its trailing backslash,
                    // ignoring case, so a request for any other folder fails before anything is
                    // touched.
                    var requested = Path.GetFullPath(args[1]).TrimEnd('\\');
                    if (!string.Equals(requested, installRoot.TrimEnd('\\'),
                        StringComparison.OrdinalIgnoreCase))
                        throw new IOException("제거 대상 경로가 올바르지 않습니다.");
                    // GetProcessById throws ArgumentException when no process has that id, for
                    // instance when the parent already exited; that case is ignored. A non-numeric
                    // id fails in int.Parse and reaches the general handler.
                    if (args[2] != "0")
                    {
                        try
                        {
                            using (var owner = Process.GetProcessById(int.Parse(args[2])))
                                owner.WaitForExit();
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
                // The mutex name lives in the session-local namespace. owned is false when another
                // process already holds it, which fails the run instead of waiting.
                using (var mutex = new Mutex(true, "Local\\LansaLinClientSetup", out var owned))
                {
                    if (!owned) throw new IOException(
                        "다른 LansaLin 설치 또는 제거 작업이 실행 중입니다.");
                    if (args.Length == 3 && args[0] == "/remove")
                    {
                        ClientInstall.Uninstall(args[1], Registry.CurrentUser);
                    }
                    else
                    {
                        destination = Path.Combine(Environment.GetFolderPath(
                            Environment.SpecialFolder.LocalApplicationData), "Programs", "LansaLin");
                        // Without a role switch, quiet and update runs keep the current role:
                        // teacher when ffmpeg\ffmpeg.exe exists in the existing install.
                        if (!roleSpecified && (quiet || updating)) teacher = File.Exists(Path.Combine(destination, "ffmpeg", "ffmpeg.exe"));
                        // Only interactive, non-update runs show the option dialog; a false result
                        // from Select is treated as a cancel.
                        if (!quiet && !updating && !SetupOptions.Select(ref teacher)) return 1223;
                        var update = new UpdateInstallation(destination);
                        try
                        {
                            // The callback shows the Yes/No prompt; the boolean result decides
                            // whether StopClients runs after the payload is ready.
                            bool protocolShutdown = update.ConfirmClientShutdown(updating,
                                quiet, () => MessageBox.Show(
                                "실행 중인 LansaLin을 종료하고 설치를 진행할까요?\r\n" +
                                "진행 중인 강의와 VOD 재생이 종료됩니다.",
                                "LansaLin 설치", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                                == DialogResult.Yes);
                            SetupProgress.Run(quiet, progress =>
                            {
                            // The payload is extracted and verified before any client is stopped
                            // or installed file is touched, so a bad package leaves the current
                            // install as it was.
                            progress("설치 파일 준비 중", -1);
                            Directory.CreateDirectory(temporary);
                            var package = Path.Combine(temporary, "client.zip");
                            // The payload is an embedded resource named "ClientPayload", copied to
                            // client.zip in the scratch folder; a null stream means the resource
                            // is absent.
                            using (var input = Assembly.GetExecutingAssembly()
                                .GetManifestResourceStream("ClientPayload"))
                            using (var output = File.Create(package))
                            {
                                if (input == null) throw new IOException("설치 데이터가 없습니다.");
                                input.CopyTo(output);
                            }
                            var payload = Path.Combine(temporary, "client");
                            // The teacher flag is passed so extraction can select the files for
                            // the chosen role.
                            PayloadSelection.Extract(package, payload, teacher);
                            // On update, the extracted payload must match the requested version
                            // before anything is replaced.
                            if (updating) UpdateInstallation.ValidateVersion(payload, updateVersion);
                            if (teacher)
                            {
                                // Teacher installs prepare the encoder for the OS bitness and then
                                // check that the resulting ffmpeg.exe works on this machine.
                                EncoderPackage.Prepare(payload,
                                    Environment.Is64BitOperatingSystem, progress);
                                EncoderPackage.VerifyMachine(Path.Combine(payload, "ffmpeg", "ffmpeg.exe"),
                                    Environment.Is64BitOperatingSystem);
                            }
                            progress("기존 설치 확인 및 프로그램 교체 · 주소 등록 중", -2);
                            if (protocolShutdown)
                            {
                                progress("실행 중인 LansaLin을 종료하고 있습니다", -2);
                                update.StopClients();
                            }
                            // Installed is set only after Install returns, so an exception leaves
                            // it false.
                            ClientInstall.Install(payload, destination,
                                Registry.CurrentUser);
                            update.Installed = true;
                            DesktopShortcut.Create(destination,
                                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                            progress("설치를 완료했습니다", 100);
                            }, updating);
                            // Restart runs only for updates and only after the progress work
                            // completed without an exception.
                            if (updating) update.Restart();
                        }
                        finally
                        {
                            if (update != null) update.Dispose();
                        }
                    }
                    // The message text depends on whether this run was the "/remove" form.
                    if (!quiet && !updating) MessageBox.Show(args.Length == 3 && args[0] == "/remove"
                        ? "LansaLin 클라이언트와 URL 연결·설치 정보를 제거했습니다.\r\n" +
                        "사용자 설정과 녹화 파일은 보존됩니다."
                        : "LansaLin 설치를 완료했습니다.\r\n바탕화면의 LansaLin 아이콘으로 실행할 수 있습니다.",
                        "LansaLin", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return 0;
            }
            catch (OperationCanceledException)
            {
                // Cancellation maps to 1223, the same code returned when the user declines a
                // prompt.
                return 1223;
            }
            catch (Exception)
            {
                // The error message is chosen by uninstalling first, then updating, then the plain
                // install case.
                if (!quiet) MessageBox.Show(uninstalling
                    ? "제거를 완료하지 못했습니다. LansaLin을 종료하고 다시 실행해 주세요.\r\n" +
                    "설치 폴더와 레지스트리의 변경 권한을 확인해 주세요."
                    : updating
                    ? "업데이트를 완료하지 못했습니다. LansaLin을 다시 실행하거나 최신 설치본으로 다시 설치해 주세요.\r\n" +
                    "다른 LansaLin 창이 실행 중인지와 인터넷 연결을 확인해 주세요."
                    : "설치를 완료하지 못했습니다. LansaLin을 종료하고 다시 실행해 주세요.\r\n" +
                    "설치 폴더의 쓰기 권한과 lansalinv1 주소의 다른 프로그램 등록 여부를 확인해 주세요.\r\n" +
                    "32비트 Windows에서 방송송출자 기능을 설치하려면 인터넷 연결과 GitHub 다운로드 접속이 필요합니다.",
                    "LansaLin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            finally
            {
                // Cleanup errors are swallowed so that a locked leftover file does not replace the
                // return value with an exception.
                if (!keepTemporaryForDeferredSetup && Directory.Exists(temporary))
                {
                    try { Directory.Delete(temporary, true); }
                    catch (IOException)
                    { }
                    catch (UnauthorizedAccessException)
                    { }
                }
            }
        }

    }

    /// <summary>
    /// File and registry operations for installing and removing the client under a given registry
    /// root; Main passes Registry.CurrentUser.
    /// </summary>
    static class ClientInstall
    {
        /// <summary>
        /// A UTF-8 text file with one path per line, relative to its root. It is read from the
        /// payload and written into the destination, where later installs and removal read it.
        /// </summary>
        internal const string Manifest = "LansaLin-installed-files.txt";
        internal const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\LansaLinClient";
        /// <summary>
        /// Owned keys for all three schemes are deleted on install and removal, but only lansalinv1
        /// is written back.
        /// </summary>
        static readonly string[] Schemes = { "lansalin", "exlansalin", "lansalinv1" };

        [DllImport("shell32.dll")]
        static extern void SHChangeNotify(uint eventId, uint flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Resolves relative under root and returns the absolute path. Rooted paths and paths that
        /// escape the root are refused: "..\x.dll" under C:\A\LansaLin resolves to C:\A\x.dll,
        /// which lacks the root prefix, so an IOException follows.
        /// </summary>
        internal static string Child(string root, string relative)
        {
            // The trailing separator makes "C:\A\LansaLinOld" fail the prefix test against
            // "C:\A\LansaLin".
            var fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) +
                Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(fullRoot, relative));
            if (Path.IsPathRooted(relative) || !fullPath.StartsWith(fullRoot,
                StringComparison.OrdinalIgnoreCase)) throw new IOException("설치 파일 경로가 올바르지 않습니다.");
            // Walks from the result up to the drive root, including folders above root. Any
            // existing entry that is a reparse point, such as a junction or symbolic link, fails
            // the call; entries that do not exist are skipped.
            for (var current = fullPath; current != null; current = Path.GetDirectoryName(current))
                if ((Directory.Exists(current) || File.Exists(current)) &&
                    (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                    throw new IOException("연결된 폴더에는 설치하거나 파일을 삭제할 수 없습니다.");
            return fullPath;
        }

        /// <summary>
        /// A scheme counts as ours when its open command launches a file named LansaLin.exe, quoted
        /// or unquoted. Only when no command exists does the key's description decide. A foreign
        /// command therefore wins even if the description matches.
        /// </summary>
        static bool IsOwnedProtocol(RegistryKey root, string scheme)
        {
            using (var key = root.OpenSubKey(@"Software\Classes\" + scheme + @"\shell\open\command"))
            {
                // Reads the key's default value; a missing key or value becomes an empty string.
                var command = key == null ? "" : Convert.ToString(key.GetValue("")) ?? "";
                command = command.Trim();
                // The executable is either the quoted first token, or unquoted text up to the
                // first ".exe" that is followed by whitespace or the end. "\"C:\P\LansaLin.exe\"
                // \"%1\"" gives C:\P\LansaLin.exe and counts as ours. "C:\Program
                // Files\LansaLin.exe %1" also matches, because the lazy part may contain spaces.
                var match = System.Text.RegularExpressions.Regex.Match(command,
                    @"^(?:""(?<exe>[^""]+)""|(?<exe>.+?\.exe))(?=\s|$)",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                    System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                bool ownedCommand = command.Length != 0 && match.Success &&
                    string.Equals(Path.GetFileName(match.Groups["exe"].Value), "LansaLin.exe",
                    StringComparison.OrdinalIgnoreCase);
                if (command.Length != 0) return ownedCommand;
                using (var protocol = root.OpenSubKey(@"Software\Classes\" + scheme))
                    return protocol != null && Convert.ToString(protocol.GetValue("")) ==
                        "URL:LansaLin Protocol";
            }
        }

        /// <summary>
        /// Only LansaLin processes whose executable is destination\LansaLin.exe block the run;
        /// instances started from other folders are ignored.
        /// </summary>
        static void EnsureStopped(string destination)
        {
            // A LansaLin process whose main module cannot be read, for example another user's or a
            // different bitness, is treated as possibly ours, and the install is refused.
            foreach (var process in Process.GetProcessesByName("LansaLin")) using (process)
                try
                {
                    if (string.Equals(process.MainModule.FileName,
                        Path.Combine(destination, "LansaLin.exe"), StringComparison.OrdinalIgnoreCase))
                        throw new IOException("LansaLin을 종료한 뒤 설치를 다시 실행해 주세요.");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    throw new IOException("실행 중인 LansaLin을 종료한 뒤 다시 설치해 주세요.");
                }
        }

        /// <summary>
        /// The manifest lists what a previous install wrote. Without it, a folder containing
        /// LansaLin.exe falls back to known top-level names and all DLLs. A folder without
        /// LansaLin.exe yields an empty list.
        /// </summary>
        static string[] InstalledFiles(string destination)
        {
            var manifest = Child(destination, Manifest);
            // Manifest lines are returned unchecked; each is validated through Child wherever it
            // is later used.
            if (File.Exists(manifest)) return File.ReadAllLines(manifest, Encoding.UTF8);
            if (!File.Exists(Child(destination, "LansaLin.exe"))) return new string[0];
            // The fallback scans only the top level of the folder, so nothing in subfolders is
            // listed.
            return Directory.GetFiles(destination).Where(path =>
                Path.GetExtension(path).Equals(".dll", StringComparison.OrdinalIgnoreCase) ||
                Path.GetFileName(path).Equals("LansaLin.exe", StringComparison.OrdinalIgnoreCase) ||
                Path.GetFileName(path).Equals("LansaLin.exe.config", StringComparison.OrdinalIgnoreCase) ||
                Path.GetFileName(path).Equals("Register-LansaLinProtocol.ps1", StringComparison.OrdinalIgnoreCase) ||
                Path.GetFileName(path).Equals("Install-Client.ps1", StringComparison.OrdinalIgnoreCase))
                .Select(Path.GetFileName).ToArray();
        }

        /// <summary>
        /// Checks before any deletion that each file, plus the manifest, can be replaced. A folder
        /// with the same name fails. An existing file is opened read/write with no sharing, which
        /// throws if another process holds it or it cannot be written. Each parent folder is then
        /// created and receives a probe file.
        /// </summary>
        static void PrepareFiles(string destination, IEnumerable<string> files)
        {
            var parents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Distinct ignores case, so an entry in both the old and new lists is checked once.
            foreach (var file in files.Concat(new[] { Manifest }).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var path = Child(destination, file);
                if (Directory.Exists(path)) throw new IOException("설치 파일과 같은 이름의 폴더가 있습니다.");
                if (File.Exists(path))
                    using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                parents.Add(Path.GetDirectoryName(path));
            }
            foreach (var parent in parents) {
                Directory.CreateDirectory(parent);
                // The GUID makes the probe name unique, and DeleteOnClose removes the probe when
                // the stream closes, so a successful check leaves no file behind.
                var probe = Path.Combine(parent, ".lansalin-write-" + Guid.NewGuid().ToString("N"));
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write,
                    FileShare.None, 1, FileOptions.DeleteOnClose)) { }
            }
        }

        /// <summary>
        /// Opens the key and, recursively, every subkey with the rights that later rewriting and
        /// deletion need, so an access failure surfaces here before anything changes. A missing key
        /// returns quietly.
        /// </summary>
        static void PrepareRegistryTree(RegistryKey registry, string path)
        {
            using (var key = registry.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree,
                System.Security.AccessControl.RegistryRights.QueryValues |
                System.Security.AccessControl.RegistryRights.SetValue |
                System.Security.AccessControl.RegistryRights.CreateSubKey |
                System.Security.AccessControl.RegistryRights.EnumerateSubKeys |
                System.Security.AccessControl.RegistryRights.Notify |
                System.Security.AccessControl.RegistryRights.Delete |
                System.Security.AccessControl.RegistryRights.ReadPermissions))
            {
                if (key == null) return;
                foreach (var child in key.GetSubKeyNames()) PrepareRegistryTree(registry, path + @"\" + child);
            }
        }

        /// <summary>
        /// Validates the payload, checks that no client runs from the destination, probes files and
        /// registry keys, stages the new files, and only then replaces the installation.
        /// </summary>
        internal static void Install(string payload, string destination,
            RegistryKey registry)
        {
            var files = File.ReadAllLines(Path.Combine(payload, Manifest), Encoding.UTF8);
            // Contains is ordinal, so these two names must appear in the manifest with exactly
            // this casing.
            if (!files.Contains("LansaLin.exe") || !files.Contains("LansaLin.exe.config"))
                throw new IOException("클라이언트 설치 파일이 누락되었습니다.");
            var oldFiles = InstalledFiles(destination);
            foreach (var file in files)
            {
                var source = Child(payload, file);
                // The result is discarded; the call only checks that each payload path is also
                // valid under the destination.
                Child(destination, file);
                if (!File.Exists(source)) throw new IOException("클라이언트 설치 파일이 누락되었습니다.");
            }
            EnsureStopped(destination);
            // Old and new file lists are both probed because the old files are deleted and the new
            // ones written.
            PrepareFiles(destination, oldFiles.Concat(files));
            // Only lansalinv1 blocks the install when another program owns it. The other schemes
            // are left alone if foreign and replaced if ours.
            foreach (var scheme in Schemes)
                using (var key = registry.OpenSubKey(@"Software\Classes\" + scheme))
                    if (key != null && !IsOwnedProtocol(registry, scheme) && scheme == "lansalinv1")
                        throw new IOException("lansalinv1 주소가 다른 프로그램에 등록되어 있습니다.");
            // These parent keys are created so they exist before the subtrees beneath them are
            // probed and written.
            using (registry.CreateSubKey(@"Software\Classes")) { }
            using (registry.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall")) { }
            PrepareRegistryTree(registry, UninstallKey);
            // Only owned schemes are probed, since only they are deleted during replacement.
            foreach (var scheme in Schemes)
                if (IsOwnedProtocol(registry, scheme))
                    PrepareRegistryTree(registry, @"Software\Classes\" + scheme);
            // Staging inside the destination keeps the later moves within one folder tree. Dispose
            // removes the stage folder afterwards: only empty subfolders after a successful run,
            // or the remaining copies if replacement failed.
            using (var staged = new StagedPayload(payload, destination, files))
            ReplaceInstallation(staged, destination, files, oldFiles, registry);
        }

        /// <summary>
        /// Holds a full copy of the listed payload files in a uniquely named folder under the
        /// destination until disposed.
        /// </summary>
        sealed class StagedPayload : IDisposable
        {
            internal readonly string DirectoryPath;
            internal StagedPayload(string payload, string destination, string[] files)
            {
                // Building the stage path through Child applies the same reparse-point check to
                // the destination.
                DirectoryPath = Child(destination, ".lansalin-stage-" + Guid.NewGuid().ToString("N"));
                try
                {
                    Directory.CreateDirectory(DirectoryPath);
                    foreach (var file in files)
                    {
                        var staged = Child(DirectoryPath, file);
                        Directory.CreateDirectory(Path.GetDirectoryName(staged));
                        File.Copy(Child(payload, file), staged);
                    }
                }
                catch { Dispose(); throw; }
            }
            public void Dispose()
            {
                if (Directory.Exists(DirectoryPath)) Directory.Delete(DirectoryPath, true);
            }
        }

        static void ReplaceInstallation(StagedPayload staged, string destination,
            string[] files, string[] oldFiles, RegistryKey registry)
        {
            // Owned scheme keys go first, then old files. New files are moved in, then the
            // manifest, scheme key and Uninstall entry are written.
            foreach (var scheme in Schemes)
                if (IsOwnedProtocol(registry, scheme)) registry.DeleteSubKeyTree(@"Software\Classes\" + scheme, false);
            foreach (var file in oldFiles)
            {
                var path = Child(destination, file);
                if (File.Exists(path)) File.Delete(path);
            }
            Directory.CreateDirectory(destination);
            foreach (var file in files)
            {
                var destinationFile = Child(destination, file);
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                // An existing target is deleted first because File.Move throws when the
                // destination file exists.
                if (File.Exists(destinationFile)) File.Delete(destinationFile);
                File.Move(Child(staged.DirectoryPath, file), destinationFile);
            }
            // The manifest is written after all files are in place, in UTF-8 without a byte-order
            // mark; ReadAllLines with UTF8 reads it either way.
            File.WriteAllLines(Child(destination, Manifest), files, new UTF8Encoding(false));
            var executable = Path.Combine(destination, "LansaLin.exe");
            // Only lansalinv1 is recreated; other owned schemes deleted above stay removed.
            using (var key = registry.CreateSubKey(@"Software\Classes\lansalinv1"))
            {
                key.SetValue("", "URL:LansaLin Protocol");
                key.SetValue("URL Protocol", "");
                using (var icon = key.CreateSubKey("DefaultIcon")) icon.SetValue("", "\"" + executable + "\",0");
                using (var application = key.CreateSubKey("Application")) application.SetValue("ApplicationName", "LansaLin");
                using (var shell = key.CreateSubKey("shell")) shell.SetValue("", "open");
                using (var open = key.CreateSubKey(@"shell\open")) open.SetValue("FriendlyAppName", "LansaLin");
                // This quoted command is the form IsOwnedProtocol recognises, so later runs treat
                // this key as owned.
                using (var command = key.CreateSubKey(@"shell\open\command")) command.SetValue("", "\"" + executable + "\" \"%1\"");
            }
            using (var uninstall = registry.CreateSubKey(UninstallKey))
            {
                uninstall.SetValue("DisplayName", "LansaLin 클라이언트");
                // The version comes from the installed executable's file version, falling back to
                // "3.0.0" when that is null.
                uninstall.SetValue("DisplayVersion",
                    System.Diagnostics.FileVersionInfo.GetVersionInfo(executable).FileVersion ?? "3.0.0");
                uninstall.SetValue("Publisher", "LansaLin");
                uninstall.SetValue("InstallLocation", destination);
                uninstall.SetValue("DisplayIcon", executable);
                // The uninstaller path recorded here is the one Main compares with the running
                // path to detect the installed copy.
                uninstall.SetValue("UninstallString",
                    "\"" + Path.Combine(destination, "LansaLin-Uninstall.exe") + "\"");
                uninstall.SetValue("NoModify", 1, RegistryValueKind.DWord);
                uninstall.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            // Notifies the shell after the registry and file changes so it can refresh.
            SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Removes files listed by the manifest or the fallback scan after the same
        /// running-process, file and registry checks that installation performs. The shortcut,
        /// owned scheme keys, files, manifest and Uninstall entry are removed in that order,
        /// followed by empty folders.
        /// </summary>
        internal static void Uninstall(string destination, RegistryKey registry)
        {
            var files = InstalledFiles(destination);
            EnsureStopped(destination);
            PrepareFiles(destination, files);
            // The Uninstall entry is removed only when its InstallLocation equals destination as a
            // case-insensitive string, with no path normalisation.
            bool ownsUninstall;
            using (var key = registry.OpenSubKey(UninstallKey))
                ownsUninstall = key != null && string.Equals(Convert.ToString(
                    key.GetValue("InstallLocation")), destination, StringComparison.OrdinalIgnoreCase);
            if (ownsUninstall) PrepareRegistryTree(registry, UninstallKey);
            var owned = Schemes.Where(scheme => IsOwnedProtocol(registry, scheme)).ToArray();
            foreach (var scheme in owned) PrepareRegistryTree(registry, @"Software\Classes\" + scheme);
            DesktopShortcut.Remove(destination,
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            foreach (var scheme in owned)
                registry.DeleteSubKeyTree(@"Software\Classes\" + scheme, false);
            foreach (var file in files)
            {
                var path = Child(destination, file);
                if (File.Exists(path)) File.Delete(path);
            }
            // File.Delete does not throw for a missing file, so an install without a manifest
            // still gets past this step.
            File.Delete(Child(destination, Manifest));
            if (ownsUninstall) registry.DeleteSubKeyTree(UninstallKey, false);
            // Every folder from each file's parent up to root is collected; "ffmpeg\bin\a.dll"
            // adds root\ffmpeg\bin, root\ffmpeg and root. root is always included.
            var root = Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar);
            var parents = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { root };
            foreach (var file in files)
            {
                var parent = Path.GetDirectoryName(Child(root, file));
                while (parent != null && (parent.Equals(root, StringComparison.OrdinalIgnoreCase) ||
                    parent.StartsWith(root + Path.DirectorySeparatorChar,
                    StringComparison.OrdinalIgnoreCase))) { parents.Add(parent);
                    parent = Path.GetDirectoryName(parent);
                }
            }
            // Longest paths come first so child folders are removed before their parents. A folder
            // is deleted only when empty, and errors are skipped so leftover user files keep their
            // folders.
            foreach (var parent in parents.OrderByDescending(path => path.Length))
                try
                {
                    if (Directory.Exists(parent) && !Directory.EnumerateFileSystemEntries(parent).Any())
                        Directory.Delete(parent, false);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            // Same shell notification as at the end of installation.
            SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
