using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LansaLin.ClientSetup
{
    /// <summary>
    /// The running clients of one install root: found before the install, stopped once the payload
    /// is ready, and the installed client started again after an update.
    /// </summary>
    sealed class UpdateInstallation : IDisposable
    {
        readonly string root;
        Process[] clients = new Process[0];

        internal UpdateInstallation(string root)
        {
            this.root = root;
        }

        /// <summary>Set once ClientInstall.Install has returned; Restart starts nothing before.</summary>
        internal bool Installed { get; set; }

        string Executable => Path.Combine(root, "LansaLin.exe");

        /// <summary>
        /// Finds the LansaLin processes started from this root. With none there is nothing to stop.
        /// An update (the client leaves for it itself) and a quiet run stop them without asking; an
        /// interactive install asks, and a refusal cancels the setup.
        /// </summary>
        internal bool ConfirmClientShutdown(bool updating, bool quiet, Func<bool> ask)
        {
            clients = Process.GetProcessesByName("LansaLin").Where(process =>
            {
                try
                {
                    if (string.Equals(process.MainModule.FileName, Executable,
                        StringComparison.OrdinalIgnoreCase)) return true;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                process.Dispose();
                return false;
            }).ToArray();
            if (clients.Length == 0) return false;
            if (updating || quiet || ask()) return true;
            throw new OperationCanceledException();
        }

        /// <summary>Asks each client to close its main window, and ends it when it does not.</summary>
        internal void StopClients()
        {
            foreach (var client in clients)
            {
                if (client.HasExited) continue;
                client.CloseMainWindow();
                if (!client.WaitForExit(10000)) client.Kill();
                client.WaitForExit();
            }
        }

        internal void Restart()
        {
            if (!Installed) return;
            using (Process.Start(new ProcessStartInfo(Executable)
                { UseShellExecute = false, WorkingDirectory = root })) { }
        }

        /// <summary>The payload's LansaLin.exe must carry exactly the version the update asked for.</summary>
        internal static void ValidateVersion(string payloadDir, string version)
        {
            var executable = Path.Combine(payloadDir, "LansaLin.exe");
            var actual = File.Exists(executable) ? FileVersionInfo.GetVersionInfo(executable).FileVersion : null;
            if (actual == null || Updating.ClientUpdateRelease.ParseVersion(actual) !=
                Updating.ClientUpdateRelease.ParseVersion(version))
                throw new InvalidDataException("설치 파일의 버전이 요청한 업데이트 버전과 다릅니다.");
        }

        public void Dispose()
        {
            foreach (var client in clients) client.Dispose();
            clients = new Process[0];
        }
    }
}
