/*
 * Shows a themed modal message dialog with an optional icon, an OK button and an optional cancel
 * button, plus a static helper that maps standard MessageBox arguments onto it. ShowCore is the
 * entry point: it loads the text, icon and result codes into fields, sizes the window from the
 * measured message and the screen, places it over its owner, then blocks in ShowDialog. The button
 * handlers store either confirmResult or cancelResult in dr, which ShowCore returns once the
 * dialog closes. MeasureMessage and CenterButtons lay out the two panels at load and again on
 * every panel resize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace LansaLin
{
    /// <summary>
    ///  메시지 박스
    /// 
    /// </summary>

    public class frmMsgbox : StudioWindow
    {
        public frmMsgbox()
        {
            InitializeComponent();

            FormBorderStyle = FormBorderStyle.None;
            AutoScaleMode = AutoScaleMode.None;
            MinimizeBox = MaximizeBox = false;
            Resizable = false;
            panel1.Padding = new Padding(20, 12, 20, 12);
            panel1.AutoScroll = true;
            // Moves the icon label from the form into panel1, where MeasureMessage positions it
            // beside the message instead of docking it.
            lblImage.Parent = panel1;
            lblImage.Dock = DockStyle.None;
            lblImage.Width = 48;
            lblImage.ImageAlign = ContentAlignment.MiddleCenter;
            lblMsg.Dock = DockStyle.None;
            lblMsg.TextAlign = ContentAlignment.MiddleLeft;
            lblMsg.Padding = Padding.Empty;
            lblMsg.AutoSize = lblImage.AutoSize = false;
            lblMsg.UseMnemonic = false;
            var copyMenu = new ContextMenuStrip();
            // The copy action is reachable from the label's context menu and, because KeyPreview
            // is on, from Ctrl+C anywhere in the dialog; SuppressKeyPress keeps that keystroke
            // from reaching the focused button.
            copyMenu.Items.Add("메시지 복사 (Ctrl+C)", null, (a, b) => CopyMessage());
            lblMsg.ContextMenuStrip = copyMenu;
            KeyPreview = true;
            KeyDown += (sender, e) =>
            {
                if (e.Control && e.KeyCode == Keys.C)
                {
                    CopyMessage();
                    e.SuppressKeyPress = true;
                }
            };
            // The menu belongs to no container, so it is disposed together with the form.
            Disposed += (a, b) => copyMenu.Dispose();
            panel1.Controls.SetChildIndex(lblMsg, 0);
            panel2.Height = 48;
            btnOk.Text = "확인";
            btnCancel.Text = "취소";
            btnOk.Anchor = btnCancel.Anchor = AnchorStyles.None;
            btnOk.Size = btnCancel.Size = new Size(80, 28);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            // Both handlers keep the layout current when the panels change size; MeasureMessage
            // may itself resize the form, which its reentrancy guard allows for.
            panel2.Resize += (a, b) => CenterButtons();
            panel1.Resize += (a, b) => MeasureMessage();
            panel2.Paint += (sender, e) =>
            {
                // Draws a one-pixel separator along the top edge of the button strip.
                using (var border = new Pen(StudioPalette.Border)) e.Graphics.DrawLine(border, 0, 0, panel2.Width, 0);
            };
            Disposed += frmMsgbox_Disposed;
            ModernTheme.ApplyForm(this);
        }

        private void frmMsgbox_Load(object sender, EventArgs e)
        {
            MeasureMessage();
            CenterButtons();
        }

        private void CopyMessage()
        {
            try
            {
                if (!string.IsNullOrEmpty(lblMsg.Text))
                {
                    // Clipboard.SetText throws ExternalException when the clipboard cannot be
                    // opened, and that failure is reported with a beep instead of an error.
                    Clipboard.SetText(lblMsg.Text);
                }
            }
            catch (ExternalException)
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        private void CenterButtons()
        {
            // At 96 DPI the gap is 12, so with both 80-pixel buttons the group is 172 wide; in a
            // 300 by 48 panel that gives x = 64 and y = 10.
            var gap = (int)Math.Round(12f * DeviceDpi / 96f);
            var groupWidth = btnOk.Width + (hasCancelButton ? gap + btnCancel.Width : 0);
            var x = Math.Max(0, (panel2.ClientSize.Width - groupWidth) / 2);
            var y = Math.Max(1, (panel2.ClientSize.Height - btnOk.Height) / 2);
            btnOk.Location = new Point(x, y);
            btnCancel.Location = new Point(x + btnOk.Width + gap, y);
        }

        /// <summary>
        /// Set while MeasureMessage runs, because its ClientSize change raises panel1.Resize, which
        /// calls MeasureMessage again; the nested call only returns the current label height.
        /// </summary>
        private bool measuringMessage;

        private int MeasureMessage()
        {
            if (measuringMessage) return lblMsg.Height;
            measuringMessage = true;
            try
            {
                var iconWidth = myMessageIconImage == null ? 0 : lblImage.Width + 12;
                // The text column gets what is left after padding, icon and a 12-pixel margin, but
                // never less than 80 pixels.
                var textWidth = Math.Max(80, panel1.ClientSize.Width - panel1.Padding.Horizontal - iconWidth - 12);
                int measuredHeight;
                using (var g = lblMsg.CreateGraphics())
                {
                    // Widens the column to at least the measured word width plus 2, then measures
                    // the wrapped height at that width.
                    textWidth = Math.Max(textWidth, CssTypography.MeasureWordWidth(g, lblMsg.Text, lblMsg.Font) + 2);
                    measuredHeight = (int)Math.Ceiling(CssTypography.MeasureHeight(g, lblMsg.Text, lblMsg.Font, textWidth));
                }
                // Adds 8 pixels of slack and keeps at least one font line, so an empty message
                // still has a row.
                var textHeight = Math.Max(lblMsg.Font.Height, measuredHeight + 8);
                var iconHeight = myMessageIconImage == null ? 0 : myMessageIconImage.Height;
                var rowHeight = Math.Max(iconHeight, textHeight);
                // Text and icon are each centred vertically in the taller row; for example, a
                // 32-pixel icon and 24-pixel text put the text 4 pixels lower.
                lblMsg.SetBounds(panel1.Padding.Left + iconWidth, panel1.Padding.Top + (rowHeight - textHeight) / 2, textWidth, textHeight);
                lblImage.SetBounds(panel1.Padding.Left, panel1.Padding.Top + (rowHeight - iconHeight) / 2, lblImage.Width, iconHeight);
                var header = Controls["modernWindowHeader"];
                // Uses the header control's height when it exists and 42 pixels otherwise.
                var wanted = rowHeight + panel1.Padding.Vertical + panel2.Height + (header == null ? 42 : header.Height) + Padding.Vertical;
                var owner = Owner ?? this;
                var workingArea = System.Windows.Forms.Screen.FromControl(owner).WorkingArea;
                var maxHeight = Math.Max(1, workingArea.Height - (Height - ClientSize.Height) - 24);
                // The form only grows here, never shrinks, and stays within the screen's working
                // area minus the window frame and a 24-pixel margin.
                if (ClientSize.Height < wanted)
                    ClientSize = new Size(ClientSize.Width, Math.Min(wanted, maxHeight));
                return lblMsg.Height;
            }
            finally
            {
                measuringMessage = false;
            }
        }

        public DialogResult ShowMessage(string title, string msg, Icon icon, Form parentForm = null, bool small = false)
        {
            // Always shows both buttons and reports OK or Cancel.
            return ShowCore(title, msg, icon, parentForm, true, DialogResult.OK, DialogResult.Cancel, false);
        }

        internal DialogResult ShowCore(string title, string msg, Icon icon, Form parentForm, bool showCancel, DialogResult accepted, DialogResult rejected, bool focusCancel)
        {
            Text = title;
            ModernTheme.ApplyForm(this);
            lblMsg.Text = msg;
            confirmResult = accepted;
            // dr starts as the rejected code, so closing from the title bar or with Alt+F4 returns
            // that code.
            cancelResult = dr = rejected;
            hasCancelButton = showCancel;
            btnCancel.Visible = showCancel;
            // Without a cancel button, Escape triggers OK, which returns confirmResult.
            CancelButton = showCancel ? (IButtonControl)btnCancel : btnOk;
            lblImage.Visible = icon != null;
            lblMsg.Padding = Padding.Empty;
            // The new image is assigned to the label before the old one is disposed, so the label
            // never holds a disposed image.
            var oldImage = myMessageIconImage;
            myMessageIconImage = null;
            if (icon != null)
            {
                myMessageIconImage = ModernIcons.CreateMessageIcon(icon);
            }
            lblImage.Image = myMessageIconImage;
            if (oldImage != null) oldImage.Dispose();
            // With no parent given, the active form is the owner; otherwise the parent's top-level
            // form is used.
            var owner = parentForm == null ? Form.ActiveForm : parentForm.TopLevelControl as Form ?? parentForm;
            // A disposed form cannot own the dialog, and a form cannot own itself.
            if (owner != null && (owner.IsDisposed || owner == this)) owner = null;
            var ownerBounds = owner == null ? System.Windows.Forms.Screen.PrimaryScreen.WorkingArea : System.Windows.Forms.Screen.FromControl(owner).WorkingArea;
            var s = DeviceDpi / 96f;
            // Estimates one-line width: text, panel padding, the icon column when there is an
            // icon, and 16 pixels.
            var needWidth = TextRenderer.MeasureText(msg, lblMsg.Font).Width + panel1.Padding.Horizontal + (icon != null ? lblImage.Width + lblMsg.Padding.Horizontal : 0) + 16;
            var horizontalExtra = Width - ClientSize.Width;
            var verticalExtra = Height - ClientSize.Height;
            var maxDialogWidth = Math.Max(1, ownerBounds.Width - horizontalExtra - 24);
            // Width is clamped between 300 and 420 scaled pixels and to the screen; at 144 DPI a
            // 250-pixel need becomes 450.
            int dialogWidth = Math.Min(maxDialogWidth, Math.Min((int)Math.Round(420f * s), Math.Max((int)Math.Round(300f * s), needWidth)));
            // A provisional height is set first so MeasureMessage measures against the final
            // width.
            ClientSize = new Size(dialogWidth, (int)Math.Round(146f * s));
            var iconHeight = icon == null ? 0 : 32;
            var messageHeight = Math.Max(iconHeight, MeasureMessage());
            var maxDialogHeight = Math.Max(1, ownerBounds.Height - verticalExtra - 24);
            int dialogHeight = Math.Min(maxDialogHeight, Math.Max((int)Math.Round(146f * s), messageHeight + 42 + panel2.Height + panel1.Padding.Vertical));
            ClientSize = new Size(dialogWidth, dialogHeight);
            var ownerArea = owner == null ? ownerBounds : owner.Bounds;
            StartPosition = FormStartPosition.Manual;
            // Centres the dialog over the owner's bounds, then clamps it so it stays inside the
            // working area.
            Location = new Point(Math.Max(ownerBounds.Left, Math.Min(ownerBounds.Right - Width, ownerArea.Left + (ownerArea.Width - Width) / 2)), Math.Max(ownerBounds.Top, Math.Min(ownerBounds.Bottom - Height, ownerArea.Top + (ownerArea.Height - Height) / 2)));
            CenterButtons();
            // Cancel gets focus only when it is requested and visible.
            ActiveControl = focusCancel && showCancel ? (Control)btnCancel : btnOk;
            if (owner == null)
            {
                ShowDialog();
            }
            else
            {
                ShowDialog(owner);
            }
            // The designer buttons carry OK and Cancel as their DialogResult, so ShowDialog's own
            // result cannot express Yes/No; dr holds the caller's codes instead.
            return dr;
        }

        /// <summary>
        /// Result reported by ShowCore, written by ShowCore and the two button handlers.
        /// </summary>
        private System.Windows.Forms.DialogResult dr = DialogResult.Cancel;

        private DialogResult confirmResult = DialogResult.OK, cancelResult = DialogResult.Cancel;
        /// <summary>
        /// Read by CenterButtons to decide whether the cancel button takes up width.
        /// </summary>
        private bool hasCancelButton = true;

        private System.Drawing.Image myMessageIconImage;

        /// <summary>
        ///  폼 소멸시 이미지 해제
        /// </summary>

        private void frmMsgbox_Disposed(object sender, EventArgs e)
        {
            if (myMessageIconImage != null)
            {
                myMessageIconImage.Dispose();
                myMessageIconImage = null;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // dr is set before Close so that ShowCore reads the code once ShowDialog returns.
            dr = confirmResult;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            dr = cancelResult;
            Close();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblImage;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblMsg;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMsgbox));
            this.btnOk = new StudioButton();
            this.btnCancel = new StudioButton();
            this.lblImage = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblMsg = new StudioLabel();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblImage
            // 
            resources.ApplyResources(this.lblImage, "lblImage");
            this.lblImage.Name = "lblImage";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnOk);
            this.panel2.Controls.Add(this.btnCancel);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblMsg);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // lblMsg
            // 
            resources.ApplyResources(this.lblMsg, "lblMsg");
            this.lblMsg.Name = "lblMsg";
            // 
            // frmMsgbox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.lblImage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmMsgbox";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmMsgbox_Load);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    internal static class StudioMessageBox
    {
        internal static DialogResult Show(string text, string caption = "LansaLin", MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1, MessageBoxOptions options = 0)
        {
            // retry selects the Yes/No result codes.
            bool retry = buttons == MessageBoxButtons.YesNo;
            // Only OK, OKCancel and YesNo can be represented by the two buttons.
            if (buttons != MessageBoxButtons.OK && buttons != MessageBoxButtons.OKCancel && !retry) throw new NotSupportedException("지원하지 않는 확인창 버튼 구성입니다.");
            // Error, warning, information and question styles map to system icons; any other value
            // gives null, which hides the icon.
            var messageIcon = icon == MessageBoxIcon.Error || icon == MessageBoxIcon.Hand ? SystemIcons.Error : icon == MessageBoxIcon.Warning || icon == MessageBoxIcon.Exclamation ? SystemIcons.Warning : icon == MessageBoxIcon.Information || icon == MessageBoxIcon.Asterisk ? SystemIcons.Information : icon == MessageBoxIcon.Question ? SystemIcons.Question : null;
            using (var form = new frmMsgbox())
            {
                // With OK alone the cancel button is hidden and both codes are OK; OKCancel maps
                // to OK/Cancel and YesNo to Yes/No, and Button2 moves focus to the second button.
                return form.ShowCore(caption, text, messageIcon, System.Windows.Forms.Form.ActiveForm, buttons != MessageBoxButtons.OK, retry ? DialogResult.Yes : DialogResult.OK, retry ? DialogResult.No : buttons == MessageBoxButtons.OKCancel ? DialogResult.Cancel : DialogResult.OK, defaultButton == MessageBoxDefaultButton.Button2);
            }
        }
    }
}
