using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// Program information: the name and version of the client.
    /// </summary>
    internal sealed class frmSplash : StudioWindow
    {
        internal frmSplash()
        {
            Text = "LansaLin 정보";
            ShowIcon = ShowInTaskbar = MinimizeBox = MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 200);
            var info = new StudioLabel
            {
                Name = "programInfo", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter,
                Text = "LansaLin\r\n원격 강의 클라이언트\r\n\r\n버전 " + Application.ProductVersion
            };
            var ok = new StudioButton { Text = "확인", Dock = DockStyle.Bottom, Height = 40, DialogResult = DialogResult.OK };
            ok.SetActive(true, StudioPalette.Accent);
            Controls.Add(info);
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
            ModernTheme.ApplyForm(this);
            // After the theme's header, the text goes back to the front so it fills what is left.
            Controls.SetChildIndex(info, 0);
        }

        /// <summary>
        /// Shows the information over the active window and disposes the window when it closes.
        /// </summary>
        internal void OpenProgramInfo()
        {
            using (this)
            {
                ShowDialog(Form.ActiveForm);
            }
        }
    }
}
