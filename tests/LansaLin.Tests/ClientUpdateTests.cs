/*
 * Runs the main window's update check against a small HTTPS server on loopback, then checks the
 * message boxes the user would see and whether the client leaves to start the installer. The
 * constructor creates a temporary work folder, makes a one-day self-signed certificate with
 * openssl, accepts only that certificate process-wide and starts Serve on a free port. Each test
 * compiles a tiny installer with a chosen file version and publishes it with a JSON feed into the
 * files dictionary that Serve answers from. It then calls CheckNowOnMainWindow, which runs the
 * form on its own STA thread and clicks away every message box. Dispose stops the listener, clears
 * the callback and deletes the folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LansaLin.Updating;
using Xunit;

namespace LansaLin.Tests
{
    /// <summary>
    /// The logo menu's update check (ClientUpdates.CheckNow on the main window) against a feed
    /// served over HTTPS on loopback; its certificate is trusted for the test's run only.
    /// </summary>
    public class ClientUpdateTests : IDisposable
    {
        readonly string work = Path.Combine(Path.GetTempPath(), "lansalin-update-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Port 0 lets the system pick a free port; Publish and the feed URL read it back from
        /// LocalEndpoint after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Request path mapped to response body; Publish fills it and Serve reads it from pool
        /// threads.
        /// </summary>
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        X509Certificate2 certificate;

        public ClientUpdateTests()
        {
            Directory.CreateDirectory(work);
            certificate = MakeCertificate();
            // Process-wide: while this is set, every HTTPS request in the test process accepts
            // only a certificate whose hash equals this certificate's thumbprint; Dispose sets it
            // back to null.
            ServicePointManager.ServerCertificateValidationCallback =
                (sender, cert, chain, errors) => cert != null && cert.GetCertHashString() == certificate.Thumbprint;
            listener.Start();
            // Background accept loop; it ends when Stop makes the pending accept throw.
            Task.Run(Serve);
        }

        [Fact]
        public void NewerVersionIsDownloadedVerifiedAndStarted()
        {
            // 3.0.5 is above the 3.0.4 that SameVersionSaysUpToDate treats as current, and the
            // feed carries the correct hash, so the offer should lead to download, verification
            // and start.
            byte[] installer = MakeInstaller("3.0.5");
            Publish("3.0.5", installer, Sha256(installer));
            var boxes = CheckNowOnMainWindow(out bool exited);
            Assert.Contains(boxes, text => text.Contains("3.0.5"));
            // exited is true when the main window went away during the check; the box texts become
            // the failure message.
            Assert.True(exited, string.Join(" | ", boxes));
            string started = Path.Combine(work, "started.txt");
            // The stand-in installer makes the file before it writes the arguments into it.
            Assert.True(WaitFor(() => File.Exists(started) && File.ReadAllText(started).Length != 0));
            // The started installer must have received exactly /update= with the offered version.
            Assert.Equal("/update=3.0.5", File.ReadAllText(started).Trim());
        }

        [Fact]
        public void SameVersionSaysUpToDate()
        {
            byte[] installer = MakeInstaller("3.0.4");
            Publish("3.0.4", installer, Sha256(installer));
            var boxes = CheckNowOnMainWindow(out bool exited);
            // Only the up-to-date box may appear, and the window must stay open.
            Assert.Single(boxes);
            Assert.Contains("최신 버전", boxes[0]);
            Assert.False(exited);
        }

        [Fact]
        public void WrongChecksumIsRefusedAndTheDownloadDeleted()
        {
            byte[] installer = MakeInstaller("3.0.5");
            Publish("3.0.5", installer, new string('0', 64));
            // Snapshot of the download cache folders, to show that the rejected download leaves no
            // new folder behind.
            var before = Downloads();
            var boxes = CheckNowOnMainWindow(out bool exited);
            // The verification failure text must be the last box shown.
            Assert.Equal("다운로드한 업데이트 파일을 검증하지 못했습니다.", boxes.Last());
            Assert.False(exited);
            Assert.Equal(before, Downloads());
            Assert.False(File.Exists(Path.Combine(work, "started.txt")));
        }

        static string[] Downloads()
        {
            // A missing cache folder counts as no downloads, so the comparison works before any
            // download has happened.
            return Directory.Exists(ClientUpdateProtocol.CacheDirectory) ? Directory.GetDirectories(ClientUpdateProtocol.CacheDirectory) : new string[0];
        }

        /// <summary>
        /// Opens the main window as Program does, calls the update check as its menu item does,
        /// answers every message box with its first button (OK or Yes) and returns their texts.
        /// </summary>
        List<string> CheckNowOnMainWindow(out bool exited)
        {
            // Written on the UI thread and read only after Join returns.
            var boxes = new List<string>();
            bool left = false;
            Exception failure = null;
            // The form runs on its own STA thread with its own message loop, as WinForms windows
            // require.
            var thread = new Thread(() =>
            {
                try
                {
                    // Points the feed setting at this test's loopback server and port.
                    Config.Set("UpdateFeedUrl", "https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/feed.json");
                    var main = new frmMain(new string[0]);
                    // A WinForms timer ticks on the UI thread, so it still fires while the check
                    // sits in a modal message box's loop.
                    var answer = new System.Windows.Forms.Timer { Interval = 100 };
                    answer.Tick += delegate
                    {
                        foreach (var box in Application.OpenForms.OfType<frmMsgbox>().ToList())
                        {
                            // Records every label named lblMsg, joined by newlines, then presses
                            // btnOk.
                            boxes.Add(string.Join("\n", box.Controls.Find("lblMsg", true).Select(c => c.Text)));
                            ((Button)box.Controls.Find("btnOk", true)[0]).PerformClick();
                        }
                    };
                    answer.Start();
                    // Runs the check once the window is shown, inside the message loop that
                    // Application.Run starts.
                    main.Shown += delegate
                    {
                        // An exception is recorded as a box text starting with EXC so it shows up
                        // in the assertions.
                        try { ClientUpdates.CheckNow(main); } catch (Exception e) { boxes.Add("EXC " + e); }
                        // Counts as left when the window was disposed or is no longer among the
                        // open forms, which the tests read as the client exiting for the update.
                        left = main.IsDisposed || !Application.OpenForms.OfType<frmMain>().Any();
                        // Closing the window ends Application.Run when the check did not already
                        // leave.
                        if (!left) main.Close();
                    };
                    Application.Run(main);
                    answer.Dispose();
                    // Application.Exit (the update path) leaves the window undisposed under Mono,
                    // and its X window would stay on the display for later tests.
                    main.Dispose();
                }
                catch (Exception e) { failure = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Up to 60 seconds for the window thread; an exception caught on it fails the test
            // through the null check.
            Assert.True(thread.Join(60000));
            Assert.Null(failure);
            exited = left;
            return boxes;
        }

        /// <summary>
        /// Builds the feed JSON by hand: version, checksum, installer URL on the same port, byte
        /// size and notes; both entries replace any earlier ones.
        /// </summary>
        void Publish(string version, byte[] installer, string sha256)
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            files["/ltxclsetup.exe"] = installer;
            files["/feed.json"] = Encoding.UTF8.GetBytes("{\"version\":\"" + version + "\",\"sha256\":\"" + sha256 +
                "\",\"url\":\"https://127.0.0.1:" + port + "/ltxclsetup.exe\",\"size\":" + installer.Length + ",\"notes\":\"test\"}");
        }

        static string Sha256(byte[] data)
        {
            // Uppercase hex without dashes, for example bytes 0A 1B give 0A1B.
            using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        /// <summary>A stand-in installer of the given file version that writes its arguments down.</summary>
        byte[] MakeInstaller(string version)
        {
            string exe = Path.Combine(work, "setup-" + version + ".exe");
            // The generated program carries the given AssemblyFileVersion and, when run, writes
            // its arguments joined by spaces to started.txt in the work folder.
            string source = "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")]\n" +
                "class P { static void Main(string[] a) { System.IO.File.WriteAllText(@\"" + Path.Combine(work, "started.txt") + "\", string.Join(\" \", a)); } }";
            using (var compiler = CodeDomProvider.CreateProvider("CSharp"))
            {
                // Compiled to an executable on disk; its bytes become the download body.
                var result = compiler.CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, source);
                Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
            }
            return File.ReadAllBytes(exe);
        }

        X509Certificate2 MakeCertificate()
        {
            string key = Path.Combine(work, "key.pem"), cert = Path.Combine(work, "cert.pem"), pfx = Path.Combine(work, "cert.pfx");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout " + key + " -out " + cert);
            // Packs key and certificate into a PFX with SHA1 and 3DES protection and the password
            // test that the next line supplies.
            Run("openssl", "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:test -inkey " + key + " -in " + cert + " -out " + pfx);
            return new X509Certificate2(pfx, "test");
        }

        static void Run(string file, string arguments)
        {
            // Standard error is redirected and read to the end before waiting, so openssl cannot
            // block on a full pipe; a non-zero exit fails the test.
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                // Stop makes the pending accept throw, which ends the loop.
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                // Each connection gets its own task so the loop goes straight back to accepting.
                _ = Task.Run(() =>
                {
                    using (client)
                    using (var ssl = new SslStream(client.GetStream()))
                    {
                        ssl.AuthenticateAsServer(certificate);
                        var reader = new StreamReader(ssl, Encoding.ASCII);
                        // Path from the request line, for example 'GET /feed.json HTTP/1.1' gives
                        // /feed.json; the headers are then read and dropped up to the blank line.
                        string path = reader.ReadLine().Split(' ')[1];
                        while (reader.ReadLine().Length > 0) { }
                        byte[] body;
                        bool found = files.TryGetValue(path, out body);
                        // An unknown path gets a 404 with an empty body.
                        body = body ?? new byte[0];
                        // The exact Content-Length and Connection: close let the client read one
                        // response; disposing the stream then closes the connection.
                        byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                            "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        ssl.Write(head);
                        ssl.Write(body);
                    }
                });
            }
        }

        /// <summary>
        /// Polls every 50 ms for up to 20 seconds and returns the result of one last check.
        /// </summary>
        static bool WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 20000) Thread.Sleep(50);
            return done();
        }

        public void Dispose()
        {
            listener.Stop();
            ServicePointManager.ServerCertificateValidationCallback = null;
            // A folder that cannot be deleted is left behind instead of failing the test.
            try { Directory.Delete(work, true); } catch (IOException) { }
        }
    }
}
