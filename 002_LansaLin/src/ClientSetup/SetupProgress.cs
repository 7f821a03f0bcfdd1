/*
 * Runs install work and reports its progress. In quiet mode the work runs directly with a callback
 * that drops every report. Otherwise a fixed progress dialog is shown, and a background thread
 * started on its Shown event runs the work. That thread then closes the dialog through the UI
 * thread, which ends Application.Run. A failure is kept in a local shared by both threads and
 * rethrown once the dialog is disposed.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace LansaLin.ClientSetup
{
    /// <summary>
    /// Runs the install work, on the calling thread when quiet, otherwise on a worker thread behind
    /// a progress window. A percentage below 0 shows an indeterminate bar. The work's exception is
    /// rethrown to the caller.
    /// </summary>
    static class SetupProgress
    {
        internal static void Run(bool quiet, Action<Action<string, int>> work, bool updating)
        {
            if (quiet)
            {
                // Quiet runs discard text and percentages, and any exception reaches the caller
                // directly.
                work((text, percent) => { });
                return;
            }
            Exception failure = null;
            using (var form = new Form())
            using (var label = new Label())
            using (var bar = new ProgressBar())
            {
                form.Text = updating ? "LansaLin 업데이트" : "LansaLin 설치";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                // With ControlBox off the title bar has no close button, so the dialog normally
                // closes only when the work ends.
                form.MaximizeBox = form.MinimizeBox = form.ControlBox = false;
                form.ClientSize = new Size(420, 96);
                label.SetBounds(16, 16, 388, 24);
                bar.SetBounds(16, 52, 388, 24);
                form.Controls.AddRange(new Control[] { label, bar });
                // Reports come from the worker thread, so BeginInvoke queues each update on the UI
                // thread without waiting. For example, -1 switches to a marquee and leaves the
                // value alone, while 150 is clamped to 100.
                Action<string, int> progress = (text, percent) => form.BeginInvoke((Action)(() =>
                {
                    label.Text = text;
                    bar.Style = percent < 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
                    if (percent >= 0) bar.Value = Math.Min(percent, 100);
                }));
                // Starting the worker on Shown means the form's handle exists before the worker's
                // first BeginInvoke.
                form.Shown += (sender, e) => new Thread(() =>
                {
                    try { work(progress); }
                    catch (Exception exception) { failure = exception; }
                    // Close is queued whether the work succeeded or failed, and it is queued only
                    // after failure has been set.
                    form.BeginInvoke((Action)form.Close);
                }) { IsBackground = true }.Start();
                Application.Run(form);
            }
            // Capture rethrows the worker's exception with its original stack trace rather than a
            // new one.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }
}
