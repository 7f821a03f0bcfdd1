using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Drawing;
using System.Threading;


using System.Web;

namespace LansaLin
{
    partial class frmMain : AntdUI.Window
    {
        /// <summary>
        /// Builds the main window layout; most sizes and text come from localized resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.spcChatList = new System.Windows.Forms.SplitContainer();
            this.cbChatBox = new LansaLin.ChatBox();
            this.pnlControl = new System.Windows.Forms.Panel();
            this.lvExUsers = new LansaLin.ListViewEx();
            this.chName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chLogInTime = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chMute = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.cmsUsers = new LansaLin.StudioMenu();
            this.components.Add(this.cmsUsers);
            this.tsmChatFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmChatSecret = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmUserMute = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmUserOut = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmUserOnAir = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmSetSubTeacher = new System.Windows.Forms.ToolStripMenuItem();
            this.imlDummy = new System.Windows.Forms.ImageList(this.components);
            this.tsrControl = new LansaLin.ToolStripEx();
            this.tslUserLabel = new System.Windows.Forms.ToolStripLabel();
            this.tslUserCount = new System.Windows.Forms.ToolStripLabel();
            this.tslUserSpace = new System.Windows.Forms.ToolStripLabel();
            this.tlpContents = new System.Windows.Forms.TableLayoutPanel();
            this.pnlLecture = new System.Windows.Forms.Panel();
            this.tsrVideoAudioL = new LansaLin.ToolStripEx();
            this.tbsOn = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tsbAudioSource = new System.Windows.Forms.ToolStripSplitButton();
            this.tsbScreenSelect = new System.Windows.Forms.ToolStripSplitButton();
            this.tsbMP4 = new System.Windows.Forms.ToolStripButton();
            this.tslAVSpace = new System.Windows.Forms.ToolStripLabel();
            this.tslTime = new System.Windows.Forms.ToolStripLabel();
            this.tsbRecord = new System.Windows.Forms.ToolStripButton();
            this.pnlVod = new System.Windows.Forms.Panel();
            this.tsrVod = new LansaLin.ToolStripEx();
            this.tsbVodSkipBack = new System.Windows.Forms.ToolStripButton();
            this.tsbVodPlay = new System.Windows.Forms.ToolStripButton();
            this.tsbVodPause = new System.Windows.Forms.ToolStripButton();
            this.tsbVodFF = new System.Windows.Forms.ToolStripButton();
            this.tsbVodSkipForward = new System.Windows.Forms.ToolStripButton();
            this.tspProgress = new LansaLin.ToolStripProgressBar();
            this.tslVodTime = new System.Windows.Forms.ToolStripLabel();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.tsrInfo = new LansaLin.ToolStripEx();
            this.tsdMenu = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmsLansaLin = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmKorean = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmEnglish = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmChinese = new System.Windows.Forms.ToolStripMenuItem();
            this.tssLansaLin = new System.Windows.Forms.ToolStripSeparator();
            this.tsmExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tslLectureInfo = new System.Windows.Forms.ToolStripLabel();
            this.tsbPopShare = new System.Windows.Forms.ToolStripButton();
            this.tsbPopChat = new System.Windows.Forms.ToolStripButton();
            this.pnlVideoAudio = new System.Windows.Forms.Panel();
            this.flpVideo = new System.Windows.Forms.FlowLayoutPanel();
            this.avpIn = new LansaLin.AVPanel();
            this.avpOut2 = new LansaLin.AVPanel();
            this.cmsAVPanel = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmAvpUserName = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmAvpKickout = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmAvpOff = new System.Windows.Forms.ToolStripMenuItem();
            this.avpOut3 = new LansaLin.AVPanel();
            this.avpOut4 = new LansaLin.AVPanel();
            this.avpOut5 = new LansaLin.AVPanel();
            this.avpOut6 = new LansaLin.AVPanel();
            this.avpOut7 = new LansaLin.AVPanel();
            this.avpOut0 = new LansaLin.AVPanel();
            this.avpOut1 = new LansaLin.AVPanel();
            this.avpOut8 = new LansaLin.AVPanel();
            this.avpOut9 = new LansaLin.AVPanel();
            this.avpOut10 = new LansaLin.AVPanel();
            this.avpOut11 = new LansaLin.AVPanel();
            this.avpOut12 = new LansaLin.AVPanel();
            this.avpOut13 = new LansaLin.AVPanel();
            this.avpOut14 = new LansaLin.AVPanel();
            this.avpOut15 = new LansaLin.AVPanel();
            this.webAd = new System.Windows.Forms.WebBrowser();
            this.tmrMainTask = new System.Windows.Forms.Timer(this.components);
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.imlScreenObject = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.spcChatList)).BeginInit();
            this.spcChatList.Panel1.SuspendLayout();
            this.spcChatList.Panel2.SuspendLayout();
            this.spcChatList.SuspendLayout();
            this.pnlControl.SuspendLayout();
            this.cmsUsers.SuspendLayout();
            this.tsrControl.SuspendLayout();
            this.tlpContents.SuspendLayout();
            this.pnlLecture.SuspendLayout();
            this.tsrVideoAudioL.SuspendLayout();
            this.pnlVod.SuspendLayout();
            this.tsrVod.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            this.tsrInfo.SuspendLayout();
            this.cmsLansaLin.SuspendLayout();
            this.pnlVideoAudio.SuspendLayout();
            this.flpVideo.SuspendLayout();
            this.cmsAVPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // spcChatList
            // 
            this.spcChatList.BackColor = System.Drawing.Color.LightGray;
            resources.ApplyResources(this.spcChatList, "spcChatList");
            this.spcChatList.Name = "spcChatList";
            // 
            // spcChatList.Panel1
            // 
            this.spcChatList.Panel1.Controls.Add(this.cbChatBox);
            this.spcChatList.Panel1.ForeColor = System.Drawing.Color.CadetBlue;
            resources.ApplyResources(this.spcChatList.Panel1, "spcChatList.Panel1");
            this.spcChatList.Panel1.Resize += new System.EventHandler(this.spcChatList_Panel1_Resize);
            // 
            // spcChatList.Panel2
            // 
            this.spcChatList.Panel2.Controls.Add(this.pnlControl);
            resources.ApplyResources(this.spcChatList.Panel2, "spcChatList.Panel2");
            this.spcChatList.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.spcContent_SplitterMoved);
            // 
            // cbChatBox
            // 
            resources.ApplyResources(this.cbChatBox, "cbChatBox");
            this.cbChatBox.Name = "cbChatBox";
            this.cbChatBox.SplitView = false;
            // 
            // pnlControl
            // 
            this.pnlControl.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlControl.Controls.Add(this.lvExUsers);
            this.pnlControl.Controls.Add(this.tsrControl);
            resources.ApplyResources(this.pnlControl, "pnlControl");
            this.pnlControl.Name = "pnlControl";
            this.pnlControl.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlContents_Paint);
            // 
            // lvExUsers
            // 
            this.lvExUsers.AutoArrange = false;
            this.lvExUsers.BackColor = System.Drawing.Color.White;
            this.lvExUsers.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvExUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName,
            this.chLogInTime,
            this.chMute});
            this.lvExUsers.ContextMenuStrip = this.cmsUsers;
            this.lvExUsers.ControlPadding = 0;
            resources.ApplyResources(this.lvExUsers, "lvExUsers");
            this.lvExUsers.FullRowSelect = true;
            this.lvExUsers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvExUsers.HideSelection = false;
            this.lvExUsers.MultiSelect = false;
            this.lvExUsers.Name = "lvExUsers";
            this.lvExUsers.OwnerDraw = true;
            this.lvExUsers.ShowGroups = false;
            this.lvExUsers.SmallImageList = this.imlDummy;
            this.lvExUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvExUsers.UseCompatibleStateImageBehavior = false;
            this.lvExUsers.View = System.Windows.Forms.View.Details;
            this.lvExUsers.Resize += new System.EventHandler(this.lvExUsers_Resize);
            // 
            // chName
            // 
            resources.ApplyResources(this.chName, "chName");
            // 
            // chLogInTime
            // 
            resources.ApplyResources(this.chLogInTime, "chLogInTime");
            // 
            // chMute
            // 
            resources.ApplyResources(this.chMute, "chMute");
            // 
            // cmsUsers
            // 
            this.cmsUsers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmChatFilter,
            this.tsmChatSecret,
            this.tsmUserMute,
            this.tsmUserOut,
            this.tsmUserOnAir,
            this.tsmSetSubTeacher});
            this.cmsUsers.Name = "cmsChatView";
            resources.ApplyResources(this.cmsUsers, "cmsUsers");
            this.cmsUsers.Opening += new System.ComponentModel.CancelEventHandler(this.cmsUsers_Opening);
            // 
            // tsmChatFilter
            // 
            this.tsmChatFilter.Name = "tsmChatFilter";
            resources.ApplyResources(this.tsmChatFilter, "tsmChatFilter");
            this.tsmChatFilter.Click += new System.EventHandler(this.tsmChatFilter_Click);
            // 
            // tsmChatSecret
            // 
            this.tsmChatSecret.Name = "tsmChatSecret";
            resources.ApplyResources(this.tsmChatSecret, "tsmChatSecret");
            this.tsmChatSecret.Click += new System.EventHandler(this.tsmChatSecret_Click);
            // 
            // tsmUserMute
            // 
            this.tsmUserMute.Name = "tsmUserMute";
            resources.ApplyResources(this.tsmUserMute, "tsmUserMute");
            this.tsmUserMute.Click += new System.EventHandler(this.tsmUserMute_Click);
            // 
            // tsmUserOut
            // 
            this.tsmUserOut.Name = "tsmUserOut";
            resources.ApplyResources(this.tsmUserOut, "tsmUserOut");
            this.tsmUserOut.Click += new System.EventHandler(this.tsmUserOut_Click);
            // 
            // tsmUserOnAir
            // 
            this.tsmUserOnAir.Name = "tsmUserOnAir";
            resources.ApplyResources(this.tsmUserOnAir, "tsmUserOnAir");
            this.tsmUserOnAir.Click += new System.EventHandler(this.tsmUserOnAir_Click);
            // 
            // tsmSetSubTeacher
            // 
            resources.ApplyResources(this.tsmSetSubTeacher, "tsmSetSubTeacher");
            this.tsmSetSubTeacher.Name = "tsmSetSubTeacher";
            this.tsmSetSubTeacher.Click += new System.EventHandler(this.tsmSetSubTeacher_Click);
            // 
            // imlDummy
            // 
            this.imlDummy.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.imlDummy, "imlDummy");
            this.imlDummy.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // tsrControl
            // 
            this.tsrControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.tsrControl.CanOverflow = false;
            this.tsrControl.ClickThrough = true;
            this.tsrControl.GripMargin = new System.Windows.Forms.Padding(0);
            this.tsrControl.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsrControl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tslUserLabel,
            this.tslUserCount,
            this.tslUserSpace});
            resources.ApplyResources(this.tsrControl, "tsrControl");
            this.tsrControl.Name = "tsrControl";
            this.tsrControl.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.tsrControl.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsrControl_ItemClicked);
            this.tsrControl.Resize += new System.EventHandler(this.tsrControl_Resize);
            // 
            // tslUserLabel
            // 
            resources.ApplyResources(this.tslUserLabel, "tslUserLabel");
            this.tslUserLabel.BackgroundImage = global::LansaLin.LansaLinRes.ico_student_count;
            this.tslUserLabel.ForeColor = System.Drawing.Color.Silver;
            this.tslUserLabel.Margin = new System.Windows.Forms.Padding(0);
            this.tslUserLabel.Name = "tslUserLabel";
            // 
            // tslUserCount
            // 
            resources.ApplyResources(this.tslUserCount, "tslUserCount");
            this.tslUserCount.Name = "tslUserCount";
            // 
            // tslUserSpace
            // 
            resources.ApplyResources(this.tslUserSpace, "tslUserSpace");
            this.tslUserSpace.Name = "tslUserSpace";
            // 
            // tlpContents
            // 
            this.tlpContents.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            resources.ApplyResources(this.tlpContents, "tlpContents");
            this.tlpContents.Controls.Add(this.pnlLecture, 0, 0);
            this.tlpContents.Controls.Add(this.pnlVod, 0, 1);
            this.tlpContents.Controls.Add(this.pnlInfo, 0, 2);
            this.tlpContents.Controls.Add(this.pnlVideoAudio, 0, 3);
            this.tlpContents.Controls.Add(this.spcChatList, 0, 4);
            this.tlpContents.Controls.Add(this.webAd, 0, 5);
            this.tlpContents.Cursor = System.Windows.Forms.Cursors.Default;
            this.tlpContents.Name = "tlpContents";
            // 
            // pnlLecture
            // 
            this.pnlLecture.Controls.Add(this.tsrVideoAudioL);
            resources.ApplyResources(this.pnlLecture, "pnlLecture");
            this.pnlLecture.Name = "pnlLecture";
            // 
            // tsrVideoAudioL
            // 
            this.tsrVideoAudioL.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.tsrVideoAudioL.CanOverflow = false;
            this.tsrVideoAudioL.ClickThrough = true;
            resources.ApplyResources(this.tsrVideoAudioL, "tsrVideoAudioL");
            this.tsrVideoAudioL.GripMargin = new System.Windows.Forms.Padding(0);
            this.tsrVideoAudioL.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsrVideoAudioL.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbsOn,
            this.toolStripLabel1,
            this.tsbAudioSource,
            this.tsbScreenSelect,
            this.tsbMP4,
            this.tslAVSpace,
            this.tslTime,
            this.tsbRecord});
            this.tsrVideoAudioL.Name = "tsrVideoAudioL";
            this.tsrVideoAudioL.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.tsrVideoAudioL.Resize += new System.EventHandler(this.tsrVideoAudioL_Resize);
            // 
            // tbsOn
            // 
            this.tbsOn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbsOn.Image = global::LansaLin.LansaLinRes.icon_off_G;
            resources.ApplyResources(this.tbsOn, "tbsOn");
            this.tbsOn.Name = "tbsOn";
            this.tbsOn.Click += new System.EventHandler(this.tbsOnAir_Click);
            // 
            // toolStripLabel1
            // 
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            this.toolStripLabel1.Name = "toolStripLabel1";
            // 
            // tsbAudioSource
            // 
            resources.ApplyResources(this.tsbAudioSource, "tsbAudioSource");
            this.tsbAudioSource.AutoSize = true;
            this.tsbAudioSource.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.tsbAudioSource.Image = global::LansaLin.LansaLinRes.icon_audio;
            this.tsbAudioSource.Name = "tsbAudioSource";
            this.tsbAudioSource.ButtonClick += new System.EventHandler(this.tsbAudioSource_ButtonClick);
            this.tsbAudioSource.DropDownOpening += new System.EventHandler(this.tsbAudioSource_DropDownOpening);
            // 
            // tsbScreenSelect
            // 
            resources.ApplyResources(this.tsbScreenSelect, "tsbScreenSelect");
            this.tsbScreenSelect.AutoSize = true;
            this.tsbScreenSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.tsbScreenSelect.Image = global::LansaLin.LansaLinRes.icon_remote;
            this.tsbScreenSelect.Name = "tsbScreenSelect";
            this.tsbScreenSelect.ButtonClick += new System.EventHandler(this.tsbScreenSelect_ButtonClick);
            this.tsbScreenSelect.DropDownOpening += new System.EventHandler(this.tsbScreenSelect_DropDownOpening);
            // 
            // tsbMP4
            // 
            this.tsbMP4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMP4.Image = global::LansaLin.LansaLinRes.icon_off_G;
            resources.ApplyResources(this.tsbMP4, "tsbMP4");
            this.tsbMP4.Name = "tsbMP4";
            // 
            // tslAVSpace
            // 
            resources.ApplyResources(this.tslAVSpace, "tslAVSpace");
            this.tslAVSpace.Name = "tslAVSpace";
            this.tslAVSpace.Click += new System.EventHandler(this.tslAVSpace_Click);
            // 
            // tslTime
            // 
            resources.ApplyResources(this.tslTime, "tslTime");
            this.tslTime.ForeColor = System.Drawing.Color.DarkRed;
            this.tslTime.Name = "tslTime";
            // 
            // tsbRecord
            // 
            this.tsbRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRecord.Image = global::LansaLin.LansaLinRes.icon_record;
            resources.ApplyResources(this.tsbRecord, "tsbRecord");
            this.tsbRecord.Name = "tsbRecord";
            this.tsbRecord.Click += new System.EventHandler(this.tsbRecord_Click);
            // 
            // pnlVod
            // 
            this.pnlVod.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlVod.Controls.Add(this.tsrVod);
            resources.ApplyResources(this.pnlVod, "pnlVod");
            this.pnlVod.Name = "pnlVod";
            // 
            // tsrVod
            // 
            this.tsrVod.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.tsrVod.CanOverflow = false;
            this.tsrVod.ClickThrough = true;
            resources.ApplyResources(this.tsrVod, "tsrVod");
            this.tsrVod.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsrVod.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbVodSkipBack,
            this.tsbVodPlay,
            this.tsbVodPause,
            this.tsbVodFF,
            this.tsbVodSkipForward,
            this.tspProgress,
            this.tslVodTime});
            this.tsrVod.Name = "tsrVod";
            this.tsrVod.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // tsbVodSkipBack
            // 
            this.tsbVodSkipBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbVodSkipBack.Image = global::LansaLin.LansaLinRes.icon_vod_skip_rw;
            resources.ApplyResources(this.tsbVodSkipBack, "tsbVodSkipBack");
            this.tsbVodSkipBack.Name = "tsbVodSkipBack";
            this.tsbVodSkipBack.Click += new System.EventHandler(this.tsbVodSkipBack_Click);
            // 
            // tsbVodPlay
            // 
            this.tsbVodPlay.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbVodPlay.Image = global::LansaLin.LansaLinRes.icon_play;
            resources.ApplyResources(this.tsbVodPlay, "tsbVodPlay");
            this.tsbVodPlay.Name = "tsbVodPlay";
            this.tsbVodPlay.Click += new System.EventHandler(this.tsbVodPlay_Click);
            // 
            // tsbVodPause
            // 
            this.tsbVodPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbVodPause.Image = global::LansaLin.LansaLinRes.icon_pause;
            resources.ApplyResources(this.tsbVodPause, "tsbVodPause");
            this.tsbVodPause.Name = "tsbVodPause";
            this.tsbVodPause.Click += new System.EventHandler(this.tsbVodPause_Click);
            // 
            // tsbVodFF
            // 
            this.tsbVodFF.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbVodFF.Image = global::LansaLin.LansaLinRes.icon_FF;
            resources.ApplyResources(this.tsbVodFF, "tsbVodFF");
            this.tsbVodFF.Name = "tsbVodFF";
            this.tsbVodFF.Click += new System.EventHandler(this.tsbVodFF_Click);
            // 
            // tsbVodSkipForward
            // 
            this.tsbVodSkipForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbVodSkipForward.Image = global::LansaLin.LansaLinRes.icon_vod_skip_ff;
            resources.ApplyResources(this.tsbVodSkipForward, "tsbVodSkipForward");
            this.tsbVodSkipForward.Name = "tsbVodSkipForward";
            this.tsbVodSkipForward.Click += new System.EventHandler(this.tsbVodSkipForward_Click);
            // 
            // tspProgress
            // 
            resources.ApplyResources(this.tspProgress, "tspProgress");
            this.tspProgress.BarOffImage = global::LansaLin.LansaLinRes.img_volumebaroff;
            this.tspProgress.BarOnImage = global::LansaLin.LansaLinRes.img_volumebaron;
            this.tspProgress.BarONoneImage = global::LansaLin.LansaLinRes.img_volumebar_none;
            this.tspProgress.Name = "tspProgress";
            this.tspProgress.Value = 0;
            // 
            // tslVodTime
            // 
            this.tslVodTime.Name = "tslVodTime";
            resources.ApplyResources(this.tslVodTime, "tslVodTime");
            // 
            // pnlInfo
            // 
            this.pnlInfo.Controls.Add(this.tsrInfo);
            resources.ApplyResources(this.pnlInfo, "pnlInfo");
            this.pnlInfo.Name = "pnlInfo";
            // 
            // tsrInfo
            // 
            this.tsrInfo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.tsrInfo.CanOverflow = false;
            this.tsrInfo.ClickThrough = true;
            resources.ApplyResources(this.tsrInfo, "tsrInfo");
            this.tsrInfo.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsrInfo.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsdMenu,
            this.tslLectureInfo,
            this.tsbPopShare,
            this.tsbPopChat});
            this.tsrInfo.Name = "tsrInfo";
            this.tsrInfo.Resize += new System.EventHandler(this.tsrInfo_Resize);
            // 
            // tsdMenu
            // 
            this.tsdMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsdMenu.DropDown = this.cmsLansaLin;
            this.tsdMenu.Image = global::LansaLin.LansaLinRes.icon_menu;
            resources.ApplyResources(this.tsdMenu, "tsdMenu");
            this.tsdMenu.Name = "tsdMenu";
            this.tsdMenu.ShowDropDownArrow = false;
            this.tsdMenu.DropDownOpening += new System.EventHandler(this.tsdMenu_DropDownOpening);
            // 
            // cmsLansaLin
            // 
            this.cmsLansaLin.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmAbout,
            this.tsbConfig,
            this.tsmHelp,
            this.tsmLanguage,
            this.tssLansaLin,
            this.tsmExit});
            this.cmsLansaLin.Name = "cmsLansaLin";
            this.cmsLansaLin.OwnerItem = this.tsdMenu;
            resources.ApplyResources(this.cmsLansaLin, "cmsLansaLin");
            this.cmsLansaLin.Opening += new System.ComponentModel.CancelEventHandler(this.cmsLansaLin_Opening);
            // 
            // tsmAbout
            // 
            this.tsmAbout.Image = global::LansaLin.LansaLinRes.icon_lansalin1616;
            this.tsmAbout.Name = "tsmAbout";
            resources.ApplyResources(this.tsmAbout, "tsmAbout");
            this.tsmAbout.Click += new System.EventHandler(this.tsmAbout_Click);
            // 
            // tsbConfig
            // 
            this.tsbConfig.Image = global::LansaLin.LansaLinRes.icon_setting;
            resources.ApplyResources(this.tsbConfig, "tsbConfig");
            this.tsbConfig.Name = "tsbConfig";
            this.tsbConfig.Click += new System.EventHandler(this.tsbConfig_Click);
            // 
            // tsmHelp
            // 
            this.tsmHelp.Image = global::LansaLin.LansaLinRes.icon_help;
            this.tsmHelp.Name = "tsmHelp";
            resources.ApplyResources(this.tsmHelp, "tsmHelp");
            this.tsmHelp.Click += new System.EventHandler(this.tsmHelp_Click);
            // 
            // tsmLanguage
            // 
            this.tsmLanguage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmKorean,
            this.tsmEnglish,
            this.tsmChinese});
            this.tsmLanguage.Name = "tsmLanguage";
            resources.ApplyResources(this.tsmLanguage, "tsmLanguage");
            // 
            // tsmKorean
            // 
            this.tsmKorean.Name = "tsmKorean";
            resources.ApplyResources(this.tsmKorean, "tsmKorean");
            this.tsmKorean.Tag = "ko";
            this.tsmKorean.Click += new System.EventHandler(this.tsmLanguage_Click);
            // 
            // tsmEnglish
            // 
            this.tsmEnglish.Name = "tsmEnglish";
            resources.ApplyResources(this.tsmEnglish, "tsmEnglish");
            this.tsmEnglish.Tag = "en";
            this.tsmEnglish.Click += new System.EventHandler(this.tsmLanguage_Click);
            // 
            // tsmChinese
            // 
            this.tsmChinese.Name = "tsmChinese";
            resources.ApplyResources(this.tsmChinese, "tsmChinese");
            this.tsmChinese.Tag = "zh-Hans";
            this.tsmChinese.Click += new System.EventHandler(this.tsmLanguage_Click);
            // 
            // tssLansaLin
            // 
            this.tssLansaLin.Name = "tssLansaLin";
            resources.ApplyResources(this.tssLansaLin, "tssLansaLin");
            // 
            // tsmExit
            // 
            this.tsmExit.Name = "tsmExit";
            resources.ApplyResources(this.tsmExit, "tsmExit");
            this.tsmExit.Click += new System.EventHandler(this.tsmExit_Click);
            // 
            // tslLectureInfo
            // 
            resources.ApplyResources(this.tslLectureInfo, "tslLectureInfo");
            this.tslLectureInfo.AutoToolTip = true;
            this.tslLectureInfo.Name = "tslLectureInfo";
            // 
            // tsbPopShare
            // 
            this.tsbPopShare.BackColor = System.Drawing.Color.Transparent;
            this.tsbPopShare.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbPopShare, "tsbPopShare");
            this.tsbPopShare.Image = global::LansaLin.LansaLinRes.icon_pop_forward_shareS;
            this.tsbPopShare.Name = "tsbPopShare";
            this.tsbPopShare.Click += new System.EventHandler(this.tsbPopShare_Click);
            // 
            // tsbPopChat
            // 
            this.tsbPopChat.BackColor = System.Drawing.Color.Transparent;
            this.tsbPopChat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbPopChat, "tsbPopChat");
            this.tsbPopChat.Image = global::LansaLin.LansaLinRes.icon_pop_forward_chatS;
            this.tsbPopChat.Name = "tsbPopChat";
            this.tsbPopChat.Click += new System.EventHandler(this.tsbPopChat_Click);
            // 
            // pnlVideoAudio
            // 
            this.pnlVideoAudio.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlVideoAudio.Controls.Add(this.flpVideo);
            resources.ApplyResources(this.pnlVideoAudio, "pnlVideoAudio");
            this.pnlVideoAudio.Name = "pnlVideoAudio";
            this.pnlVideoAudio.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlContents_Paint);
            // 
            // flpVideo
            // 
            this.flpVideo.Controls.Add(this.avpIn);
            this.flpVideo.Controls.Add(this.avpOut2);
            this.flpVideo.Controls.Add(this.avpOut3);
            this.flpVideo.Controls.Add(this.avpOut4);
            this.flpVideo.Controls.Add(this.avpOut5);
            this.flpVideo.Controls.Add(this.avpOut6);
            this.flpVideo.Controls.Add(this.avpOut7);
            this.flpVideo.Controls.Add(this.avpOut0);
            this.flpVideo.Controls.Add(this.avpOut1);
            this.flpVideo.Controls.Add(this.avpOut8);
            this.flpVideo.Controls.Add(this.avpOut9);
            this.flpVideo.Controls.Add(this.avpOut10);
            this.flpVideo.Controls.Add(this.avpOut11);
            this.flpVideo.Controls.Add(this.avpOut12);
            this.flpVideo.Controls.Add(this.avpOut13);
            this.flpVideo.Controls.Add(this.avpOut14);
            this.flpVideo.Controls.Add(this.avpOut15);
            resources.ApplyResources(this.flpVideo, "flpVideo");
            this.flpVideo.Name = "flpVideo";
            this.flpVideo.Resize += new System.EventHandler(this.flpVideo_Resize);
            // 
            // avpIn
            // 
            this.avpIn.AvMode = LansaLin.AVPanel.AVMODE.avIn;
            resources.ApplyResources(this.avpIn, "avpIn");
            this.avpIn.Mute = false;
            this.avpIn.Name = "avpIn";
            this.avpIn.OnPlay = false;
            this.avpIn.Pause = false;
            this.avpIn.Volume = 50;
            // 
            // avpOut2
            // 
            this.avpOut2.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut2.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut2, "avpOut2");
            this.avpOut2.Mute = false;
            this.avpOut2.Name = "avpOut2";
            this.avpOut2.OnPlay = false;
            this.avpOut2.Pause = false;
            this.avpOut2.Volume = 50;
            // 
            // cmsAVPanel
            // 
            this.cmsAVPanel.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmAvpUserName,
            this.toolStripSeparator2,
            this.tsmAvpKickout,
            this.tsmAvpOff});
            this.cmsAVPanel.Name = "cmsChatView";
            resources.ApplyResources(this.cmsAVPanel, "cmsAVPanel");
            this.cmsAVPanel.Opening += new System.ComponentModel.CancelEventHandler(this.cmsAVPanel_Opening);
            // 
            // tsmAvpUserName
            // 
            this.tsmAvpUserName.Image = global::LansaLin.LansaLinRes.icon_list_studentOn;
            this.tsmAvpUserName.Name = "tsmAvpUserName";
            resources.ApplyResources(this.tsmAvpUserName, "tsmAvpUserName");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // tsmAvpKickout
            // 
            this.tsmAvpKickout.Image = global::LansaLin.LansaLinRes.icon_elimination;
            this.tsmAvpKickout.Name = "tsmAvpKickout";
            resources.ApplyResources(this.tsmAvpKickout, "tsmAvpKickout");
            this.tsmAvpKickout.Click += new System.EventHandler(this.tsmAvpKickout_Click);
            // 
            // tsmAvpOff
            // 
            this.tsmAvpOff.Image = global::LansaLin.LansaLinRes.icon_novideo;
            this.tsmAvpOff.Name = "tsmAvpOff";
            resources.ApplyResources(this.tsmAvpOff, "tsmAvpOff");
            this.tsmAvpOff.Click += new System.EventHandler(this.tsmAvpOff_Click);
            // 
            // avpOut3
            // 
            this.avpOut3.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut3.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut3, "avpOut3");
            this.avpOut3.Mute = false;
            this.avpOut3.Name = "avpOut3";
            this.avpOut3.OnPlay = false;
            this.avpOut3.Pause = false;
            this.avpOut3.Volume = 50;
            // 
            // avpOut4
            // 
            this.avpOut4.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut4.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut4, "avpOut4");
            this.avpOut4.Mute = false;
            this.avpOut4.Name = "avpOut4";
            this.avpOut4.OnPlay = false;
            this.avpOut4.Pause = false;
            this.avpOut4.Volume = 50;
            // 
            // avpOut5
            // 
            this.avpOut5.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut5.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut5, "avpOut5");
            this.avpOut5.Mute = false;
            this.avpOut5.Name = "avpOut5";
            this.avpOut5.OnPlay = false;
            this.avpOut5.Pause = false;
            this.avpOut5.Volume = 50;
            // 
            // avpOut6
            // 
            this.avpOut6.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut6.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut6, "avpOut6");
            this.avpOut6.Mute = false;
            this.avpOut6.Name = "avpOut6";
            this.avpOut6.OnPlay = false;
            this.avpOut6.Pause = false;
            this.avpOut6.Volume = 50;
            // 
            // avpOut7
            // 
            this.avpOut7.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut7.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut7, "avpOut7");
            this.avpOut7.Mute = false;
            this.avpOut7.Name = "avpOut7";
            this.avpOut7.OnPlay = false;
            this.avpOut7.Pause = false;
            this.avpOut7.Volume = 50;
            // 
            // avpOut0
            // 
            this.avpOut0.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut0.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut0, "avpOut0");
            this.avpOut0.Mute = false;
            this.avpOut0.Name = "avpOut0";
            this.avpOut0.OnPlay = false;
            this.avpOut0.Pause = false;
            this.avpOut0.Volume = 50;
            // 
            // avpOut1
            // 
            this.avpOut1.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut1.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut1, "avpOut1");
            this.avpOut1.Mute = false;
            this.avpOut1.Name = "avpOut1";
            this.avpOut1.OnPlay = false;
            this.avpOut1.Pause = false;
            this.avpOut1.Volume = 50;
            // 
            // avpOut8
            // 
            this.avpOut8.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut8.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut8, "avpOut8");
            this.avpOut8.Mute = false;
            this.avpOut8.Name = "avpOut8";
            this.avpOut8.OnPlay = false;
            this.avpOut8.Pause = false;
            this.avpOut8.Volume = 50;
            // 
            // avpOut9
            // 
            this.avpOut9.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut9.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut9, "avpOut9");
            this.avpOut9.Mute = false;
            this.avpOut9.Name = "avpOut9";
            this.avpOut9.OnPlay = false;
            this.avpOut9.Pause = false;
            this.avpOut9.Volume = 50;
            // 
            // avpOut10
            // 
            this.avpOut10.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut10.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut10, "avpOut10");
            this.avpOut10.Mute = false;
            this.avpOut10.Name = "avpOut10";
            this.avpOut10.OnPlay = false;
            this.avpOut10.Pause = false;
            this.avpOut10.Volume = 50;
            // 
            // avpOut11
            // 
            this.avpOut11.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut11.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut11, "avpOut11");
            this.avpOut11.Mute = false;
            this.avpOut11.Name = "avpOut11";
            this.avpOut11.OnPlay = false;
            this.avpOut11.Pause = false;
            this.avpOut11.Volume = 50;
            // 
            // avpOut12
            // 
            this.avpOut12.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut12.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut12, "avpOut12");
            this.avpOut12.Mute = false;
            this.avpOut12.Name = "avpOut12";
            this.avpOut12.OnPlay = false;
            this.avpOut12.Pause = false;
            this.avpOut12.Volume = 50;
            // 
            // avpOut13
            // 
            this.avpOut13.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut13.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut13, "avpOut13");
            this.avpOut13.Mute = false;
            this.avpOut13.Name = "avpOut13";
            this.avpOut13.OnPlay = false;
            this.avpOut13.Pause = false;
            this.avpOut13.Volume = 50;
            // 
            // avpOut14
            // 
            this.avpOut14.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut14.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut14, "avpOut14");
            this.avpOut14.Mute = false;
            this.avpOut14.Name = "avpOut14";
            this.avpOut14.OnPlay = false;
            this.avpOut14.Pause = false;
            this.avpOut14.Volume = 50;
            // 
            // avpOut15
            // 
            this.avpOut15.AvMode = LansaLin.AVPanel.AVMODE.avOut;
            this.avpOut15.ContextMenuStrip = this.cmsAVPanel;
            resources.ApplyResources(this.avpOut15, "avpOut15");
            this.avpOut15.Mute = false;
            this.avpOut15.Name = "avpOut15";
            this.avpOut15.OnPlay = false;
            this.avpOut15.Pause = false;
            this.avpOut15.Volume = 50;
            // 
            // webAd
            // 
            this.webAd.AllowNavigation = false;
            this.webAd.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.webAd, "webAd");
            this.webAd.IsWebBrowserContextMenuEnabled = false;
            this.webAd.Name = "webAd";
            this.webAd.ScriptErrorsSuppressed = true;
            this.webAd.ScrollBarsEnabled = false;
            this.webAd.TabStop = false;
            this.webAd.WebBrowserShortcutsEnabled = false;
            // 
            // tmrMainTask
            // 
            this.tmrMainTask.Tick += new System.EventHandler(this.tmrMainTask_Tick);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Name = "toolStripButton1";
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Name = "toolStripButton2";
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            // 
            // imlScreenObject
            // 
            this.imlScreenObject.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.imlScreenObject, "imlScreenObject");
            this.imlScreenObject.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // frmMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.Controls.Add(this.tlpContents);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Move += new System.EventHandler(this.frmMain_Move);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.spcChatList.Panel1.ResumeLayout(false);
            this.spcChatList.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spcChatList)).EndInit();
            this.spcChatList.ResumeLayout(false);
            this.pnlControl.ResumeLayout(false);
            this.pnlControl.PerformLayout();
            this.cmsUsers.ResumeLayout(false);
            this.tsrControl.ResumeLayout(false);
            this.tsrControl.PerformLayout();
            this.tlpContents.ResumeLayout(false);
            this.pnlLecture.ResumeLayout(false);
            this.pnlLecture.PerformLayout();
            this.tsrVideoAudioL.ResumeLayout(false);
            this.tsrVideoAudioL.PerformLayout();
            this.pnlVod.ResumeLayout(false);
            this.pnlVod.PerformLayout();
            this.tsrVod.ResumeLayout(false);
            this.tsrVod.PerformLayout();
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            this.tsrInfo.ResumeLayout(false);
            this.tsrInfo.PerformLayout();
            this.cmsLansaLin.ResumeLayout(false);
            this.pnlVideoAudio.ResumeLayout(false);
            this.flpVideo.ResumeLayout(false);
            this.cmsAVPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
