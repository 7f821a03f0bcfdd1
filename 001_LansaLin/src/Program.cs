using System;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace LansaLin
{
    static class Program
    {
        /// <summary>
        /// Started by the browser with one launch link ("lansalinv1://join?..." or
        /// "lansalinv1://vod?vod=..."); any other argument ends the program at once.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ClientStartupDiagnostic.Record("main");
            LoggableProgram.UiExceptionRecovery = ClientUiSafety.HandleUiException;
            LoggableProgram.WorkerExceptionReporter = error => ClientUiSafety.Record("CLIENT_UNHANDLED_WORKER", error);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ModernTheme.Enable();

            NameValueCollection link = WebLaunch.Parse(args.Length > 0 ? args[0] : null);
            if (link == null)
            {
                LansaLinException error = new LansaLinException(LANSALIN_ERROR_CODE.WRONG_EXECUTE_ARGUMENT);
                ClientStartupDiagnostic.Failure(error);
                LoggableProgram.TerminateByArgumentError(error, args);
            }
            Config.VodMode = link["vod"] != null;
            LoggableProgram.MainFunction(delegate(string[] arguments)
            {
                Application.Run(new frmMain(arguments) { StartupParameters = link });
            }, args);
        }
    }
}
