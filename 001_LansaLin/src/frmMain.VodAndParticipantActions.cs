/*
 * Runs the VOD transport bar and the participant controls of the main window. A timer-driven
 * RefreshVodControls polls the client's position, length and speed, then advances a set of pending
 * flags (stop, reset, restart, loop, EOF pause). Those flags turn multi-step requests into single
 * engine writes, and both the docked bar and an optional detached bar receive the same readings.
 * Buttons and keyboard shortcuts feed ExecuteVodCommand, which only sets flags or issues the first
 * engine write. Participant commands, whether from the context menu, a nested submenu or the icons
 * at the right edge of each list row, first select the target row. They then rerun
 * cmsUsers_Opening and act only through the original menu items, so every route shares one
 * enablement check.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using LansaLin.Client;

namespace LansaLin
{
    /// <summary>
    /// 라이브캐스트 강의실 프로그램 메인 화면
    /// </summary>
    internal partial class frmMain : AntdUI.Window
    {
        /// <summary>
        /// Reads the main view, so it is only usable after BuildStudioVodControls has assigned
        /// studioVodControls.
        /// </summary>
        internal int VodTrailingIconCenterInset => studioVodControls.TrailingIconCenterInset;

        /// <summary>
        /// Rebuilds pnlVod around a fresh VodPlayerControls and hides the older toolstrip. The row
        /// is shown only in VOD mode. Each tick of studioVodTimer then drives the polling refresh
        /// that keeps both control rows in step with the engine.
        /// </summary>
        private Control BuildStudioVodControls()
        {
            pnlVod.Controls.Clear();
            tsrVod.Visible = false;
            pnlVod.Dock = DockStyle.Bottom;
            pnlVod.BackColor = Color.White;
            pnlVod.Visible = Config.VodMode;
            studioVodControls = CreateVodView(pnlVod);
            studioVodTimer.Tick += (a, b) => RefreshVodControls();
            studioVodTimer.Start();
            // Disposing the timer with the form stops later ticks from calling RefreshVodControls
            // on a dead window.
            Disposed += (a, b) => { studioVodTimer.Dispose(); tsrVod.Dispose(); };
            return pnlVod;
        }

        /// <summary>
        /// Creates one transport view inside the given row and wires it to the shared command,
        /// volume, seek and speed paths. The row's height follows the view's height, and the parent
        /// relayout is posted rather than run inline.
        /// </summary>
        private VodPlayerControls CreateVodView(Panel row)
        {
            var view = new VodPlayerControls { Dock = DockStyle.Top };
            // Captured by both lambdas below, so each row gets its own flag. Any number of
            // SizeChanged events raised before the posted call runs produce a single parent
            // relayout.
            bool layoutPending = false;
            MethodInvoker finishLayout = () =>
            {
                layoutPending = false;
                // The posted delegate runs later on the message loop, and by then the row may be
                // disposed or detached from its parent.
                if (!row.IsDisposed && row.Parent != null && !row.Parent.IsDisposed)
                    row.Parent.PerformLayout(row, "Height");
            };
            view.SizeChanged += (a, b) =>
            {
                // Width-only changes leave the row height alone and trigger no relayout.
                if (row.Height == view.Height) return;
                row.Height = view.Height;
                // A docked row's height change renegotiates the sibling chat
                // layout. Wait until Windows.Forms has finished the child's
                // DPI/autosize pass; otherwise its bounds do not refresh.
                if (!layoutPending && row.IsHandleCreated && !row.IsDisposed)
                {
                    // BeginInvoke needs a created handle. Without one, nothing is queued and the
                    // flag stays clear, so a later resize can still schedule the relayout.
                    layoutPending = true;
                    row.BeginInvoke(finishLayout);
                }
            };
            view.Command += ExecuteVodCommand;
            view.VolumeChanged += ApplyReceiveVolume;
            // Seeds the view with the current receive volume, because VolumeChanged only reports
            // later user changes.
            view.UpdateVolume(ReadReceiveVolume());
            // A user seek cancels any stop, restart or reset in flight. Otherwise the next tick
            // could rewind to zero or restore speed on top of the chosen position.
            view.Seek += value => {
                if (!VodControlsReady()) return;
                studioVodStopPending = studioVodRestartPending = false;
                studioVodResetPending = false; ClientVar.myClient.VodPlayBackTime = value;
            };
            // The chosen speed becomes the resume speed. While a rewind is still unconfirmed, the
            // write is deferred: RefreshVodControls applies it once position 0 has been observed.
            view.Speed += value => {
                if (!VodControlsReady()) return;
                studioVodResumeSpeed = value; studioVodStopPending = false;
                if (studioVodResetPending) studioVodRestartPending = true;
                else ClientVar.myClient.VodPlaySpeed = value;
            };
            row.Controls.Add(view);
            // Sets the starting height directly, because the SizeChanged handler only reacts to
            // later changes.
            row.Height = view.Height;
            return view;
        }

        /// <summary>
        /// Returns null outside VOD mode, so callers must handle a missing row. The new row starts
        /// hidden. Only the latest detached view is tracked, and an earlier row's Disposed handler
        /// becomes a no-op through the ReferenceEquals check.
        /// </summary>
        internal Panel CreateDetachedVodControls()
        {
            if (!Config.VodMode) return null;
            var row = new Panel { Name = "detachedVodRow", Dock = DockStyle.Bottom, Visible = false };
            var view = CreateVodView(row);
            studioDetachedVodControls = view;
            // When the detached row goes away, the main row is shown again.
            row.Disposed += (a, b) => { if (ReferenceEquals(studioDetachedVodControls, view)) { studioDetachedVodControls = null; SetVodReceiverDetached(false); } };
            return row;
        }

        /// <summary>
        /// Hides the docked row while another row carries the controls. The immediate refresh then
        /// pushes current state to whichever row is visible.
        /// </summary>
        internal void SetVodReceiverDetached(bool detached)
        {
            studioVodReceiverDetached = detached;
            if (pnlVod != null && !pnlVod.IsDisposed)
                pnlVod.Visible = Config.VodMode && !detached;
            RefreshVodControls();
        }

        /// <summary>
        /// Applies the mode to the docked view unconditionally and to the detached view only while
        /// it is alive.
        /// </summary>
        internal void SetVodFullScreen(bool active)
        {
            studioVodControls.SetFullScreen(active);
            if (studioDetachedVodControls != null && !studioDetachedVodControls.IsDisposed)
                studioDetachedVodControls.SetFullScreen(active);
        }

        /// <summary>
        /// Re-indexes and opens the supplied recording while keeping VOD mode,
        /// the current screen window, and the already materialized controls.
        /// The source file is never modified.
        /// </summary>
        internal void ReplaceVodRecording(string fileName)
        {
            // Message: the recording file can only be replaced during VOD playback.
            if (!Config.VodMode)
                throw new InvalidOperationException("VOD 재생 중에만 녹화 파일을 바꿀 수 있습니다.");

            // Validate before replacing the active session so a bad file
            // leaves teaching playback untouched.
            using (var reader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                VodMp4Export.ReadHeader(reader);

            // Starts the new session before touching the current one. If Start throws, the new
            // client is disposed and ClientVar.myClient is left unchanged.
            var next = new LansaLin.Client.UIClient(fileName);
            try { next.Start(); }
            catch { next.Dispose(); throw; }
            // Publishes the new client first and only then cleans up the old one, so the ticking
            // refresh never reads a client that is being disposed.
            var previous = ClientVar.myClient;
            ClientVar.myClient = next;
            if (previous != null)
                ClientUiSafety.Cleanup(() => previous.Dispose(), "VOD_PREVIOUS_SESSION_DISPOSE");

            // Every pending flag belonged to the old file's timeline. Clearing them, and resetting
            // resume speed to 1, stops a stale stop, loop or restart from acting on the new
            // recording.
            studioVodResumeSpeed = 1;
            studioVodRepeat = studioVodLoopPending = studioVodStopPending = false;
            studioVodResetPending = studioVodRestartPending = studioVodEofPausePending = false;
            myLastIsReady = false;
            cbChatBox.Clear();
            // Pushes an empty update to each audio output so nothing from the previous recording
            // remains.
            if (myVideoAudioOut != null)
                foreach (NewVideoAudioOut audioOut in myVideoAudioOut)
                    if (audioOut != null) audioOut.Update(null, 0);
            // With a live screen form its picture is cleared. Otherwise myScreenAutoOpen is set to
            // true.
            if (myScreenForm != null && !myScreenForm.IsDisposed)
                myScreenForm.UpdateStudentScreen(null);
            else
                myScreenAutoOpen = true;
            // Zeroes both rows until the next tick reports the new session's real position and
            // length.
            studioVodControls.UpdatePlayback(0, 0, 0, 1, false);
            if (studioDetachedVodControls != null && !studioDetachedVodControls.IsDisposed)
                studioDetachedVodControls.UpdatePlayback(0, 0, 0, 1, false);
        }

        /// <summary>
        /// A full length of zero means there is nothing to seek or play, so transport commands and
        /// playback shortcuts are ignored until the client reports a positive length.
        /// </summary>
        private bool VodControlsReady()
        {
            var client = ClientVar.myClient;
            return Config.VodMode && client != null && client.VodPlayFullLength > 0;
        }

        /// <summary>
        /// Volume, open, export and fullscreen run without a loaded recording; export and
        /// fullscreen run even outside VOD mode. Every other command needs VodControlsReady. Most
        /// commands only set flags or make a first engine write, and the closing RefreshVodControls
        /// call then moves the state machine forward immediately instead of waiting for the next
        /// tick.
        /// </summary>
        internal void ExecuteVodCommand(string command)
        {
            if (command == "volume")
            {
                if (Config.VodMode) ToggleReceiveMute();
                return;
            }
            if (command == "open")
            {
                if (Config.VodMode) VodOpen();
                return;
            }
            if (command == "export")
            {
                // The current source file is offered to the export dialog only when the client is
                // a UIClient; otherwise the dialog receives null.
                var client = ClientVar.myClient as LansaLin.Client.UIClient;
                using (var dialog = new VodExportForm(client == null ? null : client.VodSourceFile))
                    dialog.ShowDialog(this);
                return;
            }
            if (command == "fullscreen")
            {
                if (myScreenForm != null && !myScreenForm.IsDisposed)
                    myScreenForm.ToggleVodFullScreen();
                return;
            }
            if (!VodControlsReady()) return;
            // Every transport command except repeat cancels a pending stop or restart. Toggling
            // repeat must not interrupt a stop or restart already under way.
            if (command != "repeat")
                studioVodStopPending = studioVodRestartPending = false;
            switch (command)
            {
            case "start":
                // A manual reset cancels any previous STOP inspection or pending RESTART.
                studioVodResetPending = false;
                ClientVar.myClient.VodPlayBackTime = 0;
                break;
            // Skip commands leave studioVodResetPending false, so a rewind still in flight no
            // longer holds back a later deferred PLAY.
            case "back":
                studioVodResetPending = false;
                tsbVodSkipBack_Click(null, EventArgs.Empty);
                break;
            case "forward":
                studioVodResetPending = false;
                tsbVodSkipForward_Click(null, EventArgs.Empty);
                break;
            case "play":
                if (studioVodResetPending)
                {
                    // Observe the zero position published by the not-yet-completed
                    // RESET before commanding PLAY. Restore speed only then.
                    studioVodRestartPending = true;
                }
                else
                {
                    // At or past the end, PLAY rewinds to 0 and defers the speed write to
                    // RefreshVodControls, which applies it once the position reads below the
                    // length. Below the end, a positive speed means playing, so PLAY pauses; a
                    // zero speed resumes at the last remembered speed.
                    if (ClientVar.myClient.VodPlayBackTime >= ClientVar.myClient.VodPlayFullLength)
                    {
                        // Explicit PLAY from the finished position starts the file once.
                        ClientVar.myClient.VodPlayBackTime = 0; studioVodRestartPending = true;
                    }
                    else if (ClientVar.myClient.VodPlaySpeed > 0)
                        tsbVodPause_Click(null, EventArgs.Empty);
                    else
                        ClientVar.myClient.VodPlaySpeed = studioVodResumeSpeed;
                }
                break;
            // Only the pause is issued here. The rewind to 0 waits until a tick reads speed 0, so
            // a seek cannot race the pause.
            case "stop":
                tsbVodPause_Click(null, EventArgs.Empty);
                // Return to the file start after the pause command is observed.
                studioVodStopPending = true;
                break;
            // Repeat only toggles the flag. Looping itself happens in RefreshVodControls when the
            // end is reached.
            case "repeat":
                studioVodRepeat = !studioVodRepeat;
                break;
            }
            RefreshVodControls();
        }

        /// <summary>
        /// Runs on every timer tick and after each command. Example for STOP at position 5000:
        /// speed reads 0, so the rewind is issued and studioVodResetPending is set. A later tick
        /// reads position 0 and clears it. A PLAY pressed in between only set
        /// studioVodRestartPending, and the next tick with position below length writes the resume
        /// speed.
        /// </summary>
        private void RefreshVodControls()
        {
            // Ticks can still arrive while the form is closing or before the docked view exists.
            if (IsDisposed || Disposing || studioVodControls == null) return;
            // Volume is synced before the readiness check, so the mute display stays current even
            // with no recording loaded.
            SyncVodVolume(ReadReceiveVolume());
            pnlVod.Visible = Config.VodMode && !studioVodReceiverDetached;
            if (!VodControlsReady()) return;
            int position = ClientVar.myClient.VodPlayBackTime;
            int length = ClientVar.myClient.VodPlayFullLength;
            float speed = ClientVar.myClient.VodPlaySpeed;
            // Remembers the last positive speed. For example, pausing during 2.0x playback makes a
            // later resume return to 2.0 rather than 1.
            if (speed > 0) studioVodResumeSpeed = speed;
            // The stop rewind waits for the pause to be observed as speed 0. A file already at
            // position 0 needs no seek, so no reset is pending.
            if (studioVodStopPending && speed == 0)
            {
                if (position != 0) { studioVodResetPending = true; ClientVar.myClient.VodPlayBackTime = 0; }
                studioVodStopPending = false;
            }
            // A pending rewind counts as complete only once the engine reports position 0.
            if (studioVodResetPending && position == 0) studioVodResetPending = false;
            // AutoStart may open a file already at its end; issuing a new seek
            // when PLAY is pressed can race the prior EOF rewind.
            if (studioVodRestartPending && !studioVodResetPending && position < length)
            {
                // Clearing the flag in the same step as the speed write restores speed exactly
                // once.
                ClientVar.myClient.VodPlaySpeed = studioVodResumeSpeed; studioVodRestartPending = false;
            }
            // With repeat on and playback still moving at the end, the position is sent back to 0.
            // studioVodLoopPending blocks a second seek on each tick until the position drops
            // below the length.
            if (studioVodRepeat && !studioVodStopPending && !studioVodRestartPending && speed > 0 && position >= length && !studioVodLoopPending)
            {
                ClientVar.myClient.VodPlayBackTime = 0; studioVodLoopPending = true;
            }
            if (position < length) studioVodLoopPending = false;
            // The engine's RESET/PLAY sequence may report speed 0 during
            // renegotiation while the position is still non-zero. Leave that
            // transition alone; explicit PAUSE and EOF remain pausing endings.
            if (speed == 0 || position < length) studioVodEofPausePending = false;
            // Without repeat, reaching the end while the speed is still positive forces a pause
            // once. The flag prevents writing speed 0 on every tick while the engine keeps
            // reporting the end position.
            if (!studioVodRepeat && !studioVodStopPending && !studioVodRestartPending && !studioVodEofPausePending && position >= length && speed > 0)
            {
                ClientVar.myClient.VodPlaySpeed = 0; studioVodEofPausePending = true;
            }
            int delay = ClientVar.myClient.VodPlayLength;
            // Both rows receive identical readings, so the docked and detached bars never
            // disagree.
            studioVodControls.UpdatePlayback(position, length, delay, speed, studioVodRepeat);
            if (studioDetachedVodControls != null && !studioDetachedVodControls.IsDisposed)
                studioDetachedVodControls.UpdatePlayback(position, length, delay, speed, studioVodRepeat);
        }

        // Keeps the volume display of both control rows in step with the engine value.
        private void SyncVodVolume(int value)
        {
            // Only nonzero values are kept, so muting (0) does not lose the level to return to.
            if (value > 0) studioVodRestoreVolume = value;
            // RefreshVodControls also runs over a VOD opened by another mode or
            // client before those bars exist; guard both directions.
            if (studioVodControls != null && !studioVodControls.IsDisposed)
                studioVodControls.UpdateVolume(value);
            if (studioDetachedVodControls != null && !studioDetachedVodControls.IsDisposed)
                studioDetachedVodControls.UpdateVolume(value);
        }

        /// <summary>
        /// Playback keys are offered to HandleVodPlaybackKey before normal processing. The base
        /// handler only runs when that method declines the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return HandleVodPlaybackKey(ActiveControl, keyData)
                   || base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// F11 is handled before the readiness check, so fullscreen works with no recording loaded.
        /// The loop then walks nested containers down to the innermost focused control, which
        /// decides whether the key belongs to it.
        /// </summary>
        internal bool HandleVodPlaybackKey(Control focused, Keys keyData)
        {
            if (Config.VodMode && keyData == Keys.F11)
            {
                ExecuteVodCommand("fullscreen");
                return true;
            }
            while (focused is ContainerControl && ((ContainerControl)focused).ActiveControl != null)
                focused = ((ContainerControl)focused).ActiveControl;
            // Arrow and Space shortcuts need a loaded recording; otherwise the key passes through.
            if (!VodControlsReady()) return false;
            // Never steal ordinary editing/list/button keys from controls that
            // already own them. The timeline accepts shortcuts only while it
            // has focus; Play/Space remains the exclusive transport command so
            // normal activation controls keep their native semantics.
            if (focused is TextBoxBase || focused is ComboBox || focused is VodButton
                || (focused is VodTimeline && keyData != Keys.Space)
                || (focused != null && (focused.AccessibleRole == AccessibleRole.ScrollBar
                    || focused.AccessibleRole == AccessibleRole.Slider)
                    && keyData != Keys.Space))
                return false;
            string command;
            // Left, Right and Space are the only shortcuts. Any other key returns false and
            // continues to the base handler.
            switch (keyData)
            {
                case Keys.Left: command = "back"; break;
                case Keys.Right: command = "forward"; break;
                case Keys.Space: command = "play"; break; // shared Play/Pause slot
                default: return false;
            }
            ExecuteVodCommand(command);
            return true;
        }

        /// <summary>
        /// Asks a ready, non-caster participant to accept a speaking invitation. The dialog is
        /// modal, so afterwards the code checks that the same client is still current and ready
        /// before replying. A reply is never sent on a replaced or dropped session.
        /// </summary>
        private void ShowStudentMicrophoneInvitation()
        {
            LansaLin.Client.IUIClient invitationClient = ClientVar.myClient;
            if (invitationClient == null || !invitationClient.IsReady || invitationClient.AmICaster) return;
            System.Media.SystemSounds.Asterisk.Play();
            DialogResult answer;
            using (frmMsgbox invitation = new frmMsgbox())
                answer = invitation.ShowMessage("LansaLin", Resource.String("InvitedLecturing"), SystemIcons.Question, this, false);
            // Any result other than OK, including closing the dialog, counts as a refusal and
            // sends "0".
            bool accepted = answer == DialogResult.OK;
            if (!ReferenceEquals(ClientVar.myClient, invitationClient) || !invitationClient.IsReady) return;
            // Only after an acceptance is sent is the follow-up information message shown.
            invitationClient.SendCommand(CHAT_COMMAND.CASTER_CONFIRM, accepted ? "1" : "0");
            if (!accepted) return;
            using (frmMsgbox applied = new frmMsgbox())
                applied.ShowCore("LansaLin", Resource.String("RequestReadyLecturing"), SystemIcons.Information, this, false, DialogResult.OK, DialogResult.Cancel, false);
        }

        /// <summary>
        /// Rebuilds the participant context menu in a fixed order: disabled heading, secret/filter
        /// chat items, on-air, then the mute, sub-teacher and kick-out items, each group separated.
        /// The menu owns its generated font, and the Opening handler adjusts the heading and
        /// separator visibility.
        /// </summary>
        private void InitializeStudentParticipationMenu()
        {
            var heading = new ToolStripMenuItem("참여자") { Name = "participantMenuHeading", Enabled = false };
            var participation = new ToolStripSeparator();
            var administration = new ToolStripSeparator();
            cmsUsers.Items.Clear();
            cmsUsers.Items.AddRange(new ToolStripItem[] {
                heading, new ToolStripSeparator(), tsmChatSecret, tsmChatFilter,
                participation, tsmUserOnAir, administration, tsmUserMute, tsmSetSubTeacher, tsmUserOut
            });
            var menuFont = ModernTheme.CreateUiFont(9.75f);
            cmsUsers.Font = menuFont;
            ((StudioMenu)cmsUsers).FitAllItems = true;
            // The font is created here and disposed together with the menu that uses it.
            cmsUsers.Disposed += (a, b) => menuFont.Dispose();
            cmsUsers.Opening += (a, b) =>
            {
                uint key = 0;
                if (lvExUsers.SelectedItems.Count > 0)
                    uint.TryParse(lvExUsers.SelectedItems[0].Tag.ToString(), out key);
                // The disabled heading shows the selected participant's row text and falls back to
                // the generic label with no selection.
                heading.Text = lvExUsers.SelectedItems.Count > 0 ? lvExUsers.SelectedItems[0].Text : "참여자";
                // A separator is shown only when at least one item in the group after it is
                // visible, so no empty group is framed.
                participation.Visible = tsmUserOnAir.Visible;
                administration.Visible = tsmUserMute.Visible || tsmSetSubTeacher.Visible || tsmUserOut.Visible;
            };
        }

        /// <summary>
        /// Copies the currently usable participant menu items into a submenu for one participant.
        /// The parent is hidden when the participant cannot be selected or the opening check
        /// cancels. Each copy re-validates its target when clicked.
        /// </summary>
        internal void FillParticipantActions(ToolStripMenuItem parent, uint key)
        {
            while (parent.DropDownItems.Count > 0) parent.DropDownItems[0].Dispose();
            // Selecting the row first matters because cmsUsers_Opening and the original click
            // handlers work on the list's current selection.
            parent.Available = SelectParticipantTarget(key);
            if (!parent.Available) return;
            // Runs the menu's opening logic without showing the menu, just to compute each item's
            // Available, Enabled and Checked state for this target.
            var guard = new System.ComponentModel.CancelEventArgs();
            cmsUsers_Opening(cmsUsers, guard);
            if (guard.Cancel) { parent.Available = false; return; }
            parent.Text = lvExUsers.SelectedItems[0].Text + " · 참여자 작업";
            parent.DropDown.Font = cmsUsers.Font;
            foreach (ToolStripItem item in cmsUsers.Items)
            {
                var source = item as ToolStripMenuItem;
                // Skips the heading, all separators and anything the opening logic hid. The
                // submenu inserts its own separators where they are needed.
                if (source == null || source.Name == "participantMenuHeading" || !source.Available) continue;
                // Separators document the participation/authority boundaries
                // without weakening denial or handler-side target revalidation.
                if ((source == tsmUserOnAir || source == tsmUserMute) && parent.DropDownItems.Count > 0)
                    parent.DropDownItems.Add(new ToolStripSeparator());
                // Enabled and Checked are a snapshot taken at fill time. The click handler below
                // checks them again before acting.
                var action = new ToolStripMenuItem(source.Text) {
                    Name = source.Name, Enabled = source.Enabled, Checked = source.Checked
                };
                // The selection may have changed since the submenu was built. The row is
                // reselected and the opening logic rerun, and the original item fires only if it
                // is still available and enabled.
                action.Click += (a, b) => {
                    if (!SelectParticipantTarget(key)) return;
                    var valid = new System.ComponentModel.CancelEventArgs();
                    cmsUsers_Opening(cmsUsers, valid);
                    if (!valid.Cancel && source.Available && source.Enabled) source.PerformClick();
                };
                parent.DropDownItems.Add(action);
            }
        }

        /// <summary>
        /// Succeeds only for a ready client that knows the key and a list row whose Tag parses to
        /// it. Only that row stays selected and focused, so menu handlers that read
        /// SelectedItems[0] act on it. Convert.ToString turns a null tag into an empty string,
        /// which fails to parse and is skipped.
        /// </summary>
        private bool SelectParticipantTarget(uint key)
        {
            var client = ClientVar.myClient;
            if (client == null || !client.IsReady || client.FindUser(key) == null) return false;
            foreach (ListViewItem item in lvExUsers.Items)
            {
                uint itemKey;
                if (uint.TryParse(Convert.ToString(item.Tag), out itemKey) && itemKey == key)
                {
                    lvExUsers.SelectedItems.Clear();
                    item.Selected = item.Focused = true;
                    return true;
                }
            }
            return false;
        }

        private Control BuildStudentMicrophoneControls()
        {
            // The panel starts hidden with a provisional height. UpdateStudentMicrophoneControls
            // shows it, and ArrangeStudentMicrophoneControls sets the real height.
            studentMicrophonePanel = new Panel
            {
                Name = "studentMicrophonePanel",
                Dock = DockStyle.Bottom,
                Height = 44,
                Visible = false
            };
            studentMicrophoneToggle = CreateStudioButton("마이크 OFF", 94, "mic");
            studentMicrophoneToggle.Name = "studentMicrophoneToggle";
            studentMicrophoneToggle.ConsoleStyle = true;
            studentMicrophoneToggle.SetJoinedEdge(true, true);
            studentMicrophoneSelect = CreateStudioButton("마이크 선택", 140, "mic");
            studentMicrophoneSelect.Name = "studentMicrophoneSelect";
            studentMicrophoneSelect.ConsoleStyle = true;
            studentMicrophoneSelect.SetJoinedEdge(true, true);
            studentMicrophoneSelect.Click += (sender, e) => ExecuteStudioAction(
                () => OpenAudioSourceMenu(studentMicrophoneSelect), false);
            // Ignored unless this client is currently the caster. Only myAudioOnAir flips here,
            // and the button text, state colour and layout are then refreshed.
            studentMicrophoneToggle.Click += (sender, e) =>
            {
                if (ClientVar.myClient == null || !ClientVar.myClient.AmICaster) return;
                ExecuteStudioAction(() =>
                {
                    myAudioOnAir = !myAudioOnAir;
                    UpdateStudentMicrophoneControls();
                }, false);
            };
            studentMicrophonePanel.Controls.Add(studentMicrophoneSelect);
            studentMicrophonePanel.Controls.Add(studentMicrophoneToggle);
            // Arranging on SizeChanged keeps the stacked or side-by-side choice in step with the
            // panel width.
            studentMicrophonePanel.SizeChanged += (sender, e) => ArrangeStudentMicrophoneControls();
            ArrangeStudentMicrophoneControls();
            return studentMicrophonePanel;
        }

        /// <summary>
        /// Example at 96 DPI: scale 1, inset 8, gap 6, buttons 32 high. With a 300 px panel the
        /// content is 284 wide; a label measuring 60 gives a status width of max(104, 108) = 108.
        /// Stacking starts below 108 + 8 + 88 = 204, so both buttons share one 44 px row: the
        /// selector is 168 wide at x 8 and the toggle 108 wide at x 184. A 200 px panel (content
        /// 184) stacks instead, giving a height of 84 and the toggle at y 46.
        /// </summary>
        private void ArrangeStudentMicrophoneControls()
        {
            float uiScale = studentMicrophonePanel.DeviceDpi / 96F;
            int inset = (int)Math.Round(8 * uiScale), rowGap = (int)Math.Round(6 * uiScale);
            int horizontalInset = inset, buttonHeight = (int)Math.Round(32 * uiScale);
            int contentWidth = Math.Max(1, studentMicrophonePanel.ClientSize.Width - inset * 2);
            string statusText = myAudioOnAir ? "마이크 ON" : "마이크 OFF";
            int statusWidth = Math.Max((int)Math.Round(104 * uiScale),
                TextRenderer.MeasureText(statusText, studentMicrophoneToggle.Font,
                    Size.Empty, TextFormatFlags.NoPadding).Width + (int)Math.Round(48 * uiScale));
            // Side by side, the selector's width is content minus status minus inset. Stacking
            // begins as soon as that would fall under 88 scaled pixels.
            bool stacked = contentWidth < statusWidth + horizontalInset + (int)Math.Round(88 * uiScale);
            studentMicrophonePanel.Height = rowGap * 2 + buttonHeight * (stacked ? 2 : 1)
                + (stacked ? horizontalInset : 0);
            studentMicrophoneSelect.SetBounds(inset, rowGap,
                stacked ? contentWidth : contentWidth - statusWidth - horizontalInset, buttonHeight);
            studentMicrophoneToggle.SetBounds(stacked ? inset : inset + contentWidth - statusWidth,
                stacked ? rowGap + buttonHeight + horizontalInset : rowGap,
                stacked ? contentWidth : statusWidth, buttonHeight);
            // The toggle collapses to the short state word when the row is
            // too narrow for the full label.
            studentMicrophoneToggle.Text = contentWidth < statusWidth ? (myAudioOnAir ? "ON" : "OFF") : statusText;
            // The accessible name and tooltip keep the full state label even when the visible text
            // is shortened.
            studentMicrophoneToggle.AccessibleName = statusText;
            SetStudioToolTip(studentMicrophoneToggle, statusText);
        }

        /// <summary>
        /// The bar is shown only to a non-teacher who is the current caster. Both buttons stay
        /// disabled until an audio input exists.
        /// </summary>
        private void UpdateStudentMicrophoneControls()
        {
            if (studentMicrophonePanel == null) return;
            bool visible = !Config.IsTeacher && ClientVar.myClient != null && ClientVar.myClient.AmICaster;
            // True only on the hidden-to-visible change. That is the one case where the docked
            // siblings must be relaid out to make room.
            bool revealed = visible && !studentMicrophonePanel.Visible;
            studentMicrophonePanel.Visible = visible;
            if (!visible) return;
            bool ready = myVideoAudioIn != null;
            studentMicrophoneSelect.Enabled = studentMicrophoneToggle.Enabled = ready;
            // Shows the selected input's name once one is set, a fallback label before that, and a
            // waiting label while no input exists.
            studentMicrophoneSelect.Text = !ready ? "마이크 준비 중"
                : string.IsNullOrEmpty(myVideoAudioIn.AudioSourceName) ? "마이크 선택"
                : myVideoAudioIn.AudioSourceName;
            studentMicrophoneToggle.Text = myAudioOnAir ? "마이크 ON" : "마이크 OFF";
            studentMicrophoneToggle.SetActive(myAudioOnAir, StudioPalette.Success);
            SetStudioToolTip(studentMicrophoneSelect, studentMicrophoneSelect.Text);
            ArrangeStudentMicrophoneControls();
            if (revealed && studentMicrophonePanel.Parent != null)
                studentMicrophonePanel.Parent.PerformLayout();
        }

        /// <summary>
        /// Four equal slots right-aligned in the row; index 0 is leftmost. Example: row.Right 400
        /// and a 32 px slot put action 0 at x 272 and action 3 at x 368. Below 72 DPI the slot
        /// stays at its 24 px minimum.
        /// </summary>
        private Rectangle ParticipantActionBounds(Rectangle row, int action)
        {
            int size = Math.Max(24, (int)Math.Round(32 * lvExUsers.DeviceDpi / 96F));
            return new Rectangle(row.Right - size * (4 - action), row.Top, size, row.Height);
        }

        /// <summary>
        /// Maps slot index to menu item (0 on-air, 1 kick-out, 2 mute, 3 secret chat). The row
        /// icons reuse exactly the context menu's availability and enablement for the selected
        /// participant.
        /// </summary>
        private bool ParticipantActionAllowed(uint key, int action)
        {
            if (!SelectParticipantTarget(key)) return false;
            var guard = new System.ComponentModel.CancelEventArgs();
            cmsUsers_Opening(cmsUsers, guard);
            if (guard.Cancel) return false;
            ToolStripMenuItem item = action == 0 ? tsmUserOnAir : action == 1 ? tsmUserOut : action == 2 ? tsmUserMute : tsmChatSecret;
            return item.Available && item.Enabled;
        }

        /// <summary>
        /// "On" means microphone caster for 0, chat allowed (not muted) for 2, and an open whisper
        /// window for 3; kick-out (1) is never on. Callers check for a client first.
        /// </summary>
        private bool ParticipantActionOn(uint key, int action)
        {
            var client = ClientVar.myClient;
            return action == 2 ? !client.GetUserMuted(key)
                : action == 0 ? client.IsUserCaster(key)
                : action == 3 && cbChatBox.IsWhisperOpen(client.GetUserAlias(key));
        }

        /// <summary>
        /// Each tip states the current state and what a click will do. Kick-out always carries the
        /// same text.
        /// </summary>
        private string ParticipantActionTip(uint key, int action)
        {
            bool on = ParticipantActionOn(key, action);
            return action == 2 ? (on ? "채팅 ON · 채팅 금지" : "채팅 OFF · 채팅 허용")
                : action == 1 ? "강퇴 (확인 후 실행)"
                : action == 0 ? (on ? "마이크 ON · 참여 종료" : "마이크 OFF · 참여 초대 보내기")
                : (on ? "1:1 대화 ON · 대화창 닫기" : "1:1 대화 OFF · 대화창 열기");
        }

        /// <summary>
        /// Wires drawing, hover tips and clicks for the row action icons. hover stores "tag:text"
        /// of the last shown tip, so mouse moves over the same slot of the same row do not keep
        /// reshowing it.
        /// </summary>
        private void InitializeParticipantRowActions()
        {
            // Right-edge commands act on the participant shown in each row.
            lvExUsers.DrawRowActions = DrawParticipantRowActions;
            // A whisper window opening or closing changes the slot 3 icon, so the list is
            // repainted.
            cbChatBox.WhisperStateChanged += () => { if (!lvExUsers.IsDisposed) lvExUsers.Invalidate(); };
            string hover = string.Empty;
            Action hideTip = () => { hover = string.Empty; studioToolTip.Hide((Control)lvExUsers); SetStudioToolTip(lvExUsers, string.Empty); };
            lvExUsers.MouseLeave += (sender, e) => hideTip();
            // A transient action tip must not follow list rows narrowed by a vertical scrollbar.
            lvExUsers.MouseWheel += (sender, e) => hideTip();
            lvExUsers.MouseUp += (sender, e) =>
            {
                if (e.Button != MouseButtons.Left) return;
                hideTip();
                // All four slots are hit-tested even where only the whisper icon is drawn.
                // ExecuteParticipantAction's permission check rejects slots the user may not use.
                var row = lvExUsers.GetItemAt(e.X, e.Y);
                if (row == null || !(row.Tag is uint)) return;
                Rectangle bounds = row.SubItems[0].Bounds;
                for (int index = 0; index < 4; index++)
                {
                    if (!ParticipantActionBounds(bounds, index).Contains(e.Location)) continue;
                    // Copies the loop index so the deferred action gets this slot rather than the
                    // loop variable.
                    int selected = index;
                    // Route through the standard menu item so right-click and
                    // row controls share one enablement/click implementation.
                    ExecuteStudioAction(() => ExecuteParticipantAction((uint)row.Tag, selected), false);
                    break;
                }
            };
            // Tips appear only over rows of other participants the client knows. Managers see tips
            // on all four slots; everyone else only on the whisper slot. The hand cursor marks a
            // slot that has a tip.
            lvExUsers.MouseMove += (sender, e) =>
            {
                var row = lvExUsers.GetItemAt(e.X, e.Y);
                string text = string.Empty;
                if (row != null && row.Tag is uint && ClientVar.myClient != null && ClientVar.myClient.IsReady)
                {
                    uint key = (uint)row.Tag;
                    var client = ClientVar.myClient;
                    if (key != client.MyUserKey && client.FindUser(key) != null)
                    {
                        bool teacher = Config.IsTeacher || Config.IsSubTeacher;
                        bool managed = teacher && client.GetUserLevel(key) != USER_LEVEL_CODE.TEACHER;
                        for (int action = managed ? 0 : 3; action < 4; action++)
                            if (ParticipantActionBounds(row.SubItems[0].Bounds, action).Contains(e.Location))
                                text = ParticipantActionTip(key, action);
                    }
                }
                lvExUsers.Cursor = text.Length == 0 ? Cursors.Default : Cursors.Hand;
                // Including the row tag means moving to the same slot on another row hides and
                // reshows the tip at the new spot.
                string target = row == null ? string.Empty : row.Tag + ":" + text;
                if (hover == target) return;
                hideTip(); hover = target;
                if (text.Length != 0)
                {
                    SetStudioToolTip(lvExUsers, text);
                    // The tip is offset below-right of the pointer and lasts at most 5000 ms.
                    studioToolTip.Show(text, (Control)lvExUsers, e.X + 12, e.Y + 20, 5000);
                }
            };
        }

        /// <summary>
        /// Returns the left edge of the drawn icon area, or bounds.Right when nothing is drawn: in
        /// VOD mode, with no ready client, on the user's own row or for unknown users. Teachers and
        /// sub-teachers get all four icons on non-teacher rows; other rows show only the whisper
        /// icon.
        /// </summary>
        private int DrawParticipantRowActions(ListViewItem row, Graphics graphics, Rectangle bounds)
        {
            var client = ClientVar.myClient;
            if (Config.VodMode || client == null || !client.IsReady || !(row.Tag is uint)) return bounds.Right;
            uint key = (uint)row.Tag;
            if (key == client.MyUserKey || client.FindUser(key) == null) return bounds.Right;
            bool teacher = Config.IsTeacher || Config.IsSubTeacher;
            bool managed = teacher && client.GetUserLevel(key) != USER_LEVEL_CODE.TEACHER;
            bool micOn = ParticipantActionOn(key, 0);
            bool chatAllowed = ParticipantActionOn(key, 2);
            bool whisperOpen = ParticipantActionOn(key, 3);
            // Only the span covered by the icons is repainted with the list background, clamped to
            // the row's left edge.
            int actionLeft = ParticipantActionBounds(bounds, managed ? 0 : 3).Left;
            // Clear the area behind the action icons.
            using (var fill = new SolidBrush(lvExUsers.BackColor))
                graphics.FillRectangle(fill, Rectangle.FromLTRB(Math.Max(bounds.Left, actionLeft),
                    bounds.Top, bounds.Right, bounds.Bottom));
            string[] glyphs = { "mic", "user-round-x", chatAllowed ? "message-circle" : "message-circle-off",
                whisperOpen ? "messages-square" : "message-square-lock" };
            for (int action = managed ? 0 : 3; action < 4; action++)
            {
                Rectangle icon = ParticipantActionBounds(bounds, action);
                // The icon keeps 10 px of padding but is at least 12 px, then capped by the slot
                // width. Example: a 32x28 slot gives min(22, max(12, 18)) = 18.
                int size = Math.Min(icon.Width - 10, Math.Max(12, icon.Height - 10));
                // Green means the state is on (microphone, chat allowed, whisper open) and red
                // means off. Kick-out is always red, and a closed whisper is muted grey.
                Color color = action == 0 ? (micOn ? StudioPalette.Success : StudioPalette.Danger)
                    : action == 1 ? StudioPalette.Danger
                    : action == 2 ? (chatAllowed ? StudioPalette.Success : StudioPalette.Danger)
                    : whisperOpen ? StudioPalette.Success : StudioPalette.TextMuted;
                using (Bitmap glyph = ModernIcons.CreateGlyph(glyphs[action], color, size, 1.5F))
                    graphics.DrawImage(glyph, icon.Left + (icon.Width - size) / 2,
                        icon.Top + (icon.Height - size) / 2, size, size);
            }
            return actionLeft;
        }

        /// <summary>
        /// Re-checks permission at click time, which also selects the target row. Kick-out
        /// therefore runs UserKickOut against that selection, while the other actions address the
        /// user by "#" plus the invariant-culture key. Each toggle sends the opposite of the state
        /// read now.
        /// </summary>
        private void ExecuteParticipantAction(uint key, int action)
        {
            if (!ParticipantActionAllowed(key, action)) return;
            var client = ClientVar.myClient;
            string target = "#" + key.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (action == 0)
                client.SendCommand(client.IsUserCaster(key) ? CHAT_COMMAND.CASTER_OFF : CHAT_COMMAND.CASTER_ON, target);
            else if (action == 1)
                UserKickOut();
            else if (action == 2)
                client.SendCommand(client.GetUserMuted(key) ? CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_ON : CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_OFF, target);
            else
                cbChatBox.ToggleWhisperChat(client.GetUserAlias(key));
            // Repaints so the row icons reflect the new state.
            lvExUsers.Invalidate();
        }
    }
}
