/*
 * Keeps non-fatal Windows Forms UI errors from tearing down the client. IsFatal decides which
 * exceptions must keep propagating. Post and Cleanup run work so that non-fatal errors are logged
 * through Record instead of thrown. HandleUiException is the boundary handler: it counts failures
 * that arrive within 10 seconds of each other and decides whether the app can carry on. ShowStatus
 * reports recoverable problems through the first live frmMain. The failure counter and its
 * timestamp are static, so every caller of HandleUiException shares them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LansaLin {
    internal static class ClientUiSafety {
        /// <summary>
        /// Starting at MinValue means the first failure always falls outside the 10-second window
        /// and resets the count to 1.
        /// </summary>
        private static DateTime lastUiFailure = DateTime.MinValue;
        private static int repeatedUiFailures;

        internal static bool IsFatal(Exception error) {
            return IsFatal(error, 0);
        }

        /// <summary>
        /// Searches both the InnerException chain and every member of an AggregateException; a
        /// fatal type at any level makes the whole exception fatal. For example, a
        /// TargetInvocationException wrapping OutOfMemoryException is found fatal at depth 1.
        /// Chains nested more than 32 levels deep are treated as fatal rather than walked further.
        /// </summary>
        private static bool IsFatal(Exception error, int depth) {
            if (error == null) {
                return false;
            }
            if (depth > 32) {
                return true;
            }
            if (error is OutOfMemoryException || error is AccessViolationException ||
                error is StackOverflowException || error is SEHException ||
                error is System.Threading.ThreadAbortException) {
                return true;
            }
            AggregateException aggregate = error as AggregateException;
            if (aggregate != null) {
                foreach (Exception inner in aggregate.InnerExceptions) {
                    if (IsFatal(inner, depth + 1)) {
                        return true;
                    }
                }
            }
            return IsFatal(error.InnerException, depth + 1);
        }

        /// <summary>
        /// The fallback is passed to Config.Get as text, so a missing key parses back to the
        /// fallback. An unparsable value also yields the fallback.
        /// </summary>
        internal static bool ReadBooleanSetting(string key, bool fallback) {
            bool value;
            return bool.TryParse(Config.Get(key, fallback.ToString()), out value) ? value : fallback;
        }

        /// <summary>
        /// The result is always clamped, including a fallback that lies outside the range. For
        /// example, with minimum 1 and maximum 10, "50" gives 10 and "abc" with fallback 20 also
        /// gives 10.
        /// </summary>
        internal static int ReadIntegerSetting(string key, int fallback, int minimum, int maximum) {
            int value;
            if (!int.TryParse(Config.Get(key, fallback.ToString()), out value)) {
                value = fallback;
            }
            return Math.Max(minimum, Math.Min(maximum, value));
        }

        /// <summary>
        /// Returns true only when the action was queued; it then runs later on the owner's UI
        /// thread. The state is checked again inside the callback because the control can be
        /// disposed between queuing and running. Non-fatal exceptions from the action are logged
        /// under the given category and reported as a status message; fatal ones are rethrown on
        /// the UI thread.
        /// </summary>
        internal static bool Post(Control owner, Action action, string category) {
            if (owner == null || action == null || owner.IsDisposed || owner.Disposing ||
                !owner.IsHandleCreated) {
                return false;
            }
            try {
                owner.BeginInvoke(new Action(() => {
                    if (owner.IsDisposed || owner.Disposing || !owner.IsHandleCreated) {
                        return;
                    }
                    try {
                        action();
                    } catch (Exception error) {
                        if (IsFatal(error)) {
                            throw;
                        }
                        Record(category, error);
                        ShowStatus("화면 동작 처리 중 오류가 발생했습니다. 다시 시도해 주세요.");
                    }
                }));
                return true;
            } catch (ObjectDisposedException) {
                return false;
            } catch (InvalidOperationException) {
                // BeginInvoke throws InvalidOperationException when the handle is gone. If the
                // owner was torn down after the first check, this counts as not posted; any other
                // cause is rethrown.
                if (owner.IsDisposed || owner.Disposing || !owner.IsHandleCreated) {
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Runs the action synchronously. Non-fatal errors are only logged, so teardown work can
        /// continue after one step fails.
        /// </summary>
        internal static void Cleanup(Action action, string category) {
            try {
                action();
            } catch (Exception error) {
                if (IsFatal(error)) {
                    throw;
                }
                Record(category, error);
            }
        }

        /// <summary>
        /// Only the UI boundary and unhandled-worker categories also go to the per-process startup
        /// log. Every category goes to D at error level, carrying only the exception type name. A
        /// failure while logging is swallowed unless it is fatal.
        /// </summary>
        internal static void Record(string category, Exception error) {
            try {
                if (category == "CLIENT_UI_BOUNDARY" || category == "CLIENT_UNHANDLED_WORKER") {
                    ClientStartupDiagnostic.RecordException(category, error);
                }
                D.Write(D.LEVEL.ERROR,
                    category + " exception=" + (error == null ? "Unknown" : error.GetType().FullName));
            } catch (Exception diagnosticError) {
                if (IsFatal(diagnosticError)) {
                    throw;
                }
                // A failed log cannot recursively bypass the UI safety boundary.
            }
        }

        /// <summary>
        /// Reports through the first open frmMain that is not disposed or disposing; the loop stops
        /// after that one form.
        /// </summary>
        private static void ShowStatus(string message) {
            try {
                foreach (Form openForm in Application.OpenForms) {
                    frmMain main = openForm as frmMain;
                    if (main != null && !main.IsDisposed && !main.Disposing) {
                        main.ShowStudioSystemStatus(message);
                        break;
                    }
                }
            } catch (Exception error) {
                if (IsFatal(error)) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true only for an ObjectDisposedException that is among the first two failures of
        /// a burst; every other path returns false. Fatal errors skip the dialog entirely. If the
        /// dialog itself fails, that failure is logged under CLIENT_ERROR_DIALOG_FAILED.
        /// </summary>
        internal static bool HandleUiException(Exception error) {
            Record("CLIENT_UI_BOUNDARY", error);
            DateTime now = DateTime.UtcNow;
            // The window is measured from the previous failure, not the first one. Failures at 0
            // s, 5 s and 12 s therefore count 1, 2 and 3, and the third ObjectDisposedException no
            // longer returns true.
            repeatedUiFailures = (now - lastUiFailure).TotalSeconds <= 10 ? repeatedUiFailures + 1 : 1;
            lastUiFailure = now;
            if (error is ObjectDisposedException && repeatedUiFailures < 3) {
                ShowStatus("닫힌 화면의 작업이 취소되었습니다. 다시 시도해 주세요.");
                return true;
            }
            if (!IsFatal(error)) {
                try {
                    StudioMessageBox.Show(
                        "처리할 수 없는 오류가 발생하여 LansaLin을 종료합니다. 개발 로그를 확인해 주세요.",
                        "LansaLin 오류",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.None,
                        MessageBoxDefaultButton.Button1,
                        (MessageBoxOptions)0);
                } catch (Exception dialogError) {
                    if (IsFatal(dialogError)) {
                        throw;
                    }
                    Record("CLIENT_ERROR_DIALOG_FAILED", dialogError);
                    // The crash log remains available when the UI is already damaged.
                }
            }
            return false;
        }
    }
}
