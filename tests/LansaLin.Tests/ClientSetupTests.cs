/*
 * Runs ClientSetup.exe and the installed uninstaller as real processes under a throwaway HOME,
 * then checks the files, Mono registry values and desktop shortcut they leave. Each test instance
 * gets its own home folder from the constructor. Start passes that home as HOME, points TMPDIR at
 * its tmp subfolder and drops any XDG_DATA_HOME inherited from the runner, so the install root the
 * assertions expect lies under home/.local/share. Registry reads the values.xml files Mono keeps
 * beneath that home. Processes scans /proc so Dispose can kill anything still running from the
 * folder before deleting it. The interactive test drives the dialogs with xdotool, so it needs an
 * X display.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace LansaLin.Tests
{
    /// <summary>Runs only where the payload can hold a client: the client builds as LansaLin.exe.</summary>
    sealed class SetupFactAttribute : FactAttribute
    {
        /// <summary>
        /// Runs when xUnit builds the attribute for each [SetupFact] test: if LansaLin.exe is not
        /// beside the test assembly, setting Skip makes xUnit report the test as skipped instead of
        /// running it.
        /// </summary>
        public SetupFactAttribute()
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LansaLin.exe")))
                Skip = "the client does not build as LansaLin.exe yet";
        }
    }

    /// <summary>The setup program run as a user would, with HOME pointed at a new folder.</summary>
    public sealed class ClientSetupTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own home folder and
        /// installs are not shared.
        /// </summary>
        readonly string home = Path.Combine(Path.GetTempPath(), "lansalin-setup-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Setup program expected next to the test assembly, beside the LansaLin.exe that SetupFact
        /// checks for.
        /// </summary>
        static readonly string Setup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientSetup.exe");
        /// <summary>
        /// Install folder the assertions expect under the fake home.
        /// </summary>
        string Root => Path.Combine(home, ".local", "share", "Programs", "LansaLin");
        /// <summary>
        /// Desktop link that installs must create and removals must delete.
        /// </summary>
        string Shortcut => Path.Combine(home, "Desktop", "LansaLin.url");

        public ClientSetupTests()
        {
            // Creates home and its tmp subfolder in one call; tmp is the TMPDIR of every started
            // process, which the uninstaller test watches.
            Directory.CreateDirectory(Path.Combine(home, "tmp"));
        }

        public void Dispose()
        {
            // Kills each process whose command line contains the home path, such as a client
            // started by the update test, before the folder is deleted; GetProcessById throws
            // ArgumentException when the process has already ended, and that case is ignored.
            foreach (var pid in Processes(home)) try { Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { }
            Directory.Delete(home, true);
        }

        Process Start(string exe, params string[] args)
        {
            // Each argument is wrapped in double quotes so a path with spaces stays one argument;
            // UseShellExecute must be false for EnvironmentVariables to take effect.
            var start = new ProcessStartInfo(exe, string.Join(" ", args.Select(arg => "\"" + arg + "\""))) { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(home, "tmp");
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            return Process.Start(start);
        }

        int Run(string exe, params string[] args)
        {
            using (var process = Start(exe, args))
            {
                // A hung child fails the test after 60 seconds instead of blocking it; the exit
                // code goes back to the caller to assert.
                Assert.True(process.WaitForExit(60000), exe + " did not end");
                return process.ExitCode;
            }
        }

        /// <summary>
        /// xdotool's search fails when a window closes while it reads the window tree (the progress
        /// box does as the done box opens), so a failed run is tried again.
        /// </summary>
        int Xdotool(params string[] args)
        {
            var code = Run("xdotool", args);
            // At most three runs in all, stopping at the first exit code of 0; the last code is
            // returned.
            for (var attempt = 1; attempt < 3 && code != 0; attempt++) code = Run("xdotool", args);
            return code;
        }

        /// <summary>Ids of the processes whose command line names the path (Linux /proc).</summary>
        static int[] Processes(string path)
        {
            // Each numeric /proc entry is a process, and its cmdline holds the arguments separated
            // by NUL bytes, so Contains finds the path inside any argument. A process that ends
            // between listing and reading makes the read throw an IOException, and it is left out.
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name.All(char.IsDigit))
                .Where(name => { try { return File.ReadAllText("/proc/" + name + "/cmdline").Contains(path); } catch (IOException) { return false; } })
                .Select(int.Parse).ToArray();
        }

        /// <summary>A registry value as Mono keeps it under $HOME/.mono/registry (lower-cased key names).</summary>
        string Registry(string key)
        {
            // For example, the Command key becomes
            // home/.mono/registry/CurrentUser/software/classes/lansalinv1/shell/open/command/values.xml.
            var file = Path.Combine(home, ".mono", "registry", "CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            // Null when the key has no file, which the removal checks expect; the text is
            // HTML-decoded so that quotes stored as entities compare as plain characters.
            return File.Exists(file) ? System.Net.WebUtility.HtmlDecode(File.ReadAllText(file)) : null;
        }

        /// <summary>
        /// Key expected to hold the open command of the lansalinv1 URL scheme.
        /// </summary>
        const string Command = @"Software\Classes\lansalinv1\shell\open\command";
        /// <summary>
        /// Uninstall entry whose values are expected to name the install root.
        /// </summary>
        const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\LansaLinClient";

        /// <summary>
        /// teacher selects whether the ffmpeg encoder must be present or absent; the other four
        /// files, both keys and the shortcut are required for either role.
        /// </summary>
        void AssertInstalled(bool teacher)
        {
            foreach (var file in new[] { "LansaLin.exe", "LansaLin.exe.config", "LansaLin-Uninstall.exe", "LansaLin-installed-files.txt" })
                Assert.True(File.Exists(Path.Combine(Root, file)), file);
            Assert.Equal(teacher, File.Exists(Path.Combine(Root, "ffmpeg", "ffmpeg.exe")));
            // The command must quote the client path and then a quoted %1 placeholder.
            Assert.Contains("\"" + Path.Combine(Root, "LansaLin.exe") + "\" \"%1\"", Registry(Command));
            // The root must be the whole text between > and <, not only the start of a longer
            // path.
            Assert.Contains(">" + Root + "<", Registry(Uninstall));
            Assert.True(File.Exists(Shortcut));
        }

        /// <summary>
        /// The program, uninstaller, keys and shortcut must be gone, while the LansaLin.ini written
        /// by InstallStudentWithSettings must still exist.
        /// </summary>
        void AssertRemovedKeepingSettings()
        {
            Assert.False(File.Exists(Path.Combine(Root, "LansaLin.exe")));
            Assert.False(File.Exists(Path.Combine(Root, "LansaLin-Uninstall.exe")));
            Assert.Null(Registry(Command));
            Assert.Null(Registry(Uninstall));
            Assert.False(File.Exists(Shortcut));
            Assert.True(File.Exists(Path.Combine(Root, "LansaLin.ini")));
        }

        /// <summary>
        /// Quiet student install, then a settings file in the root that the removal tests expect to
        /// survive.
        /// </summary>
        void InstallStudentWithSettings()
        {
            Assert.Equal(0, Run(Setup, "/student", "/quiet"));
            File.WriteAllText(Path.Combine(Root, "LansaLin.ini"), "[user]");
        }

        [SetupFact]
        public void QuietStudentInstall_PlacesClientUrlKeysAndShortcut()
        {
            Assert.Equal(0, Run(Setup, "/student", "/quiet"));
            AssertInstalled(teacher: false);
        }

        [SetupFact]
        public void InteractiveInstall_ChoosingTeacher_PlacesEncoder()
        {
            // Started with no arguments, so setup shows its role dialog.
            using (var setup = Start(Setup))
            {
                // The role dialog: the teacher option, then the install button; then the done box.
                Assert.Equal(0, Xdotool("search", "--sync", "--onlyvisible", "--pid", setup.Id.ToString(), "--name", "^LansaLin ",
                    "sleep", "2", "mousemove", "--window", "%1", "40", "64", "click", "1",
                    "sleep", "1", "mousemove", "--window", "%1", "216", "118", "click", "1"));
                // '^LansaLin$' matches only the bare title, unlike the '^LansaLin ' pattern of the
                // role dialog, so this search waits until the done box is shown.
                Assert.Equal(0, Xdotool("search", "--sync", "--onlyvisible", "--pid", setup.Id.ToString(), "--name", "^LansaLin$",
                    "sleep", "2", "windowfocus", "--sync", "%1", "key", "Return"));
                // A window left on the display by an earlier test can take the focus back before
                // the key lands, so the done box is answered again until the setup ends.
                var watch = Stopwatch.StartNew();
                // Waits in 3-second steps for about 60 seconds at most, pressing Return again each
                // round; the exit codes of these runs are ignored because the box may already be
                // closed.
                while (!setup.WaitForExit(3000) && watch.ElapsedMilliseconds < 60000)
                    Run("xdotool", "search", "--onlyvisible", "--pid", setup.Id.ToString(), "--name", "^LansaLin$",
                        "windowfocus", "--sync", "%1", "key", "Return");
                // WaitForExit(0) only checks: if the loop gave up, the test fails here instead of
                // hanging.
                Assert.True(setup.WaitForExit(0));
                Assert.Equal(0, setup.ExitCode);
            }
            AssertInstalled(teacher: true);
        }

        [SetupFact]
        public void Update_WithTheInstalledVersion_ReplacesFilesAndRestartsClient()
        {
            InstallStudentWithSettings();
            var config = Path.Combine(Root, "LansaLin.exe.config");
            File.WriteAllText(config, "changed");
            // The installed client's own file version, so /update names exactly what is installed.
            var version = FileVersionInfo.GetVersionInfo(Path.Combine(Root, "LansaLin.exe")).FileVersion;
            // The config set to 'changed' must be rewritten by the update, and a process running
            // the installed LansaLin.exe must exist afterwards; Dispose kills it.
            Assert.Equal(0, Run(Setup, "/update=" + version, "/quiet"));
            Assert.NotEqual("changed", File.ReadAllText(config));
            Assert.NotEmpty(Processes(Path.Combine(Root, "LansaLin.exe")));
        }

        [SetupFact]
        public void Update_WithAnotherVersionOrAnExtraArgument_IsRefusedAndTouchesNothing()
        {
            InstallStudentWithSettings();
            var config = Path.Combine(Root, "LansaLin.exe.config");
            File.WriteAllText(config, "changed");
            var version = Version.Parse(FileVersionInfo.GetVersionInfo(Path.Combine(Root, "LansaLin.exe")).FileVersion);
            Assert.Equal(1, Run(Setup, "/update=" + new Version(version.Major, version.Minor, version.Build + 1), "/quiet"));
            // The matching version is refused as well once /teacher is added.
            Assert.Equal(1, Run(Setup, "/update=" + version, "/quiet", "/teacher"));
            // Neither refused run may rewrite the config, add the teacher encoder or start the
            // client.
            Assert.Equal("changed", File.ReadAllText(config));
            Assert.False(File.Exists(Path.Combine(Root, "ffmpeg", "ffmpeg.exe")));
            Assert.Empty(Processes(Path.Combine(Root, "LansaLin.exe")));
        }

        [SetupFact]
        public void InstalledUninstaller_Quiet_RemovesFilesAndKeysKeepsSettings()
        {
            InstallStudentWithSettings();
            Assert.Equal(0, Run(Path.Combine(Root, "LansaLin-Uninstall.exe"), "/quiet"));
            // The installed uninstaller returns at once; its copy in the temp folder does the removal.
            for (var wait = 0; wait < 600 && Processes(Path.Combine(home, "tmp")).Length != 0; wait++)
                System.Threading.Thread.Sleep(100);
            // Checked once no process under the temp folder is left, or after the cap of 600 waits
            // of 100 ms.
            AssertRemovedKeepingSettings();
        }

        [SetupFact]
        public void Remove_OfTheInstallRoot_RemovesFilesAndKeysKeepsSettings()
        {
            InstallStudentWithSettings();
            // Removal run straight from setup with the root and the argument 0, so the check can
            // follow at once without waiting for a temp copy.
            Assert.Equal(0, Run(Setup, "/remove", Root, "0", "/quiet"));
            AssertRemovedKeepingSettings();
        }
    }
}
