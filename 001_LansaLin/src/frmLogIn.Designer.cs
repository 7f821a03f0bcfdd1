using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    internal class frmLogIn : StudioWindow
    {
        public frmLogIn()
        {
            InitializeComponent();
        }

        public void ShowLogin(frmMain form)
        {
            formParent = form;
            // 잠시 빈창 보여주기
            webLogin.DocumentText = string.Empty;
            Application.DoEvents();

            int w = this.Width;
            int h = this.Height;
            if (!int.TryParse(Config.LoginWindowWidth, out w)) w = this.Width;
            if (!int.TryParse(Config.LoginWindowHeight, out h)) h = this.Height;

            this.Width = w;
            this.Height = h;

            webLogin.Navigate(Config.LoginUrl);
            ShowDialog();
        }

        private void webLogin_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string html = webLogin.DocumentText;
            if ((html.Length > 10 && html.Substring(0, 9) == "3LongLaw4")
                || (html.Length > 10 && html.Substring(0, 8) == "son5gong")
                || (html.Length > 8 && html.Substring(html.Length - 9, 9) == ".lansalin"))
            {
                Hide();
                Application.DoEvents();

                done = true;
                Close();
            }
        }



        private bool done = false;
        private frmMain formParent;

        private void frmLogIn_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!done)
            {
                done = true;
                Application.Exit();
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webLogin;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLogIn));
            this.webLogin = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webLogin
            // 
            this.webLogin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webLogin.Location = new System.Drawing.Point(0, 0);
            this.webLogin.MinimumSize = new System.Drawing.Size(20, 20);
            this.webLogin.Name = "webLogin";
            this.webLogin.Size = new System.Drawing.Size(692, 345);
            this.webLogin.TabIndex = 0;
            this.webLogin.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webLogin_DocumentCompleted);
            // 
            // frmLogIn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(692, 345);
            this.Controls.Add(this.webLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogIn";
            this.Text = "LansaLin 로그인";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmLogIn_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
