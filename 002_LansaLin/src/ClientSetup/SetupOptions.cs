/*
 * Asks for the install role in a small modal dialog. The two radio buttons start from the caller's
 * current choice. Install writes the broadcaster choice back through the ref argument and returns
 * true. Cancel, Escape or closing the window returns false and leaves the argument as it was.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin.ClientSetup
{
    /// <summary>The role dialog of an interactive install: student, or teacher with the encoder.</summary>
    static class SetupOptions
    {
        /// <summary>
        /// teacher is both the preselected role and the result, and it is assigned only on the OK
        /// path.
        /// </summary>
        internal static bool Select(ref bool teacher)
        {
            using (var form = new Form())
            using (var student = new RadioButton())
            using (var broadcaster = new RadioButton())
            using (var ok = new Button())
            using (var cancel = new Button())
            {
                form.Text = "LansaLin 설치";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MaximizeBox = form.MinimizeBox = false;
                form.ClientSize = new Size(360, 150);
                student.Text = "수강생 (강의 수강)";
                broadcaster.Text = "방송송출자 (강의 방송, 인코더 포함)";
                student.SetBounds(24, 20, 320, 24);
                broadcaster.SetBounds(24, 52, 320, 24);
                // Exactly one option starts checked. Both buttons sit directly on the form, so
                // checking one clears the other.
                student.Checked = !teacher;
                broadcaster.Checked = teacher;
                ok.Text = "설치";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(176, 104, 80, 28);
                cancel.Text = "취소";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(264, 104, 80, 28);
                form.Controls.AddRange(new Control[] { student, broadcaster, ok, cancel });
                // Enter presses Install and Escape presses Cancel, so the keyboard gives the same
                // two outcomes as the buttons.
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Closing with the title bar's X also returns Cancel, so it counts as a refusal.
                if (form.ShowDialog() != DialogResult.OK) return false;
                teacher = broadcaster.Checked;
                return true;
            }
        }
    }
}
