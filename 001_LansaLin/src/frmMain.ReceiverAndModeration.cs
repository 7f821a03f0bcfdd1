/*
 * Handles the receive-side volume and mute, the teacher's kick and kick-list dialogs, the server
 * moderation messages that fill that list, and the split layout that docks a student's screen
 * receiver next to the studio pages. ShowParticipantKickList stores its window and list in
 * kickListWindow and kickListView, HandleParticipantModerationMessage writes rows into that list
 * while it is open, and FormClosed clears both fields. BuildStudioReceiverLayout creates the split
 * container, and EmbedStudentReceiver and HideStudentReceiverPane then move the receiver host
 * between its panels. FitStudioMainToDetachedChat saves the window's width, minimum size and state
 * once, and RestoreStudioMainWidthAfterDock puts them back when the receiver is docked again.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using LansaLin.Client;
using System.Text;
using System.Collections.Specialized;
using System.Globalization;
using System.Drawing;

using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Linq;

namespace LansaLin
{
    partial class frmMain : AntdUI.Window
    {
        /// <summary>
        /// The one open kick-list window. ShowParticipantKickList activates it instead of opening a
        /// second one, and its FormClosed handler sets it back to null.
        /// </summary>
        private StudioWindow kickListWindow;
        /// <summary>
        /// List that receives kick-list rows. While it is null or disposed,
        /// HandleParticipantModerationMessage still consumes kick messages but drops them.
        /// </summary>
        private ListView kickListView;
        private SplitContainer studioReceiverSplit;
        private Panel studioReceiverHost;
        private Panel studioReceiverTools;
        /// <summary>
        /// Side the receiver host was last placed on. HideStudentReceiverPane collapses that side
        /// of the split.
        /// </summary>
        private bool studioReceiverPaneOnLeft;
        private StudioReceiverDockButton studioForceReceiverDock;
        /// <summary>
        /// Window width saved before the main form is narrowed to the chat column. Null means
        /// nothing is saved, so only the first fit records it and a restore happens at most once
        /// per fit.
        /// </summary>
        private int? studioMainWidthBeforeDetach;
        /// <summary>
        /// Saved together with the width and the window state, and restored in the same call.
        /// </summary>
        private Size studioMainMinimumBeforeDetach;
        private FormWindowState studioMainStateBeforeDetach;

        private const int VOD_PLAYTIME_DIV = 1000; //밀리초단위를 초단위로 나눠주는 값으로 사용

        private frmScreen myScreenForm;
        private frmChatPop myfrmChatPop;
        private int chatPopInFormHeight;
        IPEndPoint FrontEndEp;

        public VideoAudioIn myVideoAudioIn;
        int myFrameCount;
        public AVPanel[] myAVPOut;

        bool myLastIsReady;
        private NewVideoAudioOut[] myVideoAudioOut;

        long myLastVodActionMilliSec;
        long myLastUpdateTicks;

        bool myOnChatPop;
        long myRecordTimeLimit;
        long myRecordTimeWarning;
        bool myChatDisable;
        bool myRectDisable;

        private String[] args;

        private bool connectionInitializationStarted;
        private bool studioShutdownStarted;
        private bool studioMainTickRunning;
        private bool myDisableAllOnUpdate;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tlpContents;
        private System.Windows.Forms.Panel pnlControl;
        private ToolStripEx tsrVideoAudioL;
        private System.Windows.Forms.ToolStripButton tsbVideoAudioHangup;
        private ToolStripEx tsrControl;
        private System.Windows.Forms.ToolStripLabel tslUserLabel;
        private System.Windows.Forms.ToolStripLabel tslUserCount;
        private System.Windows.Forms.Timer tmrMainTask;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ImageList imlScreenObject;
        private System.Windows.Forms.SplitContainer spcChatList;
        private System.Windows.Forms.ToolStripButton tbsOn;
        private System.Windows.Forms.Panel pnlInfo;
        private ToolStripEx tsrInfo;
        public System.Windows.Forms.ToolStripLabel tslLectureInfo;
        private System.Windows.Forms.Panel pnlVod;
        private ToolStripEx tsrVod;
        private System.Windows.Forms.ToolStripButton tsbVodFF;
        private System.Windows.Forms.ToolStripButton tsbVodPlay;
        private System.Windows.Forms.ToolStripButton tsbVodPause;
        private System.Windows.Forms.ToolStripSplitButton tsbAudioSource;
        private System.Windows.Forms.ToolStripSplitButton tsbScreenSelect;
        private System.Windows.Forms.Panel pnlLecture;
        public AVPanel avpIn;
        private AVPanel avpOut0;
        private AVPanel avpOut1;
        private AVPanel avpOut2;
        private AVPanel avpOut3;
        private System.Windows.Forms.ToolStripLabel tslAVSpace;
        private System.Windows.Forms.ToolStripButton tsbVodSkipBack;
        private System.Windows.Forms.ToolStripButton tsbVodSkipForward;
        public ToolStripProgressBar tspProgress;
        public System.Windows.Forms.ToolStripLabel tslVodTime;
        public ChatBox cbChatBox;
        private System.Windows.Forms.ColumnHeader chName;
        private System.Windows.Forms.ColumnHeader chLogInTime;
        private System.Windows.Forms.ColumnHeader chMute;
        private System.Windows.Forms.ContextMenuStrip cmsUsers;
        private System.Windows.Forms.ToolStripMenuItem tsmChatFilter;
        private System.Windows.Forms.ToolStripMenuItem tsmChatSecret;
        private System.Windows.Forms.ToolStripMenuItem tsmUserMute;
        private System.Windows.Forms.ToolStripMenuItem tsmUserOut;
        private System.Windows.Forms.ToolStripMenuItem tsmUserOnAir;
        private ListViewEx lvExUsers;
        private System.Windows.Forms.ToolStripButton tsbRecord;
        private System.Windows.Forms.ContextMenuStrip cmsAVPanel;
        private System.Windows.Forms.ToolStripMenuItem tsmAvpUserName;
        private System.Windows.Forms.ToolStripMenuItem tsmAvpKickout;
        private System.Windows.Forms.ToolStripMenuItem tsmAvpOff;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ContextMenuStrip cmsLansaLin;
        private System.Windows.Forms.ToolStripMenuItem tsmAbout;
        private System.Windows.Forms.ToolStripMenuItem tsmHelp;
        private System.Windows.Forms.ToolStripSeparator tssLansaLin;
        private System.Windows.Forms.ToolStripMenuItem tsmExit;
        private System.Windows.Forms.ImageList imlDummy;
        public System.Windows.Forms.FlowLayoutPanel flpVideo;
        private System.Windows.Forms.Panel pnlVideoAudio;
        private System.Windows.Forms.ToolStripButton tsbPopShare;
        private System.Windows.Forms.ToolStripButton tsbPopChat;
        private AVPanel avpOut4;
        private AVPanel avpOut5;
        private AVPanel avpOut6;
        private AVPanel avpOut7;
        private System.Windows.Forms.ToolStripMenuItem tsbConfig;
        private System.Windows.Forms.ToolStripDropDownButton tsdMenu;
        private System.Windows.Forms.WebBrowser webAd;
        private System.Windows.Forms.ToolStripMenuItem tsmSetSubTeacher;
        private System.Windows.Forms.ToolStripMenuItem tsmLanguage;
        private System.Windows.Forms.ToolStripMenuItem tsmKorean;
        private System.Windows.Forms.ToolStripMenuItem tsmEnglish;
        private System.Windows.Forms.ToolStripMenuItem tsmChinese;
        private System.Windows.Forms.ToolStripLabel tslUserSpace;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripLabel tslTime;
        private AVPanel avpOut8;
        private AVPanel avpOut9;
        private AVPanel avpOut10;
        private AVPanel avpOut11;
        private AVPanel avpOut12;
        private AVPanel avpOut13;
        private AVPanel avpOut14;
        private AVPanel avpOut15;
        private System.Windows.Forms.ToolStripButton tsbMP4;
        private VodPlayerControls studioVodControls;
        private VodPlayerControls studioDetachedVodControls;
        private bool studioVodReceiverDetached;
        private bool studioVodRepeat;
        private bool studioVodLoopPending;
        private bool studioVodStopPending;
        private bool studioVodResetPending;
        private bool studioVodRestartPending;
        private bool studioVodEofPausePending;

        private System.Windows.Forms.Panel studentMicrophonePanel;
        private StudioButton studentMicrophoneSelect;
        private StudioButton studentMicrophoneToggle;
        private System.Windows.Forms.Label studioSystemStatus;
        private System.Windows.Forms.Label studioRoleLabel;
        private System.Windows.Forms.Label studioParticipantCount;
        private System.Windows.Forms.Label studioCaptureStatus;
        private NativeChatInput studioLectureTitleInput;
        private string studioLastLectureTitle;
        private StudioButton studioMicrophoneSelector;
        private System.Windows.Forms.Label studioScreenSelection;
        private string studioSelectedScreenName;
        private StudioButton modernTransmitButton;
        private StudioButton modernMicrophoneButton;
        private StudioButton modernScreenButton;
        private StudioButton studioAllChatButton;
        private StudioMenuPage studioBroadcastPanel;
        private StudioButton studioChatFontOptions;
        private System.Windows.Forms.Panel studioSidebar;
        private System.Windows.Forms.Panel studioPages;
        private System.Windows.Forms.Control studioChatPage;
        private System.Windows.Forms.Control studioManagementPage;
        private System.Windows.Forms.Control studioParticipants;
        private System.Windows.Forms.Form studioParticipantsPopup;
        private System.Windows.Forms.Label studioChatEmptyState;
        private System.Windows.Forms.ToolTip studioToolTip;
        private System.Windows.Forms.Label studioLectureTitle;
        private StudioCard studioVodBadge;
        private Action studioArrangeTitleBar;
        private StudioButton studioChatNav;
        private StudioButton studioAccountNav;
        private System.Windows.Forms.Control studioAccountPage;
        private System.Windows.Forms.Form studioAccountPopup;
        private frmConfig studioPreferences;
        private StudioButton studioPreferencesNav;
        private System.Windows.Forms.Label studioAccountName;
        private System.Windows.Forms.Label studioAccountRole;
        private System.Windows.Forms.Label studioAccountStatus;
        private bool studioWindowBoundsApplied;
        private System.Windows.Forms.Panel studioRoot;
        private System.Windows.Forms.Panel studioCenterHost;
        private bool studioActionRunning;
        private bool studioStudentTickLogged;
        private bool studioReceiverJoined;
        private bool studioReceiverOnLeft;
        private bool? studioTeacherLayout;
        private bool? studioVodChromeMode;

        private AntdUI.Switch studioConsoleMicrophone;
        private AntdUI.Switch studioConsoleScreen;
        private AntdUI.Slider studioConsoleTransmitVolume;
        private AntdUI.Slider studioConsoleReceiveVolume;
        private System.Windows.Forms.Label studioConsoleConnection;
        private System.Windows.Forms.Label studioConsoleBroadcastState;
        private System.Windows.Forms.Label studioConsoleFooterCount;
        private bool studioUpdatingConsoleVolumes;
        private bool studioUpdatingConsoleToggles;
        private System.Windows.Forms.PictureBox studioConsolePreview;
        private ScreenSourcePreview studioSourcePreview;
        private CompactBroadcastWindow compactBroadcast;
        private bool compactReady;
        private bool compactMicrophone;
        private bool compactScreen;
        private bool compactTransmitting;
        private bool compactDismissed;
        private System.Windows.Forms.Panel studioChatPane;
        private System.Windows.Forms.Panel studioWorkspace;
        private System.Windows.Forms.Panel studioMainContent;
        private StudioButton studioChatToggle;
        private StudioButton studioParticipantsAction;
        private Action studioArrangeChatHeaderActions;
        private const int StudioChatMaximumWidth = 300;
        private const int StudioChatMinimumWidth = 96;
        private StudioChatSplitter studioChatSplitter;
        private bool studioReceiverEmbedded;
        private System.Windows.Forms.ToolTip studioChatToggleTip;
        private System.Windows.Forms.Timer studioChatToggleTipDelay;

        /// <summary>
        /// Clamps the value to 0..100, so 150 becomes 100 and -5 becomes 0. It keeps the last
        /// non-zero level for unmuting, stores the level as invariant text under "volume", passes
        /// it to the VOD player and applies it to every live output panel.
        /// </summary>
        internal void ApplyReceiveVolume(int value)
        {
            value = Math.Max(0, Math.Min(100, value));
            int old = ReadReceiveVolume();
            // The restore level changes only when the current level is above zero. Muting while
            // already muted therefore keeps the earlier level, e.g. 70 → 0 → 0 still restores 70.
            if (old > 0) studioVodRestoreVolume = old;
            Config.Set("volume", value.ToString(CultureInfo.InvariantCulture));
            SyncVodVolume(value);
            if (myAVPOut == null) return;
            foreach (AVPanel panel in myAVPOut)
                if (panel != null && !panel.IsDisposed) panel.Volume = value;
        }

        /// <summary>
        /// Reads the stored level and falls back to 50 when the key is missing or cannot be parsed.
        /// Stored values out of range are clamped, so "250" reads as 100.
        /// </summary>
        internal static int ReadReceiveVolume()
        {
            int value;
            return int.TryParse(Config.Get("volume", "50"), out value)
                ? Math.Max(0, Math.Min(100, value))
                : 50;
        }

        /// <summary>
        /// Sets 0 when the volume is audible, otherwise sets the remembered level. Example: at 70
        /// the first toggle saves 70 and sets 0, and the second toggle sets 70 again.
        /// </summary>
        internal void ToggleReceiveMute()
        {
            ApplyReceiveVolume(ReadReceiveVolume() > 0 ? 0 : studioVodRestoreVolume);
        }

        /// <summary>
        /// Asks for an optional block length and sends the kick command. The client is captured
        /// before the modal dialog, and permission is checked before and after it. If the
        /// connection object changed or the right was lost while the dialog was open, nothing is
        /// sent.
        /// </summary>
        internal void RequestParticipantKick(uint key)
        {
            if (!ParticipantActionAllowed(key, 1)) return;
            IUIClient client = ClientVar.myClient;
            using (StudioWindow popup = NewModerationWindow("강퇴"))
            {
                TableLayoutPanel layout = new TableLayoutPanel()
                {
                    Dock = DockStyle.Fill,
                    Padding = new Padding(12),
                    ColumnCount = 1,
                    RowCount = 4
                };
                // Rows from top to bottom: the 40-pixel question, the 32-pixel minutes input, the
                // help text that takes the remaining height, and the 36-pixel button row.
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
                layout.Controls.Add(new Label() { Text = client.GetUserAlias(key) +
                    "님을 강퇴하시겠습니까?", Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
                // MaxLength only limits typing to 5 characters. The 1..10080 range is checked when
                // Kick is clicked.
                TextBox time = new TextBox() { Name = "kickMinutes", MaxLength = 5 };
                Panel inputSurface = new Panel() { Dock = DockStyle.Fill };
                inputSurface.Controls.Add(time);
                layout.Controls.Add(inputSurface, 0, 1);
                // Re-centres the single-line box vertically whenever its host or font changes, so
                // it stays centred after the theme and popup size are applied.
                inputSurface.SizeChanged += delegate
                {
                    NativeInputLayout.CenterSingleLine(time, inputSurface);
                };
                time.FontChanged += delegate
                {
                    NativeInputLayout.CenterSingleLine(time, inputSurface);
                };
                Label help = new Label() { Text =
                    "차단 시간(분): 빈칸은 서버 기본값 적용\r\n입력 범위: 1~10080분\r\n강퇴자의 공개 채팅도 삭제합니다.",
                    Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
                layout.Controls.Add(help, 0, 2);
                // Right-to-left flow puts the first-added Cancel at the right edge and Kick to its
                // left.
                FlowLayoutPanel actions = new FlowLayoutPanel()
                    { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                StudioButton cancel = new StudioButton()
                    { Text = "취소", Width = 80, Height = 30, DialogResult = DialogResult.Cancel };
                StudioButton confirm = new StudioButton() { Text = "강퇴", Width = 80, Height = 30 };
                actions.Controls.Add(cancel);
                actions.Controls.Add(confirm);
                layout.Controls.Add(actions, 0, 3);
                // Stays null unless Kick passes validation, and it is read only after the dialog
                // returns OK.
                string duration = null;
                confirm.Click += delegate
                {
                    string minutes = time.Text.Trim();
                    if (minutes.Length > 0)
                    {
                        uint parsedMinutes;
                        // NumberStyles.None rejects signs, spaces and group separators, so "+5", "
                        // 5" or "1,000" fail, as do 0 and anything above 10080. The help text is
                        // then replaced with the range message and the dialog stays open.
                        if (!uint.TryParse(minutes, NumberStyles.None, CultureInfo.InvariantCulture, out parsedMinutes) ||
                            parsedMinutes < 1 || parsedMinutes > 10080)
                        {
                            help.Text = "차단 시간은 1~10080분으로 입력하세요.\r\n비워두면 서버 기본값을 적용합니다.";
                            time.Focus();
                            return;
                        }
                    }
                    // An empty field gives no suffix, so the server applies its default. Otherwise
                    // minutes become seconds behind a space, e.g. "30" → " 1800". The largest
                    // allowed value gives 604800, which fits in uint.
                    duration = minutes.Length == 0 ? string.Empty :
                        " " + (uint.Parse(minutes, CultureInfo.InvariantCulture) * 60)
                            .ToString(CultureInfo.InvariantCulture);
                    // Setting DialogResult on the modal form closes it with OK.
                    popup.DialogResult = DialogResult.OK;
                };
                popup.Controls.Add(layout);
                ModernTheme.ApplyForm(popup);
                // Moving the Fill-docked layout to the front of the z-order makes it lay out last,
                // so it takes whatever space other docked children of the form leave.
                popup.Controls.SetChildIndex(layout, 0);
                ModernTheme.ApplyPopupSize(popup, UiPopupRole.Picker);
                popup.AcceptButton = confirm;
                popup.CancelButton = cancel;
                if (popup.ShowDialog(this) != DialogResult.OK || !ReferenceEquals(ClientVar.myClient, client) ||
                    !ParticipantActionAllowed(key, 1)) return;
                // The argument is "#", the participant key, and the optional duration, e.g. key 42
                // with 30 minutes gives "#42 1800".
                client.SendCommand(CHAT_COMMAND.KICK_FOR, "#" + key.ToString(
                    CultureInfo.InvariantCulture) + duration);
            }
        }

        /// <summary>
        /// Builds the shared chrome for the moderation dialogs: a fixed-title,
        /// non-resizable-by-buttons window centred on its owner and kept out of the taskbar. The
        /// caller owns disposal: the kick prompt uses a using block, and the kick list is added to
        /// components.
        /// </summary>
        private StudioWindow NewModerationWindow(string title)
        {
            StudioWindow window = new StudioWindow();
            window.Text = title;
            window.Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
            window.StartPosition = FormStartPosition.CenterParent;
            window.MaximizeBox = false;
            window.MinimizeBox = false;
            window.ShowIcon = false;
            window.ShowInTaskbar = false;
            return window;
        }

        /// <summary>
        /// Opens the non-modal list of blocked participants and requests its contents right after
        /// it is shown. The replies arrive as messages that HandleParticipantModerationMessage
        /// turns into rows.
        /// </summary>
        private void ShowParticipantKickList()
        {
            // Because && binds tighter than ||, this returns when the user is neither teacher nor
            // sub-teacher, or when there is no ready client.
            if (!Config.IsTeacher && !Config.IsSubTeacher || ClientVar.myClient == null ||
                !ClientVar.myClient.IsReady) return;
            if (kickListWindow != null && !kickListWindow.IsDisposed)
            {
                kickListWindow.Activate();
                return;
            }
            IUIClient client = ClientVar.myClient;
            StudioWindow window = NewModerationWindow("강퇴자 관리");
            kickListWindow = window;
            // Adding the window to components ties its disposal to the main form's container.
            components.Add(window);
            Panel root = new Panel() { Dock = DockStyle.Fill, Padding = new Padding(8) };
            ListView list = new ListView()
            {
                Name = "kickList",
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false
            };
            list.Columns.Add("참여자", 180);
            list.Columns.Add("남은 시간", 110);
            kickListView = list;
            list.SizeChanged += delegate
            {
                // Leaves room for a vertical scrollbar plus 4 pixels, then gives 3/5 of the width
                // to the name column and the rest to the time column. Example: a 300-pixel
                // remainder gives 180 and 120.
                int available = Math.Max(0, list.ClientSize.Width -
                    SystemInformation.VerticalScrollBarWidth - 4);
                list.Columns[0].Width = available * 3 / 5;
                list.Columns[1].Width = available - list.Columns[0].Width;
            };
            FlowLayoutPanel actions = new FlowLayoutPanel()
                { Dock = DockStyle.Bottom, Height = 38 };
            StudioButton refresh = new StudioButton()
                { Text = "새로고침", Width = 100, Height = 30 };
            StudioButton release = new StudioButton()
                { Text = "차단 해제", Width = 100, Height = 30, Enabled = false };
            actions.Controls.Add(refresh);
            actions.Controls.Add(release);
            Label help = new Label() { Dock = DockStyle.Bottom, Height = 40,
                Text = "등급에 따른 입장 제한은 별도로 적용됩니다.\r\n남은 시간은 새로고침 시 갱신됩니다.",
                TextAlign = ContentAlignment.MiddleLeft };
            // Docking is applied in reverse add order: the buttons take the very bottom, the help
            // text sits above them, and the list fills what is left.
            root.Controls.Add(list);
            root.Controls.Add(help);
            root.Controls.Add(actions);
            // Release stays disabled unless exactly one row is selected, because the release
            // handler reads SelectedItems[0].
            list.SelectedIndexChanged += delegate
            {
                release.Enabled = list.SelectedItems.Count == 1;
            };
            refresh.Click += delegate
            {
                if (ReferenceEquals(ClientVar.myClient, client) && client.IsReady)
                    client.SendCommand(CHAT_COMMAND.KICK_LIST, null);
            };
            // Re-checks the connection, readiness, role and selection at click time. The row's Tag
            // holds the uint key stored when the row was added, and it is sent as "#key".
            release.Click += delegate
            {
                if (!ReferenceEquals(ClientVar.myClient, client) || !client.IsReady ||
                    (!Config.IsTeacher && !Config.IsSubTeacher) ||
                    list.SelectedItems.Count != 1) return;
                client.SendCommand(CHAT_COMMAND.UNKICK,
                    "#" + ((uint)list.SelectedItems[0].Tag)
                        .ToString(CultureInfo.InvariantCulture));
            };
            window.Controls.Add(root);
            ModernTheme.ApplyForm(window);
            window.Controls.SetChildIndex(root, 0);
            ModernTheme.ApplyPopupSize(window, UiPopupRole.Participants);
            // Clearing both fields makes later kick-list messages be consumed without effect and
            // lets the next call build a fresh window.
            window.FormClosed += delegate
            {
                kickListWindow = null;
                kickListView = null;
            };
            window.Show(this);
            client.SendCommand(CHAT_COMMAND.KICK_LIST, null);
        }

        /// <summary>
        /// Returns true when the message belongs to participant moderation, even when nothing is
        /// done with it, and false for other messages. A chat-remove message deletes that
        /// participant's public chats, but only outside VOD mode. Kick-list messages come as
        /// "begin", which clears the list, followed by one "row:" per blocked participant.
        /// </summary>
        private bool HandleParticipantModerationMessage(string message)
        {
            if (message == null) return false;
            if (message.StartsWith("@participant-chat-remove:", StringComparison.Ordinal))
            {
                uint key;
                if (!Config.VodMode && uint.TryParse(
                    message.Substring("@participant-chat-remove:".Length), out key))
                    myChatView.RemoveParticipantPublicChats(key);
                return true;
            }
            if (!message.StartsWith("@participant-kicks:", StringComparison.Ordinal))
                return false;
            // Kick messages are still reported as handled when no list is open, so they are not
            // treated as other message types.
            if (kickListView == null || kickListView.IsDisposed) return true;
            string payload = message.Substring("@participant-kicks:".Length);
            if (payload == "begin")
                kickListView.Items.Clear();
            else if (payload.StartsWith("row:", StringComparison.Ordinal))
            {
                // A row is "row:key,seconds,name", with the name as Base64 of UTF-8 text. Rows
                // with a count other than three fields, or a non-numeric key or seconds, are
                // skipped without error.
                string[] parts = payload.Substring(4).Split(',');
                uint key, seconds;
                if (parts.Length != 3 || !uint.TryParse(parts[0], out key) ||
                    !uint.TryParse(parts[1], out seconds)) return true;
                try
                {
                    ListViewItem item = new ListViewItem(Encoding.UTF8.GetString(
                        Convert.FromBase64String(parts[2]))) { Tag = key };
                    // Remaining seconds are rounded up to whole minutes: 90 gives 2, 61 gives 2,
                    // 60 gives 1 and 0 gives 0.
                    item.SubItems.Add(Math.Ceiling(seconds / 60.0).ToString(CultureInfo.InvariantCulture) + "분");
                    kickListView.Items.Add(item);
                }
                catch (FormatException) { }
            }
            return true;
        }

        /// <summary>
        /// Adds a hidden 32x32 button, anchored top-right, to the page heading that pulls a
        /// detached student receiver back into the main window. If no receiver form is open, it
        /// shows a status message instead. RefreshStudioReceiverDockAction decides when the button
        /// is visible.
        /// </summary>
        private void AddStudentReceiverDockAction(StudioMenuPage page)
        {
            studioForceReceiverDock = new StudioReceiverDockButton()
            {
                Name = "studioForceReceiverDock",
                Size = new Size(32, 32), Detached = true, BackColor = StudioPalette.Surface,
                AccessibleName = "수신창을 메인창에 붙이기",
                Visible = false, Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // The tooltip is created in components so it is disposed with the form, and it reuses
            // the accessible name as its text.
            ToolTip tip = new ToolTip(components);
            tip.SetToolTip(studioForceReceiverDock, studioForceReceiverDock.AccessibleName);
            studioForceReceiverDock.Click += delegate
            {
                if (myScreenForm == null || myScreenForm.IsDisposed)
                {
                    ShowStudioSystemStatus("현재 열린 화면 수신창이 없습니다.");
                    return;
                }
                myScreenForm.DockStudentReceiverToMain();
            };
            page.Heading.Controls.Add(studioForceReceiverDock);
        }

        /// <summary>
        /// Shows the dock button only for non-teacher users whose open receiver form reports that
        /// it is detached. It then rearranges the chat header actions, because a change in
        /// visibility changes their positions.
        /// </summary>
        private void RefreshStudioReceiverDockAction()
        {
            if (studioForceReceiverDock == null) return;
            studioForceReceiverDock.Visible = !Config.IsTeacher &&
                myScreenForm != null && !myScreenForm.IsDisposed &&
                myScreenForm.StudentReceiverDetached;
            if (studioArrangeChatHeaderActions != null)
                studioArrangeChatHeaderActions();
        }

        /// <summary>
        /// Creates the two-pane split with the studio pages in Panel1 and the receiver host in a
        /// collapsed Panel2. The 320x300 starting size leaves room for the 160-pixel splitter
        /// distance and two 76-pixel minimums before docking resizes it. The tools strip copies the
        /// chat box's notice row height, now and whenever that row resizes, so the two strips line
        /// up. This must have run before EmbedStudentReceiver, which uses the split without a null
        /// check.
        /// </summary>
        private Control BuildStudioReceiverLayout()
        {
            studioReceiverSplit = new StudioReceiverSplitContainer()
            {
                Name = "studioReceiverSplit", Dock = DockStyle.Fill,
                Size = new Size(320, 300), SplitterWidth = 6, SplitterDistance = 160,
                Panel1MinSize = 76, Panel2MinSize = 76, BackColor = StudioPalette.Surface,
                BorderStyle = BorderStyle.None, TabStop = false, Panel2Collapsed = true
            };
            studioPages.Parent = studioReceiverSplit.Panel1;
            studioReceiverHost = new Panel()
            {
                Name = "studioReceiverHost", Dock = DockStyle.Fill,
                BackColor = StudioPalette.Surface
            };
            studioReceiverTools = new Panel()
            {
                Name = "studioReceiverTools", Dock = DockStyle.Top,
                Height = cbChatBox.NoticeDisplayRow.Height, Padding = Padding.Empty,
                BackColor = StudioPalette.Surface
            };
            cbChatBox.NoticeDisplayRow.SizeChanged += delegate
            {
                studioReceiverTools.Height = cbChatBox.NoticeDisplayRow.Height;
            };
            studioReceiverHost.Controls.Add(studioReceiverTools);
            studioReceiverHost.Parent = studioReceiverSplit.Panel2;
            return studioReceiverSplit;
        }

        /// <summary>
        /// Restores any width saved for a detached chat, shows both panes, and puts the receiver
        /// host on the requested side with the studio pages on the other. It then hands the host
        /// and tools strip to the receiver form.
        /// </summary>
        internal void EmbedStudentReceiver(frmScreen receiver, bool onLeft)
        {
            if (IsDisposed || Disposing || receiver == null || receiver.IsDisposed) return;
            RestoreStudioMainWidthAfterDock();
            // Available width never drops below 152, which is two 76-pixel minimum panes. The
            // receiver keeps its current width when both panes were already visible, and otherwise
            // starts at half. It is then clamped so each side keeps at least 76 pixels.
            int available = Math.Max(152,
                studioReceiverSplit.ClientSize.Width - studioReceiverSplit.SplitterWidth);
            bool reflowing = !studioReceiverSplit.Panel1Collapsed &&
                !studioReceiverSplit.Panel2Collapsed;
            // Example: a client width of 806 with a 6-pixel splitter gives 800 available. A first
            // embed gives the receiver 400, and a reflow with a 780-pixel host clamps it to 724.
            int receiverWidth = reflowing ? studioReceiverHost.Width : available / 2;
            receiverWidth = Math.Max(76, Math.Min(available - 76, receiverWidth));
            // Layout is suspended while parents, collapse flags and the splitter change, then
            // resumed once with a forced layout.
            studioReceiverSplit.SuspendLayout();
            studioReceiverSplit.Panel1Collapsed = false;
            studioReceiverSplit.Panel2Collapsed = false;
            studioReceiverPaneOnLeft = onLeft;
            if (studioForceReceiverDock != null)
            {
                studioForceReceiverDock.ReceiverOnLeft = onLeft;
                studioForceReceiverDock.Invalidate();
            }
            // Panels are swapped by reparenting, so onLeft decides which panel holds the receiver.
            studioPages.Parent = onLeft ? studioReceiverSplit.Panel2 : studioReceiverSplit.Panel1;
            studioReceiverHost.Parent = onLeft ? studioReceiverSplit.Panel1 : studioReceiverSplit.Panel2;
            // The splitter is moved only off the chat page and when the split is at least 158
            // pixels wide (152 plus the splitter). With the receiver on the right, the distance is
            // the available width minus the receiver width, e.g. 800 - 400 = 400.
            if (studioPage != "채팅" && studioReceiverSplit.ClientSize.Width >= 158)
                studioReceiverSplit.SplitterDistance = onLeft ? receiverWidth
                    : available - receiverWidth;
            studioReceiverEmbedded = true;
            studioReceiverTools.BackColor = StudioPalette.Surface;
            receiver.ShowEmbeddedStudentReceiver(studioReceiverHost, studioReceiverTools);
            studioReceiverSplit.ResumeLayout(true);
            SetStudioReceiverJoined(false, false);
            ArrangeStudioChatPanel();
            RefreshStudioReceiverDockAction();
        }

        /// <summary>
        /// Used only for non-teacher users: it narrows the main window to navigation plus the chat
        /// column and forces the chat visible. The width, minimum size and state are saved only on
        /// the first call. RestoreBounds supplies the normal width when the window is maximized or
        /// minimized.
        /// </summary>
        internal void FitStudioMainToDetachedChat()
        {
            if (Config.IsTeacher || IsDisposed || Disposing || studioWorkspace == null) return;
            if (!studioMainWidthBeforeDetach.HasValue)
            {
                studioMainWidthBeforeDetach = WindowState == FormWindowState.Normal
                    ? Width : RestoreBounds.Width;
                studioMainMinimumBeforeDetach = MinimumSize;
                studioMainStateBeforeDetach = WindowState;
            }
            WindowState = FormWindowState.Normal;
            // Fixed width is whatever the window uses outside the workspace. The sidebar counts as
            // zero in VOD mode, and chat width is clamped to 96..300.
            int fixedWidth = Math.Max(0, Width - studioWorkspace.ClientSize.Width);
            int navigation = Config.VodMode ? 0 : studioSidebar.Width;
            int chat = Math.Max(StudioChatMinimumWidth,
                Math.Min(StudioChatMaximumWidth, studioChatWidth));
            MinimumSize = new Size(fixedWidth + navigation + StudioChatMinimumWidth,
                MinimumSize.Height);
            // Example: window 1200 wide with a 1100-pixel workspace gives fixed 100, plus a
            // 60-pixel sidebar and a saved chat width of 400 clamped to 300. The new width is 460,
            // and the minimum is 100 + 60 + 96 = 256.
            Width = fixedWidth + navigation + chat;
            studioChatVisible = true;
            UpdateStudioChatToggle();
            ArrangeStudioChatPanel();
            RefreshStudioReceiverDockAction();
        }

        /// <summary>
        /// Clears the saved width before applying it, so a second call does nothing. The minimum
        /// size is put back before the width, so the saved width is checked against the original
        /// minimum, and the state is set last.
        /// </summary>
        private void RestoreStudioMainWidthAfterDock()
        {
            if (!studioMainWidthBeforeDetach.HasValue) return;
            int width = studioMainWidthBeforeDetach.Value;
            studioMainWidthBeforeDetach = null;
            MinimumSize = studioMainMinimumBeforeDetach;
            Width = width;
            WindowState = studioMainStateBeforeDetach;
        }

        /// <summary>
        /// Marks the receiver as not embedded even when the split does not exist or the form is
        /// closing. It expands both panels first, so that whatever the previous state, only the
        /// receiver's side ends up collapsed.
        /// </summary>
        internal void HideStudentReceiverPane()
        {
            studioReceiverEmbedded = false;
            if (studioReceiverSplit == null || IsDisposed || Disposing) return;
            studioReceiverSplit.Panel1Collapsed = false;
            studioReceiverSplit.Panel2Collapsed = false;
            if (studioReceiverPaneOnLeft) studioReceiverSplit.Panel1Collapsed = true;
            else studioReceiverSplit.Panel2Collapsed = true;
            SetStudioReceiverJoined(false, false);
            ArrangeStudioChatPanel();
            RefreshStudioReceiverDockAction();
        }

        internal System.Collections.Specialized.NameValueCollection StartupParameters { get; set; }
    }
}
