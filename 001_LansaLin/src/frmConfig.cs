/*
 * Builds a settings window, shown as a popup or embedded, whose visible editors are switches
 * mirroring hidden designer checkboxes. Those checkboxes stay the values read when saving. The
 * constructor sets the UI culture and loads stored values into the checkboxes through OpenConfig.
 * InitializeSettingsLayout then replaces the designer layout with a sidebar of page buttons, a
 * titled body and a save/cancel footer. Teachers get a capture-protection page and students a
 * screen-scaling page, each followed by a notification page. SaveConfig writes every value to
 * Config, persists it, sends the protection command to a connected client for teachers, and
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AntdUI;

namespace LansaLin
{
    class frmConfig : StudioWindow
    {
        bool changed = false;
        #region Form Variables

        private CheckBox studentScreenScaled;
        private CheckBox teacherCaptureProtection;
        /// <summary>
        /// The field initializer runs before the constructor body, so the layout and SaveConfig
        /// both see the same teacher/student choice.
        /// </summary>
        private readonly bool teacherSettings = Config.IsTeacher;
        #endregion
        private IContainer components;
        private System.Windows.Forms.TableLayoutPanel tlpControl;
        private System.Windows.Forms.Panel pnlControl;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.FlowLayoutPanel flpConfig;
        private System.Windows.Forms.Panel pnlConfig;
        private System.Windows.Forms.CheckBox chkNotifyUserAddSound;
        private System.Windows.Forms.CheckBox chkNotifyUserAddMsg;

        public frmConfig() : this(false) { }

        internal frmConfig(bool embedded)
        {

            // Set before InitializeComponent so that ApplyResources loads the designer strings for
            // this culture; an empty language keeps the current culture.
            if (Config.Language.Length > 0)
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Config.Language);

            this.InitializeComponent();

            // Must run before InitializeSettingsLayout. CreateSettingSwitch copies each checkbox's
            // Checked only once, so switches built earlier would show the designer defaults.
            OpenConfig();
            InitializeSettingsLayout(embedded);
            if (!embedded) ModernTheme.ApplyForm(this);
        }

        private void InitializeSettingsLayout(bool embedded)
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96F, 96F);
            Font = ModernTheme.CreateUiFont(9.75f);
            // Removes the designer's controls from the form without disposing them. pnlConfig is
            // re-added hidden further down, and the other containers are disposed at the end.
            Controls.Clear();
            Text = "환경설정";
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = MinimizeBox = Resizable = false;
            // In embedded use the popup size and theme are skipped, and MinimumSize is cleared
            // instead.
            if (!embedded)
            {
                ModernTheme.ApplyPopupSize(this, UiPopupRole.Settings);
                Size = ClientSize;
            }
            else { MinimumSize = Size.Empty; }
            StartPosition = FormStartPosition.CenterParent;
            BackColor = StudioPalette.Surface;
            var page = new StudioMenuPage("환경설정");
            page.BackColor = page.Card.BorderColor = StudioPalette.Surface;
            page.Card.Radius = 0;
            var sidebar = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 168, Padding = new Padding(8, 12, 8, 0), FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = StudioPalette.Surface };
            // When embedded, the sidebar becomes a wrapping row of tabs across the top that sizes
            // itself to its buttons.
            if (embedded) { sidebar.Dock = DockStyle.Top; sidebar.Height = 52; sidebar.Padding = new Padding(0, 7, 0, 5); sidebar.FlowDirection = FlowDirection.LeftToRight; sidebar.WrapContents = true; sidebar.AutoSize = true; sidebar.AutoSizeMode = AutoSizeMode.GrowAndShrink; }
            var body = new Panel { Dock = DockStyle.Fill, BackColor = StudioPalette.Surface };
            var title = new StudioLabel { Text = "일반", Dock = DockStyle.Top, Height = 36, ForeColor = StudioPalette.Text, Font = ModernTheme.CreateTextFont(UiTextRole.SectionTitle) };
            var footer = new Panel { Dock = DockStyle.Bottom, Height = 56, Padding = new Padding(0, 12, 0, 0) };
            var cancel = new StudioButton { Text = "취소", Dock = DockStyle.Right, Width = 92 };
            var save = new StudioButton { Text = "저장", Dock = DockStyle.Right, Width = 92 };
            save.SetActive(true, StudioPalette.Accent);
            cancel.Click += btnCancel_Click; save.Click += btnSave_Click;
            footer.Controls.Add(cancel);
            footer.Controls.Add(new Panel { Dock = DockStyle.Right, Width = 10 });
            footer.Controls.Add(save);
            AcceptButton = save;
            CancelButton = cancel;
            var host = new Panel { Dock = DockStyle.Fill };
            host.Controls.Add(body);
            host.Controls.Add(footer);
            var content = new Panel { Dock = DockStyle.Fill };
            content.Controls.Add(host);
            content.Controls.Add(sidebar);
            page.Body.Controls.Add(content);
            Controls.Add(page);
            // names and icons are indexed together, and both hold two entries. The last page is
            // always the notification page.
            var names = teacherSettings ? new[] { "화면", "알림" } : new[] { "수신 화면", "알림" };
            var icons = new[] { "monitor", "bell" };
            title.Text = names[0];
            var pages = new Panel[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // A copy of i is needed for the lambda. A C# for loop shares one variable across
                // iterations, so capturing i directly would give names.Length when any button is
                // clicked.
                int pageIndex = i;
                pages[i] = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Visible = i == 0 };
                body.Controls.Add(pages[i]);
                var link = new StudioButton { Text = names[i], Width = 152, Height = 40, Margin = new Padding(0, 0, 0, 4) };
                link.TextAlign = ContentAlignment.MiddleLeft;
                if (embedded)
                {
                    link.Width = teacherSettings ? 100 : 132;
                    link.Height = 32;
                    link.Margin = new Padding(0, 0, 4, 0);
                }
                if (!embedded) link.SetIcon(icons[i], false); else link.TextAlign = ContentAlignment.MiddleCenter;
                link.SetActive(i == 0, StudioPalette.Accent);
                link.Click += (a, b) =>
                {
                    // Shows only the clicked page, retitles the body and re-highlights the
                    // buttons. Every sidebar child is a StudioButton, so the foreach cast holds.
                    for (int off = 0; off < pages.Length; off++) pages[off].Visible = off == pageIndex;
                    title.Text = names[pageIndex];
                    foreach (StudioButton allLink in sidebar.Controls) allLink.SetActive(allLink == link, StudioPalette.Accent);
                };
                sidebar.Controls.Add(link);
            }
            // SendToBack makes the title dock first, so it takes the top strip before the pages
            // fill the rest.
            body.Controls.Add(title); title.SendToBack();
            if (teacherSettings)
            {
                // With a live client, the switch shows the inverse of the lecture's current
                // AllowScreenCapture. Otherwise it uses the stored setting, where anything except
                // "False", including a missing key, counts as on.
                teacherCaptureProtection = new CheckBox { Text = "학생 수신 화면 캡처 방지", Checked = ClientVar.myClient != null ? !ClientVar.myClient.LectureInfo.AllowScreenCapture : Config.Get("StudentCaptureProtection", "True") != "False" }; pnlConfig.Controls.Add(teacherCaptureProtection);
                var toggle = CreateSettingSwitch(teacherCaptureProtection);
                toggle.AccessibleDescription = "통합 상태에서는 학생 메인창 전체, 분리 상태에서는 수신창에 적용됩니다.";
                // Tying the tooltip to components lets Dispose release it along with the form.
                if (components == null) components = new Container();
                new ToolTip(components).SetToolTip(toggle, toggle.AccessibleDescription);
                AddSettingRow(pages[0], teacherCaptureProtection.Text, toggle, 0);
            }
            else { studentScreenScaled = new CheckBox { Text = "수신 화면을 창에 맞추기", Checked = ClientUiSafety.ReadBooleanSetting("ScreenScaled", true) }; pnlConfig.Controls.Add(studentScreenScaled); AddSettingRow(pages[0], studentScreenScaled.Text, CreateSettingSwitch(studentScreenScaled), 0); }
            var notice = pages[pages.Length - 1];
            AddSettingRow(notice, "참여자 입장 소리", CreateSettingSwitch(chkNotifyUserAddSound), 0, true);
            AddSettingRow(notice, "참여자 입장 메시지", CreateSettingSwitch(chkNotifyUserAddMsg), 1, true);
            // The checkboxes must stay alive because the switches write into them and SaveConfig
            // reads them. Adding pnlConfig to the form moves it out of flpConfig, and it stays
            // hidden.
            pnlConfig.Visible = false; Controls.Add(pnlConfig); pnlConfig.SendToBack();
            // Disposing these containers also disposes their children, including the designer's
            // Save and Cancel buttons, which the new footer replaces.
            flpConfig.Dispose(); tlpControl.Dispose();
            ResumeLayout(true);
        }
        private Control CreateSettingSwitch(CheckBox source)
        {
            var toggle = new AntdUI.Switch { Checked = source.Checked, Width = 46, Height = 28, AccessibleName = source.Text };
            // The link runs one way only: toggling the switch writes into the checkbox, but later
            // changes to the checkbox do not move the switch.
            toggle.CheckedChanged += (a, b) => source.Checked = toggle.Checked;
            return toggle;
        }
        private void AddSettingRow(Panel page, string title, Control editor, int index, bool compact = false)
        {
            // Compact rows are 48 pixels high with a 6-pixel gap below; full rows are 84 pixels
            // with a 12-pixel gap.
            var row = new Panel { Dock = DockStyle.Top, Height = compact ? 48 : 84, Padding = new Padding(0, 0, 0, compact ? 6 : 12) };
            var card = new StudioCard { Dock = DockStyle.Fill, Radius = 10, BackColor = StudioPalette.Surface, BorderColor = StudioPalette.Border, Padding = compact ? new Padding(12, 4, 12, 4) : new Padding(16, 8, 16, 8) };
            var label = new StudioLabel { Text = title, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, ForeColor = StudioPalette.Text };
            editor.AccessibleName = title;
            Control placed = editor;
            if (editor is AntdUI.Switch toggle)
            {
                var host = new Panel { Name = "settingsSwitchHost", Dock = DockStyle.Right, Width = 46 };
                toggle.Dock = DockStyle.None;
                host.Controls.Add(toggle);
                Action align = () =>
                {
                    // Keeps the switch at its 28-pixel design height scaled by DPI, for example 42
                    // pixels at 144 DPI, and centres it vertically. Math.Max stops a negative top
                    // when the host is shorter, and SizeChanged re-runs this after layout.
                    int hostHeight = (int)Math.Round(28 * host.DeviceDpi / 96f);
                    toggle.SetBounds(0, Math.Max(0, (host.ClientSize.Height - hostHeight) / 2), host.ClientSize.Width, hostHeight);
                };
                host.SizeChanged += (a, b) => align();
                align();
                placed = host;
            }
            else { editor.Dock = DockStyle.Right; editor.Width = 152; }
            // BringToFront puts each new Dock.Top row at the front of the z-order, so it is laid
            // out after the earlier rows and appears below them.
            card.Controls.Add(label); card.Controls.Add(placed); row.Controls.Add(card); page.Controls.Add(row); row.BringToFront();
        }
        #region Form Events
        public void OpenConfig()
        {
            chkNotifyUserAddSound.Checked = ClientUiSafety.ReadBooleanSetting("NotifyUserAddSound", true);
            chkNotifyUserAddMsg.Checked = ClientUiSafety.ReadBooleanSetting("NotifyUserAddMsg", true);

        }

        private void SaveConfig()
        {
            // Values are stored with bool.ToString as "True" or "False", which matches the "False"
            // test used when reading capture protection back.
            if (teacherSettings) { Config.Set("StudentCaptureProtection", teacherCaptureProtection.Checked.ToString()); if (ClientVar.myClient != null) ClientVar.myClient.SendCommand(teacherCaptureProtection.Checked ? CHAT_COMMAND.SCREEN_CAPTURE_PROTECTION_ON : CHAT_COMMAND.SCREEN_CAPTURE_PROTECTION_OFF); }
            else if (studentScreenScaled != null) { Config.Set("ScreenScaled", studentScreenScaled.Checked.ToString()); }
            Config.Set("NotifyUserAddSound", chkNotifyUserAddSound.Checked.ToString());
            Config.Set("NotifyUserAddMsg", chkNotifyUserAddMsg.Checked.ToString());
            // Write persists every value set above before Close runs.
            Config.Write();
            Close();
        }
        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveConfig();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // While changed is true, asks before closing and stays open on any answer other than
            // Yes.
            if ((changed == true) && (StudioMessageBox.Show(Resource.String("Configuration has unsaved changes, Close anyway?"), Resource.String("Unsaved Changes"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)) return;
            this.Close();
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LansaLin.frmConfig));
            this.tlpControl = new System.Windows.Forms.TableLayoutPanel();
            this.pnlControl = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.flpConfig = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlConfig = new System.Windows.Forms.Panel();
            this.chkNotifyUserAddMsg = new System.Windows.Forms.CheckBox();
            this.chkNotifyUserAddSound = new System.Windows.Forms.CheckBox();
            this.tlpControl.SuspendLayout();
            this.pnlControl.SuspendLayout();
            this.flpConfig.SuspendLayout();
            this.pnlConfig.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpControl
            // 
            resources.ApplyResources(this.tlpControl, "tlpControl");
            this.tlpControl.Controls.Add(this.pnlControl, 1, 0);
            this.tlpControl.Name = "tlpControl";
            // 
            // pnlControl
            // 
            this.pnlControl.Controls.Add(this.btnCancel);
            this.pnlControl.Controls.Add(this.btnSave);
            resources.ApplyResources(this.pnlControl, "pnlControl");
            this.pnlControl.Name = "pnlControl";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // flpConfig
            // 
            resources.ApplyResources(this.flpConfig, "flpConfig");
            this.flpConfig.Controls.Add(this.pnlConfig);
            this.flpConfig.Name = "flpConfig";
            // 
            // pnlConfig
            // 
            this.pnlConfig.Controls.Add(this.chkNotifyUserAddMsg);
            this.pnlConfig.Controls.Add(this.chkNotifyUserAddSound);
            resources.ApplyResources(this.pnlConfig, "pnlConfig");
            this.pnlConfig.Name = "pnlConfig";
            // 
            // chkNotifyUserAddMsg
            // 
            resources.ApplyResources(this.chkNotifyUserAddMsg, "chkNotifyUserAddMsg");
            this.chkNotifyUserAddMsg.Name = "chkNotifyUserAddMsg";
            this.chkNotifyUserAddMsg.UseVisualStyleBackColor = true;
            // 
            // chkNotifyUserAddSound
            // 
            resources.ApplyResources(this.chkNotifyUserAddSound, "chkNotifyUserAddSound");
            this.chkNotifyUserAddSound.Name = "chkNotifyUserAddSound";
            this.chkNotifyUserAddSound.UseVisualStyleBackColor = true;
            // 
            // frmConfig
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flpConfig);
            this.Controls.Add(this.tlpControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConfig";
            this.ShowInTaskbar = false;
            this.tlpControl.ResumeLayout(false);
            this.pnlControl.ResumeLayout(false);
            this.flpConfig.ResumeLayout(false);
            this.pnlConfig.ResumeLayout(false);
            this.pnlConfig.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
