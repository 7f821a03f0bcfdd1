using System;
using System.Diagnostics;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using static LansaLin.LansaLinRes;

namespace LansaLin
{
    partial class frmMain : AntdUI.Window
    {
        private ChatView myChatView;
        private readonly Stopwatch myRecordStopWatch = new Stopwatch();
        private bool myScreenAutoOpen;
        // Set until the client is first ready, so device failures found while starting stay quiet.
        private bool myDisableMsgOnStartup = true;
        private bool loading = true;
        private bool studioChatVisible;
        private int studioChatWidth = StudioChatMaximumWidth;
        private int studioVodRestoreVolume = 50;
        private string studioPage;
        private string UserNickName;
        private float studioVodResumeSpeed = 1;
        private readonly Timer studioVodTimer = new Timer { Interval = 200 };

        public frmMain(string[] args)
        {
            this.args = args;
            InitializeComponent();
            myAVPOut = new AVPanel[] { avpOut0, avpOut1, avpOut2, avpOut3, avpOut4, avpOut5, avpOut6, avpOut7,
                avpOut8, avpOut9, avpOut10, avpOut11, avpOut12, avpOut13, avpOut14, avpOut15 };
            myVideoAudioOut = new NewVideoAudioOut[myAVPOut.Length];
            for (int i = 0; i < myAVPOut.Length; ++i)
            {
                myVideoAudioOut[i] = new NewVideoAudioOut(myAVPOut[i]);
            }
            InitializeModernControls();

            myChatView = new ChatView();
            myChatView.Init(cbChatBox, lvExUsers);
            myChatView.SetParentForm(this);
            cbChatBox.SendChatEvent = SendPublicChat;
            cbChatBox.ChatPopupEvent = delegate { tsbPopChat_Click(this, EventArgs.Empty); };
            Disposed += frmMain_Disposed;
        }

        /// <summary>
        /// Runs once: joins the lecture or opens the recording named by the launch link, then starts
        /// the main timer. A refused login leaves through AppExit with the server's reason.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            if (connectionInitializationStarted)
            {
                return;
            }
            connectionInitializationStarted = true;
            string vodFile = StartupParameters == null ? null : StartupParameters["vod"];
            try
            {
                if (StartupParameters != null && vodFile == null)
                {
                    JoinLecture(StartupParameters);
                }
            }
            catch (LansaLinException error)
            {
                AppExit(error);
                return;
            }
            // The chat colours depend on the role, which the login has just settled.
            cbChatBox.Init(myChatView);
            if (vodFile != null)
            {
                try
                {
                    ReplaceVodRecording(vodFile);
                }
                catch (Exception)
                {
                    StudioMessageBox.Show("녹화 파일을 열 수 없습니다. 파일 경로를 확인해 주세요.", "VOD PLAYER");
                }
            }
            loading = false;
            tmrMainTask.Start();
        }

        /// <summary>
        /// A modal dialog opened by a server event keeps the timer running, so a tick that arrives
        /// while the previous one is still inside Refactoring_Tick is skipped.
        /// </summary>
        private void tmrMainTask_Tick(object sender, EventArgs e)
        {
            if (studioMainTickRunning)
            {
                return;
            }
            studioMainTickRunning = true;
            try
            {
                Refactoring_Tick();
            }
            finally
            {
                studioMainTickRunning = false;
            }
        }

        /// <summary>
        /// Nothing on air starts the prepared broadcast, which needs a screen and a microphone;
        /// anything on air stops both.
        /// </summary>
        private void tbsOnAir_Click(object sender, EventArgs e)
        {
            if (GetAllOnAir() == ALL_ONAIR_FLAG.NONE)
            {
                TryStartPreparedBroadcast();
            }
            else
            {
                SetAllOnAir(false);
            }
        }

        private void tsbAudioSource_ButtonClick(object sender, EventArgs e)
        {
            myAudioOnAir = !myAudioOnAir;
        }

        private void tsbAudioSource_DropDownOpening(object sender, EventArgs e)
        {
            tsbAudioSource.DropDownItems.Clear();
            if (myVideoAudioIn == null)
            {
                return;
            }
            myVideoAudioIn.AudioSourceRefresh();
            foreach (string source in myVideoAudioIn.AudioSources ?? new string[0])
            {
                tsbAudioSource.DropDownItems.Add(source, null,
                    delegate(object item, EventArgs a) { SetAudioSource(((ToolStripItem)item).Text); });
            }
            AudioSourceMenuCheck(tsbAudioSource);
        }

        private void tsbScreenSelect_ButtonClick(object sender, EventArgs e)
        {
            myScreenOnAir = !myScreenOnAir;
        }

        private void tsbScreenSelect_DropDownOpening(object sender, EventArgs e)
        {
            ScreenSelectFillComboBox(tsbScreenSelect, tsbWindowsItem_Click);
        }

        private void tsbRecord_Click(object sender, EventArgs e)
        {
            if (ClientVar.myClient != null && ClientVar.myClient.IsReady)
            {
                RequestRecording(!ClientVar.myClient.LectureInfo.RecorderSaving);
            }
        }

        private void tsbPopShare_Click(object sender, EventArgs e)
        {
            if (myScreenForm == null)
            {
                OpenScreenOut();
            }
            else
            {
                myScreenForm.Activate();
            }
        }

        /// <summary>
        /// An open pop-up is closed, and its closing hands the chat back through ChatPopOut.
        /// </summary>
        private void tsbPopChat_Click(object sender, EventArgs e)
        {
            if (myfrmChatPop != null)
            {
                myfrmChatPop.Close();
            }
            else
            {
                ChatPopOut();
            }
        }

        /// <summary>
        /// Moves the chat box into a pop-up window, or back into the chat pane when it is out.
        /// </summary>
        internal void ChatPopOut()
        {
            if (myfrmChatPop == null)
            {
                myfrmChatPop = new frmChatPop(this);
                myOnChatPop = true;
                myfrmChatPop.pnlChatBox.Controls.Add(cbChatBox);
                cbChatBox.SetPopOut(true);
                myfrmChatPop.Show(this);
                if (Config.formChatDocking)
                {
                    myfrmChatPop.StickToMainForm();
                }
                return;
            }
            myfrmChatPop = null;
            myOnChatPop = false;
            studioCenterHost.Controls.Add(cbChatBox);
            cbChatBox.Dock = DockStyle.Fill;
            cbChatBox.SetPopOut(false);
            SelectStudioChatTab("채팅");
        }

        private void flpVideo_Resize(object sender, EventArgs e)
        {
            VideoAudioUIInit();
        }

        private void pnlContents_Paint(object sender, PaintEventArgs e)
        {
            Control panel = (Control)sender;
            using (Pen pen = new Pen(StudioPalette.Border))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, panel.Width - 1, panel.Height - 1);
            }
        }

        /// <summary>
        /// Shows the input tile while a device exists and each output tile while its caster plays.
        /// </summary>
        private void VideoAudioUIInit()
        {
            if (myVideoAudioOut == null)
            {
                return;
            }
            flpVideo.SuspendLayout();
            avpIn.Visible = myVideoAudioIn != null;
            for (int i = 0; i < myAVPOut.Length; ++i)
            {
                myAVPOut[i].Visible = myVideoAudioOut[i].Enabled;
            }
            flpVideo.ResumeLayout(true);
        }
    }
}
