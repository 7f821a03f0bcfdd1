/*
 * Hosts the chat panel in a separate window that snaps to the main form's right edge when dragged
 * near it. The Move handler decides docking, keeps Config.formChatDocking in step, and remembers
 * the undocked height so it can be restored. StickToMainForm copies the main form's edge position
 * and height. pnlChatBox fills its first child and pushes its client size to the main form's
 * cbChatBox. Closing the window hands control back through mainForm.ChatPopOut.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AntdUI;

namespace LansaLin
{
    class frmChatPop : StudioWindow
    {
        #region Form Variables
        frmMain mainForm = null;
        bool formDraging;
        bool formClosing;
        int orgHeight = 300;
        #endregion
        private IContainer components;
        private ContextMenuStrip cmsChatView;
        private ToolStripMenuItem tsmUserInChat;
        private ToolStripSeparator tssChatView;
        private ToolStripMenuItem tsmChatFilter;
       public System.Windows.Forms.Panel pnlChatBox;
        #region Public Functions
        public frmChatPop(frmMain form)
        {
            InitializeComponent();

            mainForm = form;
            ModernTheme.ApplyPopupSize(this, UiPopupRole.Chat);
            orgHeight = this.Height;
            this.Text = "LansaLin : Chatting";
        }

        public void StickToMainForm()
        {
            // While formDraging is set, the Move events raised by these assignments return early,
            // so snapping cannot re-enter the docking logic.
            formDraging = true;

            this.Left = mainForm.Left + mainForm.Width;
            this.Top = mainForm.Top;
            this.Height = mainForm.Height;

            formDraging = false;
        }
        #endregion
        #region Form Events
        private void frmChatPop_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ensures ChatPopOut is called at most once, even if FormClosing fires again.
            if (!formClosing)
            {
                formClosing = true;
                mainForm.ChatPopOut();
            }
        }

        #endregion

        private void pnlChatBox_ControlAdded(object sender, ControlEventArgs e)
        {
            pnlChatBox.Controls[0].Dock = DockStyle.Fill;
        }

        private void pnlChatBox_Resize(object sender, EventArgs e)
        {
            mainForm.cbChatBox.Size = pnlChatBox.ClientSize;
        }

        private void frmChatPop_Move(object sender, EventArgs e)
        {
            if (formDraging)
                return;
            if (mainForm == null)
                return;

            // A Left within 10 pixels of the main form's right edge counts as docked. Example:
            // with the main form at Left 100 and Width 400, a Left of 495 snaps to 500. The height
            // is saved only on the change into docking, so undocking restores the pre-dock height.
            if (Math.Abs(this.Left - (mainForm.Left + mainForm.Width)) <= 10)
            {
                if (!Config.formChatDocking)
                {
                    Config.formChatDocking = true;
                    orgHeight = this.Height;
                }

                StickToMainForm();
            }
            else
            {
                if (Config.formChatDocking)
                {
                    Config.formChatDocking = false;
                    this.Height = orgHeight;
                }
            }
        }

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LansaLin.frmChatPop));
            this.cmsChatView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmUserInChat = new System.Windows.Forms.ToolStripMenuItem();
            this.tssChatView = new System.Windows.Forms.ToolStripSeparator();
            this.tsmChatFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlChatBox = new System.Windows.Forms.Panel();
            this.cmsChatView.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmsChatView
            // 
            resources.ApplyResources(this.cmsChatView, "cmsChatView");
            this.cmsChatView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmUserInChat,
            this.tssChatView,
            this.tsmChatFilter});
            this.cmsChatView.Name = "cmsChatView";
            // 
            // tsmUserInChat
            // 
            resources.ApplyResources(this.tsmUserInChat, "tsmUserInChat");
            this.tsmUserInChat.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.tsmUserInChat.Name = "tsmUserInChat";
            // 
            // tssChatView
            // 
            resources.ApplyResources(this.tssChatView, "tssChatView");
            this.tssChatView.Name = "tssChatView";
            // 
            // tsmChatFilter
            // 
            resources.ApplyResources(this.tsmChatFilter, "tsmChatFilter");
            this.tsmChatFilter.Name = "tsmChatFilter";
            // 
            // pnlChatBox
            // 
            resources.ApplyResources(this.pnlChatBox, "pnlChatBox");
            this.pnlChatBox.Name = "pnlChatBox";
            this.pnlChatBox.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.pnlChatBox_ControlAdded);
            this.pnlChatBox.Resize += new System.EventHandler(this.pnlChatBox_Resize);
            // 
            // frmChatPop
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlChatBox);
            this.MinimizeBox = false;
            this.Name = "frmChatPop";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmChatPop_FormClosing);
            this.Move += new System.EventHandler(this.frmChatPop_Move);
            this.cmsChatView.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
