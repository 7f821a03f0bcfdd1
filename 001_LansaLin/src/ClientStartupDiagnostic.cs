/*
 * Writes timestamped startup stages and exception details to a log file under the user's local
 * application data, one file per process, and shows a native error box when startup fails. Record
 * is the only path that writes to disk. RecordException formats an exception chain with
 * FormatException and passes the text to Record. Failure records the chain under
 * "startup-failure", then shows the dialog. Each write step catches its own errors, so logging
 * never interrupts launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LansaLin {
    internal static class ClientStartupDiagnostic {
        /// <summary>
        /// Bound directly to the wide-character user32 entry point; ExactSpelling stops the runtime
        /// from probing for other export names.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int MessageBoxW(IntPtr owner, string message, string title, uint type);

        /// <summary>
        /// Each call appends one entry of the form "&lt;UTC timestamp in round-trip "o" format&gt;
        /// &lt;stage&gt;" to startup-&lt;pid&gt;.log. A stage built by FormatException contains
        /// line breaks, so a single entry can span many lines. CreateDirectory does nothing when
        /// the folder already exists, and UTF8Encoding(false) writes no byte-order mark.
        /// </summary>
        internal static void Record(string stage) {
            try {
                string directory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "LansaLin", "diagnostics");
                Directory.CreateDirectory(directory);
                string file = Path.Combine(directory, "startup-" + Process.GetCurrentProcess().Id + ".log");
                File.AppendAllText(file, DateTime.UtcNow.ToString("o") + " " + stage + Environment.NewLine, new UTF8Encoding(false));
            } catch {
                // Recording may not change class behavior or disturb launch.
            }
        }

        /// <summary>
        /// Records the failure before showing the modal box, so the log entry exists even if the
        /// dialog blocks or fails. The box has no owner window, uses the error-icon flag, and shows
        /// HResult as eight hex digits; for example, -2147024894 is shown as 80070002.
        /// </summary>
        internal static void Failure(Exception error) {
            RecordException("startup-failure", error);
            const uint errorIcon = 0x00000010;
            MessageBoxW(IntPtr.Zero, "LansaLin을 시작하지 못했습니다.\n웹에서 다시 입장해 주세요.\n" +
                "오류 코드: " + error.HResult.ToString("X8"), "LansaLin 실행 오류", errorIcon);
        }

        /// <summary>
        /// This outer guard covers FormatException, which runs before Record's own try block.
        /// </summary>
        internal static void RecordException(string category, Exception error) {
            try {
                Record(FormatException(category, error));
            } catch {
                // Recording may not change class behavior or disturb launch.
            }
        }

        /// <summary>
        /// Follows at most eight exceptions along the InnerException chain (depths 0 to 7). Each
        /// one gets an "exception[n]=Type hresult=XXXXXXXX" line, plus native_error for
        /// Win32Exception, followed by one "at Type.Method" line per stack frame. File and line
        /// numbers are never captured. For an AggregateException, only its InnerException, the
        /// first inner exception, is followed.
        /// </summary>
        private static string FormatException(string category, Exception error) {
            StringBuilder builder = new StringBuilder(category);
            for (int depth = 0; error != null && depth < 8; depth++, error = error.InnerException) {
                builder.AppendLine().Append("exception[").Append(depth).Append("]=")
                    .Append(error.GetType().FullName).Append(" hresult=").Append(error.HResult.ToString("X8"));
                if (error is System.ComponentModel.Win32Exception native) {
                    builder.Append(" native_error=").Append(native.NativeErrorCode);
                }
                // GetFrames can return null for an exception that has no trace, so an empty array
                // replaces it.
                StackFrame[] frames = new StackTrace(error, false).GetFrames() ?? new StackFrame[0];
                foreach (StackFrame frame in frames) {
                    System.Reflection.MethodBase method = frame.GetMethod();
                    if (method == null) {
                        continue;
                    }
                    // A method with no declaring type is printed by its bare name.
                    string type = method.DeclaringType == null ? "" : method.DeclaringType.FullName + ".";
                    builder.AppendLine().Append("at ").Append(type).Append(method.Name);
                }
            }
            return builder.ToString();
        }
    }
}
