/*
 * Builds and refreshes the studio-style panels of the main form: the account card, the chat pane
 * with its participants popup, the microphone and screen source menus, and the broadcast buttons.
 * UpdateModernControlState is the central refresh. It reads the connection, the role flags and the
 * on-air flags and pushes them into the account labels, the selection labels, the role layout and
 * the button texts and colours. User actions go through ExecuteStudioAction, which checks
 * connection, role and a busy flag, and turns exceptions into a status message. The screen source
 * menus copy the items of the tsbScreenSelect drop-down after its DropDownOpening handler refills
 * it, so clicks act on the original toolbar items.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LansaLin.Screen;

namespace LansaLin
{
    partial class frmMain
    {
        /// <summary>
        /// Builds the account page as a borderless card holding one profile panel with a five-row
        /// grid: avatar, name, role, status and note. The name, role and status labels are kept in
        /// fields so that UpdateStudioAccountState can rewrite them later.
        /// </summary>
        private Control BuildStudioAccountPage()
        {
            var page = new StudioMenuPage("계정", true);
            page.Heading.Visible = false;
            page.Padding = Padding.Empty;
            page.Card.Radius = 0;
            page.Card.BorderColor = StudioPalette.Surface;
            page.BackColor = StudioPalette.Surface;
            var profile = new Panel { Name = "studioAccountCard", BackColor = StudioPalette.Surface };
            // The body is given no scroll extent, so the resize handler below decides the profile
            // size instead.
            page.Body.AutoScrollMinSize = System.Drawing.Size.Empty;
            var grid = CreateVerticalLayout(5);
            // The four fixed rows take 72 + 32 + 24 + 48 = 176 pixels, and the last percent row
            // gives the note whatever height is left.
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 72));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
            grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            var avatarHost = new Panel { Dock = DockStyle.Fill };
            var avatar = new PictureBox { Size = new System.Drawing.Size(56, 56), Top = 12, Image = ModernIcons.CreateGlyph("user-round", StudioPalette.Accent, 56, 1.5f, false), SizeMode = PictureBoxSizeMode.Zoom };
            // The glyph bitmap is created only for this PictureBox, so it is released when the
            // PictureBox is disposed.
            avatar.Disposed += (sender, e) => { if (avatar.Image != null) avatar.Image.Dispose(); };
            avatarHost.Controls.Add(avatar);
            // Keeps the 56-pixel avatar centred horizontally. For example, a 200-pixel-wide host
            // gives Left = (200 - 56) / 2 = 72.
            avatarHost.Resize += (sender, e) => avatar.Left = (avatarHost.Width - avatar.Width) / 2;
            studioAccountName = new StudioLabel { Text = "연결된 계정 없음", Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = System.Drawing.ContentAlignment.MiddleCenter, ForeColor = StudioPalette.Text, Font = ModernTheme.CreateTextFont(UiTextRole.SectionTitle) };
            studioAccountRole = CreateMutedLabel("연결 대기"); studioAccountRole.Dock = DockStyle.Fill; studioAccountRole.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            studioAccountStatus = new StudioLabel { Text = "서버 연결 대기", Dock = DockStyle.Fill, Margin = new Padding(0, 12, 0, 8), BackColor = StudioPalette.SurfaceRaised, ForeColor = StudioPalette.TextMuted, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            var note = CreateMutedLabel("웹에서 로그인한 계정으로 연결합니다."); note.Dock = DockStyle.Fill; note.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            grid.Controls.Add(avatarHost, 0, 0); grid.Controls.Add(studioAccountName, 0, 1); grid.Controls.Add(studioAccountRole, 0, 2); grid.Controls.Add(studioAccountStatus, 0, 3); grid.Controls.Add(note, 0, 4);
            profile.Controls.Add(grid);
            page.Body.Controls.Add(profile);
            // The profile fills the body but never gets narrower than 1 or lower than 212 pixels.
            // A body only 150 pixels high still gets a 212-pixel profile, which leaves 36 pixels
            // for the note row below the 176 fixed pixels.
            page.Body.Resize += (sender, e) => profile.SetBounds(0, 0, Math.Max(1, page.Body.ClientSize.Width), Math.Max(212, page.Body.ClientSize.Height));
            return page;
        }

        /// <summary>
        /// Returns early if the account page was never built or is already disposed. The nickname
        /// is shown whether or not a client is connected, while the role and status texts fall back
        /// to waiting texts unless connected.
        /// </summary>
        private void UpdateStudioAccountState()
        {
            if (studioAccountName == null || studioAccountName.IsDisposed) return;
            // Connected means a client exists and reports IsReady. UpdateModernControlState uses
            // the same test.
            var connected = ClientVar.myClient != null && ClientVar.myClient.IsReady;
            studioAccountName.Text = string.IsNullOrWhiteSpace(UserNickName) ? "연결된 계정 없음" : UserNickName;
            studioAccountRole.Text = connected ? (Config.IsTeacher ? "강사" : "학생") : "연결 대기";
            studioAccountStatus.Text = connected ? "강의 서버 연결됨" : "서버 연결 대기";
            studioAccountStatus.ForeColor = connected ? StudioPalette.Success : StudioPalette.TextMuted;
        }

        /// <summary>
        /// Skips the call while the IME is still composing, so half-composed text is not sent. The
        /// title is only sent if it survives an encode-then-decode round trip. When TryDecodeTitle
        /// rejects it, only a status message is shown and no command is sent. The work runs as a
        /// teacher-only studio action.
        /// </summary>
        private void ApplyBroadcastLectureTitle()
        {
            if (studioLectureTitleInput.IsImeComposing) return;
            ExecuteStudioAction(() =>
            {
                string title = studioLectureTitleInput.Text.Trim();
                string decodeCheck;
                string metadata = LectureMetadata.EncodeTitle(title);
                if (!LectureMetadata.TryDecodeTitle(metadata, out decodeCheck))
                {
                    ShowStudioSystemStatus("강의 제목은 줄바꿈 없이 128자 이내로 입력해 주세요.");
                    return;
                }
                ClientVar.myClient.SendCommand(CHAT_COMMAND.LECTURE_TITLE_SET, metadata);
                studioLastLectureTitle = null;
            }, true);
        }

        /// <summary>
        /// The screen counts as ready only when the screen form is alive and the client's grabber
        /// exists and is not dead. Audio counts as ready only when a source is set.
        /// ClientVar.myClient must be non-null when this runs.
        /// </summary>
        private void TryStartPreparedBroadcast()
        {
            var grabber = ClientVar.myClient.GetGrabber();
            bool screen = myScreenForm != null && !myScreenForm.IsDisposed && grabber != null && !grabber.IsDead;
            bool audio = myVideoAudioIn != null && myVideoAudioIn.HasAudioSource;
            string reason;
            // TryStart receives three callbacks: one turns everything on air, one checks that both
            // audio and screen ended up on air, and one turns everything off. When it fails, its
            // reason is shown in the capture status and also added to the chat.
            if (!StudioBroadcastStart.TryStart(screen, audio, () => SetAllOnAir(true),
                () => myAudioOnAir && myScreenOnAir,
                () => SetAllOnAir(false), out reason))
            {
                studioCaptureStatus.Text = reason;
                myChatView.AddCommandMessage(reason);
            }
        }

        /// <summary>
        /// Does nothing until both selector controls exist. The screen label shows the stored
        /// screen name only while a live screen form exists and the name is not blank; otherwise it
        /// shows the empty placeholder.
        /// </summary>
        private void UpdateBroadcastSelectionLabels()
        {
            if (studioMicrophoneSelector == null || studioScreenSelection == null) return;
            string microphoneText = myVideoAudioIn == null ? null : myVideoAudioIn.AudioSourceDescription;
            studioMicrophoneSelector.Text = string.IsNullOrWhiteSpace(microphoneText) ? "마이크 선택" : microphoneText;
            if (myScreenForm == null || myScreenForm.IsDisposed)
            {
                // Once the screen form is gone, a leftover preview image is cleared, but only if
                // there is one.
                if (studioConsolePreview != null && studioConsolePreview.Image != null) UpdateConsolePreview(null);
            }
            studioScreenSelection.Text = myScreenForm == null || myScreenForm.IsDisposed || string.IsNullOrWhiteSpace(studioSelectedScreenName) ? "선택된 화면 없음" : studioSelectedScreenName;
            SetStudioToolTip(studioMicrophoneSelector, studioMicrophoneSelector.Text);
            SetStudioToolTip(studioScreenSelection, studioScreenSelection.Text);
        }

        /// <summary>
        /// Builds the chat page. The centre host stacks the chat box, the student microphone
        /// controls, an empty-state label and a hidden management panel that parks the participant
        /// strip until the participants popup borrows it.
        /// </summary>
        private Control BuildChatPanel()
        {
            var page = new StudioMenuPage("채팅", false);
            page.Padding = Padding.Empty;
            page.Card.Padding = Padding.Empty;
            // The chained assignment gives the page, card, border, body and heading the same light
            // grey.
            page.BackColor = page.Card.BackColor = page.Card.BorderColor = page.Body.BackColor = page.Heading.BackColor = Color.FromArgb(250, 250, 250);
            page.Heading.Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular); page.Card.Radius = 0;
            page.Card.BorderColor = Color.Transparent;
            page.Heading.Text = string.Empty; page.Heading.Visible = false;
            AddStudentReceiverDockAction(page);
            AddStudioChatHeaderActions(page);
            var grid = CreateVerticalLayout(1);
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            studioCenterHost = new Panel { Dock = DockStyle.Fill, BackColor = StudioPalette.Surface, Padding = Padding.Empty, Margin = Padding.Empty };
            cbChatBox.Dock = DockStyle.Fill; cbChatBox.Margin = new Padding(0); studioCenterHost.Controls.Add(cbChatBox);
            studioCenterHost.Controls.Add(BuildStudentMicrophoneControls());
            studioChatEmptyState = new StudioLabel { Text = "채팅 연결을 기다리는 중입니다.", Dock = DockStyle.Top, Height = 48, TextAlign = System.Drawing.ContentAlignment.MiddleCenter, ForeColor = StudioPalette.TextMuted, BackColor = StudioPalette.Surface };
            studioCenterHost.Controls.Add(studioChatEmptyState);
            studioManagementPage = new Panel { Dock = DockStyle.Fill, BackColor = StudioPalette.Surface, Visible = false };
            studioParticipants = BuildParticipantStrip();
            studioParticipants.Dock = DockStyle.Fill; studioParticipants.Visible = false;
            studioManagementPage.Controls.Add(studioParticipants); studioCenterHost.Controls.Add(studioManagementPage);
            grid.Controls.Add(studioCenterHost, 0, 0); page.Body.Controls.Add(grid);
            // The page always starts on the chat tab.
            SelectStudioChatTab("채팅");
            return page;
        }

        /// <summary>
        /// The participants name opens the popup instead of switching panels; the chat name shows
        /// the chat box. Any other name does nothing.
        /// </summary>
        private void SelectStudioChatTab(string name)
        {
            if (name == "참여자") ShowStudioParticipants();
            else if (name == "채팅") {
                studioManagementPage.Visible = false; cbChatBox.Visible = true;
                studioChatEmptyState.Visible = false;
                cbChatBox.BringToFront();
            }
        }

        /// <summary>
        /// Only one participants popup exists at a time: if it is open, it is just activated.
        /// Otherwise the shared participant card moves out of the hidden management panel into a
        /// new window. Adding the popup to components ties its disposal to the form's container.
        /// </summary>
        private void ShowStudioParticipants()
        {
            if (studioParticipantsPopup != null && !studioParticipantsPopup.IsDisposed) { studioParticipantsPopup.Activate(); return; }
            StudioWindow popup = new StudioWindow { Text = "참여자", MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ShowIcon = false, StartPosition = FormStartPosition.CenterParent, Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular) };
            studioParticipantsPopup = popup; components.Add(popup);
            StudioCard card = (StudioCard)studioParticipants;
            card.TopDividerOnly = false; card.Radius = 0; card.BorderColor = Color.Transparent; card.Padding = StudioMenuLayout.ContentPadding;
            popup.Controls.Add(card);
            if (Config.IsTeacher || Config.IsSubTeacher)
            {
                var manage = new StudioButton { Text = "강퇴자 관리", Dock = DockStyle.Bottom, Height = 34 };
                manage.Click += (sender, e) => ShowParticipantKickList();
                popup.Controls.Add(manage);
            }
            // Index 0 puts the card at the front of the z-order. WinForms docks front controls
            // last, so the Fill card gets the space left after the Bottom manage button.
            ModernTheme.ApplyForm(popup); popup.Controls.SetChildIndex(card, 0); ModernTheme.ApplyPopupSize(popup, UiPopupRole.Participants);
            card.Visible = true; lvExUsers.Visible = true;
            // When the popup closes, the card is hidden and moved back to the management panel so
            // the next popup can reuse it. This is skipped while the form itself is being
            // disposed.
            popup.FormClosing += (sender, e) => { if (!studioManagementPage.IsDisposed && !IsDisposed && !Disposing) { card.Visible = false; studioManagementPage.Controls.Add(card); } };
            popup.FormClosed += (sender, e) => studioParticipantsPopup = null;
            ModernTheme.PositionPopupNear(popup, studioParticipantsAction);
            // Positioning is done before Show and again on Load, so the popup is placed near the
            // participants action once it has loaded.
            popup.Load += (sender, e) => ModernTheme.PositionPopupNear(popup, studioParticipantsAction);
            popup.Show(this);
        }

        /// <summary>
        /// The chat-permission menu runs as a teacher-only studio action, while the font button
        /// works for anyone. Hovering the font button also shows its tooltip explicitly, 4 pixels
        /// below it, for 5000 ms.
        /// </summary>
        private void BuildChatOptions()
        {
            studioAllChatButton = CreateStudioButton(string.Empty, 32, "message-square-lock");
            studioAllChatButton.Name = "studioAllChatButton";
            studioAllChatButton.AccessibleName = "전체 채팅 허용";
            studioAllChatButton.Click += (sender, e) => ExecuteStudioAction(ShowStudioChatPermissionMenu, true);
            studioChatFontOptions = CreateStudioButton(string.Empty, 32, "chat-font");
            studioChatFontOptions.Name = "studioChatFontOptions";
            studioChatFontOptions.AccessibleName = "채팅 글꼴 선택";
            studioChatFontOptions.Click += (sender, e) => cbChatBox.ShowChatFontOptions(studioChatFontOptions);
            SetStudioToolTip(studioChatFontOptions, studioChatFontOptions.AccessibleName);
            studioChatFontOptions.MouseEnter += (sender, e) => studioToolTip.Show(studioChatFontOptions.AccessibleName, studioChatFontOptions, 0, studioChatFontOptions.Height + 4, 5000);
        }

        /// <summary>
        /// Wraps lvExUsers in a card with a count header. The list control is reused, not created
        /// here, so the mouse handler is added on each call.
        /// </summary>
        private Control BuildParticipantStrip()
        {
            var host = new StudioCard { Name = "studioParticipantListArea", Dock = DockStyle.Fill, Radius = 0, TopDividerOnly = true, BorderColor = StudioPalette.Surface, BackColor = StudioPalette.Surface, Padding = new Padding(10, 10, 10, 6) };
            var header = new Panel { Dock = DockStyle.Top, Height = 32 };
            studioParticipantCount = CreateTitleLabel("참여자 0");
            studioParticipantCount.Dock = DockStyle.Fill;
            InitializeParticipantRowActions();
            // A right-click selects only the row under the cursor, so later row actions target
            // that row. A right-click on empty space leaves nothing selected.
            lvExUsers.MouseDown += (sender, e) =>
            {
                if (e.Button != MouseButtons.Right) return;
                ListViewItem item = lvExUsers.GetItemAt(e.X, e.Y);
                lvExUsers.SelectedItems.Clear();
                if (item != null) { item.Selected = true; item.Focused = true; }
            };
            header.Controls.Add(studioParticipantCount);
            lvExUsers.Dock = DockStyle.Fill;
            lvExUsers.BackColor = StudioPalette.Surface;
            lvExUsers.ForeColor = StudioPalette.Text;
            lvExUsers.BorderStyle = BorderStyle.None;
            lvExUsers.FullRowSelect = true;
            lvExUsers.HideSelection = false;
            host.Controls.Add(lvExUsers);
            // The header is added after the list. Later-added controls dock first, so the Top
            // header is placed before the Fill list takes the rest.
            host.Controls.Add(header);
            return host;
        }

        /// <summary>
        /// Ignores the request if the action is null, another studio action is already running, the
        /// form is closing, the client is missing or not ready, or a teacher-only action is asked
        /// by a non-teacher (sub-teachers included). Because of the busy flag, a studio action
        /// started from inside another one does nothing. Exceptions are logged and reported in the
        /// status, and the flag is always reset.
        /// </summary>
        private void ExecuteStudioAction(Action action, bool teacherOnly)
        {
            if (action == null || studioActionRunning || IsDisposed || Disposing || ClientVar.myClient == null || !ClientVar.myClient.IsReady || (teacherOnly && !Config.IsTeacher)) return;
            try
            {
                studioActionRunning = true;
                action();
            }
            catch (Exception ex) { D.Dump(D.LEVEL.ERROR, ex); ShowStudioSystemStatus("동작 처리 중 오류가 발생했습니다. 다시 시도해 주세요."); }
            finally { studioActionRunning = false; }
        }
        /// <summary>
        /// The menu opens under the owner control, 6 pixels below its bottom edge.
        /// </summary>
        private void OpenAudioSourceMenu(Control owner)
        {
            if (myVideoAudioIn == null || owner == null || owner.IsDisposed) return;
            var menu = BuildAudioSourceMenu();
            menu.Show(owner, new Point(0, owner.Height + 6));
        }

        /// <summary>
        /// Sources are refreshed first. The entry whose name matches the current source by ordinal
        /// comparison is checked, and each entry keeps its source name in Tag for the click
        /// handler. A null source list is treated as empty.
        /// </summary>
        private StudioMenu BuildAudioSourceMenu()
        {
            myVideoAudioIn.AudioSourceRefresh();
            var menu = CreateStudioMenu();
            string selectedSource = myVideoAudioIn.AudioSourceName;
            foreach (string source in myVideoAudioIn.AudioSources ?? new string[0])
            {
                var item = menu.AddEntry(source, "mic", null);
                item.Checked = string.Equals(source, selectedSource, StringComparison.Ordinal);
                item.Tag = source;
                item.Click += (sender, e) =>
                {
                    var selected = sender as System.Windows.Forms.ToolStripMenuItem;
                    if (selected != null) SetAudioSource(selected.Tag as string);
                };
            }
            // This count is taken before the teacher-only entries are added, so it reflects only
            // the microphone sources.
            if (menu.Items.Count == 0)
            {
                var empty = menu.AddEntry("사용 가능한 마이크가 없습니다.", null, null);
                empty.Enabled = false;
            }
            if (Config.IsTeacher)
            {
                menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                string[] captureModes = { "마이크만", "마이크 + PC 소리", "PC 소리만" };
                // The capture mode is the entry's index 0, 1 or 2. A mode above 0 makes
                // UpdateModernControlState label the button as audio rather than microphone.
                for (int i = 0; i < captureModes.Length; i++)
                {
                    // The index is copied into a fresh local because a C# for-loop shares one
                    // variable, so without the copy every closure would see the final value 3.
                    int mode = i;
                    var modeItem = menu.AddEntry(captureModes[i], "mic", null);
                    modeItem.Checked = myVideoAudioIn.AudioCaptureMode == mode;
                    modeItem.AccessibleName = captureModes[i];
                    modeItem.Click += (sender, e) => ExecuteStudioAction(() =>
                    {
                        myVideoAudioIn.AudioCaptureMode = mode;
                        UpdateBroadcastSelectionLabels();
                        UpdateModernControlState();
                    }, true);
                }
                var captureNote = menu.AddEntry("PC 소리: 기본 출력 장치의 전체 재생음", null, null);
                captureNote.Enabled = false;
            }
            return menu;
        }

        internal bool StudioMicrophoneOn { get { return myAudioOnAir; } }

        /// <summary>
        /// Open to any connected role, unlike the teacher-only actions. It reuses the toolbar audio
        /// button handler and then refreshes the buttons.
        /// </summary>
        internal void ToggleStudioMicrophone() { ExecuteStudioAction(() => { tsbAudioSource_ButtonClick(this, EventArgs.Empty); UpdateModernControlState(); }, false); }

        /// <summary>
        /// With a screen form, this acts exactly like a click on the toolbar screen button. Without
        /// one, it only writes a hint into the capture status.
        /// </summary>
        private void ToggleModernScreenShare(Control owner)
        {
            if (myScreenForm != null)
            {
                tsbScreenSelect_ButtonClick(owner, EventArgs.Empty);
                return;
            }
            studioCaptureStatus.Text = "화면 선택 버튼에서 공유할 화면을 먼저 선택하세요.";
        }

        /// <summary>
        /// Refills the toolbar drop-down, then clicks the first entry whose text equals the
        /// "area_sceen_sharing" resource string. If no entry matches, nothing happens.
        /// </summary>
        private void SelectRegionCapture()
        {
            tsbScreenSelect_DropDownOpening(tsbScreenSelect, EventArgs.Empty);
            foreach (System.Windows.Forms.ToolStripItem item in tsbScreenSelect.DropDownItems)
            {
                var menuItem = item as System.Windows.Forms.ToolStripMenuItem;
                if (menuItem == null || menuItem.Text != Resource.String("area_sceen_sharing")) continue;
                tsbWindowsItem_Click(menuItem, EventArgs.Empty);
                break;
            }
        }

        /// <summary>
        /// Copies the toolbar screen entries into a studio menu. With windowsOnly, entries whose
        /// Tag does not parse as an integer are left out. Each copy keeps the original item in Tag,
        /// and a click selects it while keeping the current screen on-air state.
        /// </summary>
        private void OpenScreenSourceMenu(Control owner, bool windowsOnly)
        {
            if (owner == null || owner.IsDisposed) return;
            tsbScreenSelect_DropDownOpening(tsbScreenSelect, EventArgs.Empty);
            var menu = CreateStudioMenu();
            foreach (System.Windows.Forms.ToolStripItem item in tsbScreenSelect.DropDownItems)
            {
                var source = item as System.Windows.Forms.ToolStripMenuItem;
                if (source == null) continue;
                int index;
                if (windowsOnly && !int.TryParse(Convert.ToString(source.Tag), out index)) continue;
                var sourceItem = menu.AddEntry(source.Text, "monitor", null);
                sourceItem.Tag = source;
                sourceItem.Checked = source.Checked;
                sourceItem.Click += (sender, e) =>
                {
                    var selected = sender as System.Windows.Forms.ToolStripMenuItem;
                    var selectedSource = selected == null ? null : selected.Tag as System.Windows.Forms.ToolStripMenuItem;
                    if (selectedSource != null) { SelectScreenSource(selectedSource, myScreenOnAir); UpdateModernControlState(); }
                };
            }
            if (menu.Items.Count == 0)
            {
                var empty = menu.AddEntry("공유할 화면이 없습니다.", null, null);
                empty.Enabled = false;
            }
            menu.Show(owner, new Point(0, owner.Height + 6));
        }
        /// <summary>
        /// The last applied VOD mode is cached, so the chrome is rebuilt only when Config.VodMode
        /// changes. Layout is suspended on both containers, then resumed in reverse order in
        /// finally. After that, the chat panel is arranged against the resumed layout.
        /// </summary>
        private void UpdateStudioVodChrome()
        {
            bool vod = Config.VodMode;
            if (studioVodChromeMode.HasValue && studioVodChromeMode.Value == vod) return;
            studioVodChromeMode = vod;
            studioRoot.SuspendLayout();
            studioWorkspace.SuspendLayout();
            try
            {
                studioSidebar.Visible = !vod;
                studioSystemStatus.Parent.Visible = !vod;
                studioParticipantsAction.Visible = !vod;
                if (studioArrangeChatHeaderActions != null) studioArrangeChatHeaderActions();
            }
            finally
            {
                studioWorkspace.ResumeLayout(true);
                studioRoot.ResumeLayout(true);
            }
            ArrangeStudioChatPanel();
        }

        /// <summary>
        /// Exits during shutdown, before the broadcast panel exists, or while the form is
        /// disposing. Any exception inside the refresh is logged and swallowed, so callers never
        /// see it.
        /// </summary>
        private void UpdateModernControlState()
        {
            if (studioShutdownStarted || studioBroadcastPanel == null || IsDisposed || Disposing) return;
            pnlVod.Visible = Config.VodMode && !studioVodReceiverDetached;
            UpdateStudioVodChrome();
            try
            {
                studioParticipantCount.Text = "참여자 " + tslUserCount.Text;
                studioRoleLabel.Text = Config.IsTeacher ? "강사" : "학생";
                bool isTeacher = Config.IsTeacher;
                bool connected = ClientVar.myClient != null && ClientVar.myClient.IsReady;
                cbChatBox.Visible = true;
                studioChatEmptyState.Visible = false;
                UpdateStudioAccountState();
                UpdateBroadcastSelectionLabels();
                // Without a connection, leftover on-air flags are still shown as off.
                bool screenOn = connected && myScreenOnAir;
                bool audioOn = connected && myAudioOnAir;
                // When there is no connection the state is forced to NONE, so the
                // transmit button shows "start" and the accent colour.
                var on = connected ? GetAllOnAir() : ALL_ONAIR_FLAG.NONE;
                if (connected) ApplyStudioRoleLayout(isTeacher);
                // Teachers and sub-teachers can use the broadcast panel while connected, but only
                // teachers see the screen and transmit buttons.
                studioBroadcastPanel.Enabled = connected && (isTeacher || Config.IsSubTeacher);
                studioAllChatButton.Visible = studioChatFontOptions.Visible = isTeacher;
                RefreshStudioReceiverDockAction();
                studioAllChatButton.Enabled = isTeacher && connected;
                modernScreenButton.Visible = isTeacher;
                modernTransmitButton.Visible = isTeacher;
                modernScreenButton.Text = screenOn ? "화면전송 켜짐" : "화면전송 꺼짐";
                modernScreenButton.SetActive(false, StudioPalette.Accent);
                string audioLabel = myVideoAudioIn != null && myVideoAudioIn.AudioCaptureMode > 0 ? "오디오" : "마이크";
                modernMicrophoneButton.Text = audioLabel + (audioOn ? " 켜짐" : " 꺼짐");
                modernMicrophoneButton.AccessibleName = audioLabel + " 켜기 / 끄기";
                modernMicrophoneButton.SetActive(false, StudioPalette.Accent);
                UpdateBroadcastConsoleState(connected, audioOn, screenOn, on != ALL_ONAIR_FLAG.NONE);
                if (myScreenForm != null && !myScreenForm.IsDisposed) myScreenForm.UpdateMicrophoneButton(audioOn);
                // The transmit button follows the combined flag. NONE shows the play icon, a start
                // text and the accent colour; any on-air state shows stop, a stop text and the
                // danger colour.
                modernTransmitButton.SetIcon(on == ALL_ONAIR_FLAG.NONE ? "vod-play" : "vod-stop", false);
                modernTransmitButton.Text = on == ALL_ONAIR_FLAG.NONE ? "전송 시작" : "전송 중지";
                SetStudioToolTip(modernTransmitButton, modernTransmitButton.Text);
                modernTransmitButton.SetActive(true, on == ALL_ONAIR_FLAG.NONE ? StudioPalette.Accent : StudioPalette.Danger);
                studioAllChatButton.AccessibleName = connected ? ClientVar.myClient.LectureInfo.ChatPermissionLabel : "전체 채팅 허용";
                SetStudioToolTip(studioAllChatButton, studioAllChatButton.AccessibleName);
                // The all-chat button is highlighted only when connected and the lecture's
                // ChatPermission is exactly 0.
                studioAllChatButton.SetActive(connected && ClientVar.myClient.LectureInfo.ChatPermission == 0, StudioPalette.ChatPermission);
                cbChatBox.ChatMutallUI();
            }
            catch (Exception ex) { D.Dump(D.LEVEL.ERROR, ex); }
        }

        /// <summary>
        /// Runs only when connected, and the last applied role is cached, so the layout is rebuilt
        /// only when the teacher flag changes. A plain student on the preparation page is moved to
        /// the chat page.
        /// </summary>
        private void ApplyStudioRoleLayout(bool teacher)
        {
            if (studioTeacherLayout.HasValue && studioTeacherLayout.Value == teacher) return;
            studioTeacherLayout = teacher;
            ((StudioChatSidebar)studioChatPane).SetSquareTopLeft(teacher);
            studioSidebar.Width = 52; studioSidebar.BackColor = teacher ? StudioPalette.Surface : StudioPalette.TitleBar;
            var links = (FlowLayoutPanel)studioSidebar.Controls["studioSidebarLinks"];
            links.Padding = new Padding(8, 8, 8, 4);
            studioAccountNav.Left = 8;
            ((StudioMenuPage)studioChatPage).Heading.Text = string.Empty; ((StudioMenuPage)studioChatPage).Heading.Visible = false;
            if (studioConsoleFooterCount != null) studioConsoleFooterCount.Visible = teacher;
            // The window header must exist, because Find(...)[0] throws if nothing matches.
            // Maximizing the window is allowed only for teachers.
            var windowHeader = (AntdUI.PageHeader)Controls.Find("studioWindowHeader", true)[0]; windowHeader.MaximizeBox = windowHeader.EnableDoubleClickMaximize = teacher; MaximizeBox = teacher; if (studioArrangeTitleBar != null) studioArrangeTitleBar();
            studioWorkspace.BackColor = teacher ? Color.FromArgb(247, 247, 247) : StudioPalette.Surface;
            studioPages.BackColor = teacher ? StudioPalette.Canvas : StudioPalette.Surface;
            studioAllChatButton.Visible = studioChatFontOptions.Visible = teacher;
            RefreshStudioReceiverDockAction();
            if (studioLectureTitle != null) studioLectureTitle.Visible = true;
            if (studioArrangeChatHeaderActions != null) studioArrangeChatHeaderActions();
            SelectStudioChatTab("채팅");
            if (!teacher && !Config.IsSubTeacher)
            {
                if (studioPage == "방송준비") ShowStudioPage("채팅");
                SelectStudioChatTab("채팅");
            }
        }

        private static StudioCard CreateCard(Padding padding)
        {
            return new StudioCard { Dock = DockStyle.Fill, Padding = padding };
        }

        /// <summary>
        /// Gives one column and the requested row count with no margin or padding. Callers add
        /// their own RowStyles, and BuildChatPanel also adds the column style.
        /// </summary>
        private static TableLayoutPanel CreateVerticalLayout(int rows)
        {
            return new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = StudioPalette.Surface,
                ColumnCount = 1,
                RowCount = rows,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };
        }

        private static StudioButton CreateStudioButton(string text, int width)
        {
            return new StudioButton
            {
                Text = text,
                Width = width,
                Margin = new Padding(3),
                Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular)
            };
        }

        private static StudioButton CreateStudioButton(string text, int width, string glyph)
        {
            var button = CreateStudioButton(text, width);
            // A button with empty text gets an icon-only layout.
            button.SetIcon(glyph, string.IsNullOrEmpty(text));
            return button;
        }

        private static Label CreateBadge(string text, Color background, Color foreground, int width)
        {
            return new StudioLabel
            {
                Text = text,
                Width = width,
                Height = 32,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                BackColor = background,
                ForeColor = foreground,
                Margin = new Padding(4, 0, 4, 0),
                Font = ModernTheme.CreateTextFont(UiTextRole.Emphasis)
            };
        }

        private static Label CreateTitleLabel(string text)
        {
            return new StudioLabel
            {
                Text = text,
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                AutoEllipsis = true,
                ForeColor = StudioPalette.Text,
                Font = ModernTheme.CreateTextFont(UiTextRole.Emphasis),
                BackColor = StudioPalette.Surface
            };
        }

        private static Label CreateSectionLabel(string text)
        {
            Label label = CreateTitleLabel(text);
            // A section label is a title label with 14 pixels of space above its text.
            label.Padding = new Padding(0, 14, 0, 0);
            return label;
        }

        private static Label CreateMutedLabel(string text)
        {
            return new StudioLabel
            {
                Text = text,
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                AutoEllipsis = true,
                ForeColor = StudioPalette.TextMuted,
                BackColor = StudioPalette.Surface
            };
        }

        private static Font ConsoleHeadingFont()
        {
            // Uses the default regular UI size, but bold.
            return DefaultUiFont.Create(DefaultUiFont.Regular.SizeInPoints, FontStyle.Bold);
        }
    }
}
