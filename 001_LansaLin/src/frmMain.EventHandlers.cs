/*
 * Handles the main window's toolbar, menu and lifecycle events: picking and sharing a screen
 * source, switching the audio and screen broadcast flags, moderating a participant chosen in the
 * user list or on a video panel, controlling recorded-session playback, and shutting down. A
 * screen choice builds a ScreenTargetStruct and either starts the grabbing form or retargets the
 * one already open; ScreenClosed resets that state when the form goes away. On-air state is not
 * kept in this class: it is read from and written to myVideoAudioIn.AudioOnAir and the grabber's
 * OnAir. Each setter refreshes button images and labels and then calls UpdateAllOnAir. Participant
 * actions read the first selected list item's Tag as a uint user key and send CHAT_COMMAND values
 * through ClientVar.myClient. The exit paths, form closing and disposal all call DestroyObject.
 */
using AntdUI;
using LansaLin.Screen;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace LansaLin
{
    partial class frmMain : Window
    {
        #region Combobox 채우기
        /// <summary>
        /// Rebuilds the dropdown in a fixed order: the window entries from TaskBarWindows, a
        /// separator, the area item (empty tag), another separator, then the whiteboard item tagged
        /// "_blank" and the image item tagged "_image". Every item gets the same click handler, so
        /// SelectScreenSource tells them apart by Text or Tag.
        /// </summary>
        private void ScreenSelectFillComboBox(ToolStripSplitButton combo, EventHandler evnt)
        {
            combo.DropDownItems.Clear();
            TaskBarWindows.FillComboBox(combo, evnt);
            combo.DropDownItems.Add(new ToolStripSeparator());
            combo.DropDownItems.Add(TaskBarWindows.GetScreenItem(
                    Resource.String("area_sceen_sharing"), LansaLinRes.icon_area, "", evnt));
            combo.DropDownItems.Add(new ToolStripSeparator());
            combo.DropDownItems.Add(TaskBarWindows.GetScreenItem(
                    Resource.String("whiteboard_screen_sharing"), LansaLinRes.icon_whiteboard, "_blank", evnt));
            combo.DropDownItems.Add(TaskBarWindows.GetScreenItem(
                    Resource.String("image_screen_sharing"), null, "_image", evnt));
        }

        public void tsbWindowsItem_Click(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if this handler is attached to anything other
            // than a ToolStripMenuItem. Passing true means picking a source also puts the screen
            // on air at once.
            SelectScreenSource((ToolStripMenuItem)sender, true);
        }
        #endregion Combobox 채우기

        #region 화면공유

        private void SelectScreenSource(ToolStripMenuItem source, bool startBroadcast)
        {
            // Only the teacher can choose or control a shared screen; for anyone else every menu
            // pick is ignored.
            if (!Config.IsTeacher) return;

            ToolStripMenuItem tsi = source;
            // Every item that reaches this point must carry a Tag, because ToString on a null Tag
            // throws NullReferenceException.
            string tag = tsi.Tag.ToString();

            if (tag.Equals("@@@"))
            {
                string menuName = tsi.Text;

                // Command items are matched by their localized display text, so they must be
                // created with exactly these resource strings or no branch is taken.
                if (menuName == Resource.String("start_screen_sharing"))
                {
                    myScreenOnAir = true;
                }
                else if (menuName == Resource.String("stop_screen_sharing"))
                {
                    myScreenOnAir = false;
                }
                else if (menuName == Resource.String("quit_screen_sharing"))
                {
                    ScreenStop();
                }
            }
            else
            {
                // The tooltip is set before the target is built, so it already shows the new item
                // even when a later step returns early.
                tsbScreenSelect.ToolTipText = tsi.Text;
                ScreenTargetStruct st = null;
                if (tsi.Text == Resource.String("area_sceen_sharing"))
                {
                    using (RegionSelectorForm selector = new RegionSelectorForm())
                    {
                        // A cancelled dialog or a zero-size selection returns without touching the
                        // current share.
                        if (selector.ShowDialog(this) != DialogResult.OK || selector.SelectedRegion.IsEmpty)
                        {
                            return;
                        }

                        // The region is checked a second time after normalization, and an empty
                        // result also cancels the selection.
                        Rectangle normalizedRegion = Grabber.NormalizeRegionForCapture(selector.SelectedRegion);
                        if (normalizedRegion.IsEmpty)
                        {
                            return;
                        }

                        st = ScreenTargetStruct.NewScreenArea(normalizedRegion);
                    }
                }
                else if (tsi.Tag.ToString() == "_blank")
                {
                    // The whiteboard is shared as a single white colour target.
                    st = ScreenTargetStruct.NewSingleColor(Color.White);
                }
                else if (tsi.Tag.ToString() == "_image")
                {
                    using (OpenFileDialog ofd = new OpenFileDialog())
                    {
                        ofd.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)"
                            + "|*.BMP;*.JPG;*.GIF;*.PNG|"
                            + "All files (*.*)|*.*";
                        ofd.FilterIndex = 1;
                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            string imageFile = ofd.FileName;
                            try
                            {
                                // Any exception from Image.FromFile, such as a missing or
                                // unreadable file, leaves st null, and the method then returns
                                // without a message.
                                st = ScreenTargetStruct.NewSingleImage(Image.FromFile(imageFile));
                            }
                            catch
                            {
                                st = null;
                            }
                        }
                    }
                }
                else
                {
                    // Any other tag is read as a decimal window handle. int.Parse throws on text
                    // that is not a number or that exceeds the Int32 range, and that exception is
                    // not caught here.
                    st = ScreenTargetStruct.NewExternalWindow(
                        (IntPtr)(int.Parse(tsi.Tag.ToString())), false);
                }

                if (st == null)
                {
                    return;
                }

                // The first selection creates the grabbing form and enables pop-out sharing. Later
                // selections reuse that form, ending any whiteboard session before switching its
                // target.
                if (myScreenForm == null)
                {
                    myScreenForm = frmScreen.StartGrabbing(this, st);
                    tsbPopShare.Enabled = true;
                }
                else
                {
                    myScreenForm.WhiteboardEnd();
                    myScreenForm.SetTargetWindow(st);
                }

                // If StartGrabbing returned null, the setter runs with false and the screen stays
                // off air.
                myScreenOnAir = startBroadcast && myScreenForm != null;
                // The preview, the capture status and the selection labels are refreshed only
                // while the grabbing form exists and is not disposed.
                if (myScreenForm != null && !myScreenForm.IsDisposed)
                {
                    studioSelectedScreenName = tsi.Text;
                    UpdateConsolePreview(st);
                    studioCaptureStatus.Text = string.Empty;
                    UpdateBroadcastSelectionLabels();
                }
            }
        }

        private void ScreenStop()
        {
            // The on-air flag is cleared before the close request. myScreenForm is passed by ref
            // so that ScreenRequestClose can change or clear the field itself.
            myScreenOnAir = false;
            frmScreen.ScreenRequestClose(ref myScreenForm);
        }

        /// <summary>
        /// Called when the grabbing form closes, and resets every piece of sharing state. An
        /// exception in any step skips the remaining steps without notice.
        /// </summary>
        public void ScreenClosed()
        {
            try
            {
                tsbScreenSelect.ToolTipText = Resource.String("select_the_screen_to_share");
                myScreenAutoOpen = false;
                myScreenForm = null;
                HideStudentReceiverPane();
                // This runs after myScreenForm is set to null, so the myScreenOnAir setter does
                // not call UpdateTransmissionButton on the form that is closing.
                myScreenOnAir = false;
                if (Config.IsTeacher)
                {
                    tsbPopShare.Enabled = false;
                }
            }
            catch { }
        }

        #endregion 화면공유

        #region 소리설정
        private void tsvAudioVolume_ValueChanged(int value)
        {
        }

        private void tsvMicVolume_ValueChanged(int value)
        {
        }
        #endregion 소리설정


        private void tsbUserFilter_Click(object sender, EventArgs e)
        {
            UserFilter();
        }

        /// <summary>
        /// Acts only on the first selected row, whose Tag must parse as a uint key; a parse failure
        /// is caught and nothing happens. The user is selected before SetFilter so that the filter
        /// applies to that user.
        /// </summary>
        private void UserFilter()
        {
            try
            { 
                if (lvExUsers.SelectedItems.Count > 0)
                {
                    uint selectedKey = uint.Parse(lvExUsers.SelectedItems[0].Tag.ToString());
                    myChatView.UserSelect(selectedKey);
                    myChatView.SetFilter();
                }
            }
            catch { }
        }

        private void tsbUserBlock_Click(object sender, EventArgs e)
        {
            UserMute();
        }

        /// <summary>
        /// Toggles chat permission. A muted user is sent USER_SEND_CHAT_ALLOWED_ON, anyone else
        /// USER_SEND_CHAT_ALLOWED_OFF. The command addresses the user by alias; the key is used
        /// only to look up the current mute state.
        /// </summary>
        private void UserMute()
        {
            try
            { 
                if (lvExUsers.SelectedItems.Count > 0)
                {
                    string selectedAlias = lvExUsers.SelectedItems[0].Text;
                    uint selectedKey = uint.Parse(lvExUsers.SelectedItems[0].Tag.ToString());

                    if (ClientVar.myClient.GetUserMuted(selectedKey))
                    {
                        ClientVar.myClient.SendCommand(CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_ON, selectedAlias);
                    }
                    else
                    {
                        ClientVar.myClient.SendCommand(CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_OFF, selectedAlias);
                    }
                }
            }
            catch { }
        }

        private void tsbUserOut_Click(object sender, EventArgs e)
        {
            UserKickOut();
        }

        /// <summary>
        /// Removes the selected participant by key through RequestParticipantKick. A Tag that does
        /// not parse stops the request before it is made.
        /// </summary>
        private void UserKickOut()
        {
            try
            { 
                if (lvExUsers.SelectedItems.Count > 0)
                {
                    string selectedAlias = lvExUsers.SelectedItems[0].Text;
                    uint selectedKey = uint.Parse(lvExUsers.SelectedItems[0].Tag.ToString());

                    RequestParticipantKick(selectedKey);
                }
            }
            catch { }
        }

        private void tsChatWhisper_Click(object sender, EventArgs e)
        {
            UserWhisper();
        }

        /// <summary>
        /// Opens or closes the whisper chat for the selected alias. The key is parsed first, so a
        /// row with a bad Tag does nothing.
        /// </summary>
        private void UserWhisper()
        {
            try
            {
                if (lvExUsers.SelectedItems.Count > 0)
                {
                    string selectedAlias = lvExUsers.SelectedItems[0].Text;
                    uint selectedKey = uint.Parse(lvExUsers.SelectedItems[0].Tag.ToString());

                    cbChatBox.ToggleWhisperChat(selectedAlias);
                }
            }
            catch { }
        }

        /// <summary>
        /// Toggles microphone participation: a user who is already a caster gets CASTER_OFF, anyone
        /// else gets CASTER_ON, both addressed by alias.
        /// </summary>
        private void UserOnAir()
        {
            try
            { 
                if (lvExUsers.SelectedItems.Count > 0)
                {
                    string selectedAlias = lvExUsers.SelectedItems[0].Text;
                    uint selectedKey = uint.Parse(lvExUsers.SelectedItems[0].Tag.ToString());

                    bool isCaster = ClientVar.myClient.IsUserCaster(selectedKey);

                    if (isCaster)
                    {
                        ClientVar.myClient.SendCommand(CHAT_COMMAND.CASTER_OFF, selectedAlias);
                    }
                    else
                    {
                        ClientVar.myClient.SendCommand(CHAT_COMMAND.CASTER_ON, selectedAlias);
                    }
                }
            }
            catch { }
        }

        private void tsmSetSubTeacher_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvExUsers.SelectedItems.Count > 0)
                {
                    string selectedAlias = lvExUsers.SelectedItems[0].Text;

                    // The teacher's own row is skipped, so the teacher is never promoted or
                    // demoted here.
                    if (selectedAlias != ClientVar.myClient.TeacherAlias)
                    {
                        uint selectedKey = uint.Parse(lvExUsers.SelectedItems[0].Tag.ToString());
                        USER_LEVEL_CODE orgLevel = ClientVar.myClient.GetUserLevel(selectedKey);
                        string msg = string.Empty;
                        CHAT_COMMAND command = CHAT_COMMAND.INVALID;

                        // A sub teacher is offered demotion; any other level is offered promotion.
                        // The chosen resource message has the alias placed into its format string.
                        if (orgLevel == USER_LEVEL_CODE.SUB_TEACHER)
                        {
                            msg = Resource.String("TeacherSubTeacherOffMsg");
                            command = CHAT_COMMAND.TEACHER_SUB_OFF;
                        }
                        else
                        {
                            msg = Resource.String("TeacherSubTeacherSetMsg");
                            command = CHAT_COMMAND.TEACHER_SUB_SET;
                        }

                        DialogResult dr;
                        using (frmMsgbox msgbox = new frmMsgbox())
                        {
                            dr = msgbox.ShowMessage("LansaLin", string.Format(msg, selectedAlias), SystemIcons.Question, this, false);
                        }

                        if (dr == DialogResult.OK)
                        {
                            // Unlike the alias-based commands, this one addresses the user by key
                            // with a "#" prefix, formatted with the invariant culture so that key
                            // 42 is always sent as "#42".
                            ClientVar.myClient.SendCommand(command, "#" + selectedKey.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            catch { }
        }

        #region VOD

        private void tsbVodPlay_Click(object sender, EventArgs e)
        {
            // Normal play resets the speed to 1 and restores the plain fast-forward icon, so the
            // next fast-forward click starts the cycle again from 1.2.
            ClientVar.myClient.VodPlaySpeed = 1f;
            tsbVodFF.Image = LansaLinRes.icon_FF;
        }

        private void tsbVodPause_Click(object sender, EventArgs e)
        {
            // Pause is a speed of 0. The next fast-forward click therefore falls to the else
            // branch and sets speed 1.
            ClientVar.myClient.VodPlaySpeed = 0f;
            tsbVodFF.Image = LansaLinRes.icon_FF;
        }

        /// <summary>
        /// Each click steps the speed 1 → 1.2 → 1.5 → 2 → 4 → 8 → 16 → 1 and shows the matching
        /// icon. Any speed not in that list, such as 0 after pause, goes back to 1. The checks use
        /// exact float equality against the same literals this handler assigns.
        /// </summary>
        private void tsbVodFF_Click(object sender, EventArgs e)
        {
            if (ClientVar.myClient.VodPlaySpeed == 1f)
            {
                ClientVar.myClient.VodPlaySpeed = 1.2f;
                tsbVodFF.Image = LansaLinRes.icon_FF12;
            }
            else if (ClientVar.myClient.VodPlaySpeed == 1.2f)
            {
                ClientVar.myClient.VodPlaySpeed = 1.5f;
                tsbVodFF.Image = LansaLinRes.icon_FF15;
            }
            else if (ClientVar.myClient.VodPlaySpeed == 1.5f)
            {
                ClientVar.myClient.VodPlaySpeed = 2f;
                tsbVodFF.Image = LansaLinRes.icon_FF2;
            }
            else if (ClientVar.myClient.VodPlaySpeed == 2f)
            {
                ClientVar.myClient.VodPlaySpeed = 4f;
                tsbVodFF.Image = LansaLinRes.icon_FF4;
            }
            else if (ClientVar.myClient.VodPlaySpeed == 4f)
            {
                ClientVar.myClient.VodPlaySpeed = 8f;
                tsbVodFF.Image = LansaLinRes.icon_FF8;
            }
            else if (ClientVar.myClient.VodPlaySpeed == 8f)
            {
                ClientVar.myClient.VodPlaySpeed = 16f;
                tsbVodFF.Image = LansaLinRes.icon_FF16;
            }
            else
            {
                ClientVar.myClient.VodPlaySpeed = 1f;
                tsbVodFF.Image = LansaLinRes.icon_FF;
            }
        }

        private void tsbVodSkipForward_Click(object sender, EventArgs e)
        {
            int curPlayTime = ClientVar.myClient.VodPlayBackTime;
            // Moves the playback time forward 10000 units; for example 25000 becomes 35000. No
            // bound is applied here.
            ClientVar.myClient.VodPlayBackTime = curPlayTime + 10000;
        }

        private void tsbVodSkipBack_Click(object sender, EventArgs e)
        {
            int curPlayTime = ClientVar.myClient.VodPlayBackTime;
            // Moves back 10000 units; at 5000 the value written is -5000, with no clamping in this
            // handler.
            ClientVar.myClient.VodPlayBackTime = curPlayTime - 10000;
        }

        private void VodOpen()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                // The dialog starts in the client's recordings folder, offers only *.lansalin
                // files and requires the chosen file to exist.
                string vodPath = ClientSession.VodClientSession.GetVODPath();
                ofd.InitialDirectory = vodPath;
                ofd.Filter = "LansaLin Vod files (*.lansalin)|*.lansalin";
                ofd.FilterIndex = 1;
                ofd.RestoreDirectory = true;
                ofd.Title = "VOD 녹화 파일 열기";
                ofd.CheckFileExists = true;

                if (ofd.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // Any exception while replacing the recording is shown as a message box, and
                    // the current session stays as it is.
                    ReplaceVodRecording(ofd.FileName);
                }
				catch (Exception)
				{
                    StudioMessageBox.Show("녹화 파일을 열 수 없습니다. 파일 경로를 확인해 주세요.", "VOD PLAYER");
				}
            }
        }
		#endregion VOD

		#region VOD 시간 설정
		/// <summary>
		/// Slider input is throttled: a call less than 400 AppMilliSec after the last accepted one
		/// is dropped. For example, if a call is accepted at 1000, a call at 1300 is ignored and
		/// one at 1400 is accepted. The slider value is multiplied by VOD_PLAYTIME_DIV to get the
		/// playback time.
		/// </summary>
		private void VodTimeSet(int value)
        {
            if (Utils.AppMilliSec - myLastVodActionMilliSec < 400)
            {
                return;
            }
            myLastVodActionMilliSec = Utils.AppMilliSec;
            ClientVar.myClient.VodPlayBackTime = value * VOD_PLAYTIME_DIV;
        }
		#endregion VOD 시간 설정


		private void tsbConfig_Click(object sender, EventArgs e)
        {
            ShowStudioPreferences();
        }

        private void spcContent_SplitterMoved(object sender, SplitterEventArgs e)
		{
			// Splitter moves are not saved while loading is set, so moves made while the form is
			// being set up do not overwrite the stored height.
			if (!loading)
			{
				Config.Set("ChatWindowHeight", e.SplitY.ToString());
			}
		}

		private void tsrChat_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
		}


		private void panel2_Resize(object sender, EventArgs e)
		{
		}

		private void lvExUsers_Resize(object sender, EventArgs e)
		{
            // The column layout is left alone while the chat is popped out.
            if (myOnChatPop)
            {
                return;
            }
			// Needs at least three columns. Columns 1 and 2 are collapsed, and column 0 takes the
			// client width minus a vertical scrollbar, but never less than 40. For example, width
			// 200 with a 17-pixel scrollbar gives 183, while width 50 gives 40.
			lvExUsers.Columns[1].Width = 0;
			lvExUsers.Columns[2].Width = 0;
			lvExUsers.Columns[0].Width = Math.Max(40, lvExUsers.ClientSize.Width - SystemInformation.VerticalScrollBarWidth);
            lvExUsers.HideHorizScrollBar();
		}

		private void cmsUsers_Opening(object sender, CancelEventArgs e)
		{
			// The menu opens only for a ready client and exactly one selected row, and the
			// selected user must still be known to the client.
			if (ClientVar.myClient == null || !ClientVar.myClient.IsReady ||
				lvExUsers.SelectedItems.Count != 1)
			{
				e.Cancel = true;
				return;
			}

            //VOD는 컨텍스트 메뉴 기능을 쓸 수 없습니다. 
            if (StringLib.StrEquals(ClientVar.myClient.MyUserAlias, "VOD재생", true))
            {
                e.Cancel = true;
                return;
            }

			uint selectedKey = uint.Parse(lvExUsers.SelectedItems[0].Tag.ToString());

			if (ClientVar.myClient.FindUser(selectedKey) == null)
			{
				e.Cancel = true;
				return;
			}

			string selectedAlias = ClientVar.myClient.GetUserAlias(selectedKey);

			USER_LEVEL_CODE orgLevel = ClientVar.myClient.GetUserLevel(selectedKey);
			bool isMuted = ClientVar.myClient.GetUserMuted(selectedKey);
			bool isCaster = ClientVar.myClient.IsUserCaster(selectedKey);

			// Teachers can always whisper. A student needs AllowWhisper, and to whisper to anyone
			// other than the teacher also needs AllowWhisperStudent2Student.
			bool whisperable = true;
			if (!Config.IsTeacher && !ClientVar.myClient.LectureInfo.AllowWhisper)
				whisperable = false;
			if (!Config.IsTeacher && !ClientVar.myClient.LectureInfo.AllowWhisperStudent2Student && !selectedAlias.Equals(ClientVar.myClient.TeacherAlias))
				whisperable = false;

			// Moderation items are shown to the teacher and to sub teachers, but never for the
			// teacher's own row. Granting or removing staff rights is shown only to the teacher.
			bool bTMenu = (Config.IsTeacher || Config.IsSubTeacher) && orgLevel != USER_LEVEL_CODE.TEACHER;
			tsmUserOnAir.Visible = bTMenu;
			tsmUserMute.Visible = bTMenu;
			tsmUserOut.Visible = bTMenu;

			bool asMenu = Config.IsTeacher && orgLevel != USER_LEVEL_CODE.TEACHER;
			tsmSetSubTeacher.Visible = asMenu;
			if (orgLevel == USER_LEVEL_CODE.SUB_TEACHER)
				tsmSetSubTeacher.Text = Resource.String("cancel_grant_staff");
			else
                tsmSetSubTeacher.Text = Resource.String("grant_staff");
            

			// All actions are disabled on the user's own row, because the selected key equals
			// MyUserKey.
			bool bTMenu2 = (selectedKey != ClientVar.myClient.MyUserKey);

			// Checked states and texts follow the user's current state, so the same item both
			// turns a feature on and turns it off.
			tsmChatSecret.Checked = cbChatBox.IsWhisperOpen(selectedAlias);
            tsmChatSecret.Text = tsmChatSecret.Checked ? "1:1 비밀채팅 종료" : "1:1 비밀채팅";
            tsmChatFilter.Text = "이 참여자 채팅만 보기";
            tsmUserOut.Text = "강의실에서 내보내기";
            tsmChatSecret.Enabled = bTMenu2 && whisperable;
			tsmUserMute.Enabled = bTMenu2 && orgLevel != USER_LEVEL_CODE.TEACHER;
			tsmUserOut.Enabled = bTMenu2 && orgLevel != USER_LEVEL_CODE.TEACHER;
			tsmUserOnAir.Enabled = bTMenu2 && orgLevel != USER_LEVEL_CODE.TEACHER;
            tsmSetSubTeacher.Enabled = bTMenu2 && orgLevel != USER_LEVEL_CODE.TEACHER;

			tsmUserMute.Checked = isMuted;
            tsmUserMute.Text = isMuted ? "채팅 허용" : "채팅 금지";
			tsmUserOnAir.Checked = isCaster;
            tsmUserOnAir.Text = isCaster ? "마이크 참여 회수" : "마이크 참여 허용";
		}

		private void tsmChatFilter_Click(object sender, EventArgs e)
		{
			UserFilter();
		}

		private void tsmChatSecret_Click(object sender, EventArgs e)
		{
			UserWhisper();
		}

		private void tsmUserMute_Click(object sender, EventArgs e)
		{
			UserMute();
		}

		private void tsmUserOut_Click(object sender, EventArgs e)
		{
			UserKickOut();
		}

		private void tsmUserOnAir_Click(object sender, EventArgs e)
		{
			UserOnAir();
		}

		#region ON AIR
		private ALL_ONAIR_FLAG GetAllOnAir()
		{
			// Combines the two flags: both on gives ALL, both off gives NONE, and one on gives
			// SOME.
			bool audioOnAir = myAudioOnAir;
			bool screenOnAir = myScreenOnAir;

			if (audioOnAir && screenOnAir)
			{
				return ALL_ONAIR_FLAG.ALL;
			}
			else if (!audioOnAir && !screenOnAir)
			{
				return ALL_ONAIR_FLAG.NONE;
			}
			else
			{
				return ALL_ONAIR_FLAG.SOME;
			}
		}

		/// <summary>
		/// Each property setter calls UpdateAllOnAir. The flag suppresses those calls so that the
		/// single call at the end runs once with both values already set. The finally block clears
		/// the flag even if a setter throws, though the final update is then skipped.
		/// </summary>
		private void SetAllOnAir(bool value)
		{
			myDisableAllOnUpdate = true;
			try
			{
				myAudioOnAir = value;
				myScreenOnAir = value;
			}
			finally
			{
				myDisableAllOnUpdate = false;
			}
			UpdateAllOnAir();
		}

		private void UpdateAllOnAir()
		{
			if (myDisableAllOnUpdate)
				return;

			// While anything is on air, BROADCAST_STARTED is sent on every update, not only when
			// the state first changes.
			if (Config.IsTeacher && GetAllOnAir() != ALL_ONAIR_FLAG.NONE && ClientVar.myClient != null && ClientVar.myClient.IsReady)
			{
				ClientVar.myClient.SendCommand(CHAT_COMMAND.BROADCAST_STARTED, string.Empty);
			}

			switch (GetAllOnAir())
			{
				case ALL_ONAIR_FLAG.NONE:
					{
						tbsOn.Image = LansaLinRes.icon_off_G;
						tbsOn.ToolTipText = Resource.String("all_switch_on");
						break;
					}
				case ALL_ONAIR_FLAG.ALL:
					{
						tbsOn.Image = LansaLinRes.icon_on_G;
						tbsOn.ToolTipText = Resource.String("all_switch_off");
						break;
					}
				// The partial SOME state shows its own icon but uses the same "all_switch_on"
				// tooltip as NONE.
				default:
					{
						tbsOn.Image = LansaLinRes.icon_on_S;
						tbsOn.ToolTipText = Resource.String("all_switch_on");
						break;
					}
			}
		}
		#endregion ON AIR

		#region 오디오 ONAIR
		/// <summary>
		/// Reads false when there is no audio input object. Turning audio on without an audio
		/// source is refused, and the device-failure message is posted unless startup messages are
		/// suppressed.
		/// </summary>
		private bool myAudioOnAir
		{
			get
			{
				if (myVideoAudioIn != null)
					return myVideoAudioIn.AudioOnAir;
				return false;
			}
			set
			{
				if (myVideoAudioIn == null)
					return;
				if (value && !myVideoAudioIn.HasAudioSource)
				{
                    if (!myDisableMsgOnStartup)
                    {
                        myChatView.AddCommandMessage(
                            Resource.String("AudioDeviceFailed"));
                    }
					return;
				}

				bool orgValue = myVideoAudioIn.AudioOnAir;
				myVideoAudioIn.AudioOnAir = value;
				// The value is read back after the assignment, so the icon and labels show the
				// state the input object actually holds.
				bool curValue = myVideoAudioIn.AudioOnAir;

				tsbAudioSource.Image = curValue ? LansaLinRes.icon_audioS : LansaLinRes.icon_audio;
				UpdateMediaButtonLabels();
				if (!curValue)
				{
					// The input level meter is reset to zero whenever audio goes off air.
					avpIn.OutLevel = 0;
				}
				UpdateAllOnAir();
			}
		}
        #endregion 오디오 ONAIR

        #region 화면공유 ONAIR
        /// <summary>
        /// Both accessors call ClientVar.myClient.GetGrabber(), so ClientVar.myClient must be set.
        /// When there is no grabber, the setter changes nothing and only refreshes the labels.
        /// </summary>
        public bool myScreenOnAir
		{
			get
			{
				Grabber g = ClientVar.myClient.GetGrabber();
				return g != null ? g.OnAir : false;
			}
			set
			{
				Grabber g = ClientVar.myClient.GetGrabber();
				if (g != null)
				{
					g.OnAir = value;
					// Read back for the same reason as the audio setter: the UI and the
					// transmission button follow the grabber's own OnAir value.
					bool curValue = g.OnAir;
					tsbScreenSelect.Image = (curValue ? LansaLinRes.icon_remoteS : LansaLinRes.icon_remote);
					UpdateMediaButtonLabels();
					if (myScreenForm != null)
					{
						myScreenForm.UpdateTransmissionButton(curValue);
					}
					UpdateAllOnAir();
				}
				else
				{
					UpdateMediaButtonLabels();
				}
			}
		}
        #endregion 화면공유 ONAIR
        #region 버튼라벨 ON OFF 통합시킴에 따라서 Label의 텍스트 교체해주는 함수임
        /// <summary>
        /// Both labels are read from the live properties, so each call reflects the current audio
        /// and grabber state.
        /// </summary>
        private void UpdateMediaButtonLabels()
        {
            tsbAudioSource.Text = Resource.String(myAudioOnAir
                ? "stop_audio_broadcast"
                : "start_audio_broadcast");
            tsbScreenSelect.Text = Resource.String(myScreenOnAir
                ? "stop_screen_sharing"
                : "start_screen_sharing");
        }
        #region 원래 오디오 함수
        /// <summary>
        /// A null name skips selecting a source but still refreshes the checkmarks, the selection
        /// labels and the student microphone controls.
        /// </summary>
        private void SetAudioSource(string name)
		{
			if (myVideoAudioIn == null)
				return;
			if (name != null)
			{
				myVideoAudioIn.AudioSourceSelect(name);
			}
			AudioSourceMenuCheck(tsbAudioSource);
			UpdateBroadcastSelectionLabels();
			UpdateStudentMicrophoneControls();
		}

		/// <summary>
		/// The parameter hides the field of the same name. Only menu items are checked, by an exact
		/// case-sensitive text match with the current source name; separators and other items are
		/// skipped.
		/// </summary>
		private void AudioSourceMenuCheck(ToolStripSplitButton tsbAudioSource)
		{
			string curItem = myVideoAudioIn.AudioSourceName;

			foreach (ToolStripItem tsi in tsbAudioSource.DropDownItems)
			{
				if (tsi is ToolStripMenuItem tsm)
					tsm.Checked = string.Equals(tsi.Text, curItem);
			}
		}
        #endregion 원래 오디오 함수
        #endregion 버튼라벨 ON OFF 통합시킴에 따라서 Label의 텍스트 교체해주는 함수임

        public void SetAvPanelTime(TimeSpan time)
		{
			// The play time is written only while the input panel is visible.
			if (avpIn.Visible)
			{
				avpIn.PlayTime = time;
			}
		}

		private void tsrVideoAudioL_Resize(object sender, EventArgs e)
		{
			Helper.ToolStripJustity(tsrVideoAudioL, tslAVSpace);
		}

		private void tsrControl_Resize(object sender, EventArgs e)
		{
			Helper.ToolStripJustity(tsrControl, tslUserSpace);
		}

		private void tsrControl_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
		}

		private void spcChatList_Panel1_Resize(object sender, EventArgs e)
		{
			myChatView.ChatHoldEnd();
		}

		private void frmMain_Move(object sender, EventArgs e)
		{
			// A student's screen form takes precedence; the docked chat popup follows the main
			// form only when that branch does not apply.
			if (!Config.IsTeacher && myScreenForm != null)
			{
				myScreenForm.StickToMainForm();
			}
			else if (Config.formChatDocking && myfrmChatPop != null)
			{
				myfrmChatPop.StickToMainForm();
			}
		}



		private void frmMain_Resize(object sender, EventArgs e)
		{
			if (!Config.IsTeacher && myScreenForm != null)
			{
				myScreenForm.StickToMainForm();
			}
			else if (Config.formChatDocking && myfrmChatPop != null)
			{
				myfrmChatPop.StickToMainForm();
			}
		}

		/// <summary>
		/// Raises the companion window to the top of the z-order. The SWP flags keep its size and
		/// position and do not activate it, so focus stays on the main form. A student's screen
		/// form is chosen only when it is neither embedded nor detached.
		/// </summary>
		private void frmMain_Activated(object sender, EventArgs e)
		{
			IntPtr formToActivate = IntPtr.Zero;
			if (!Config.IsTeacher && myScreenForm != null && !myScreenForm.StudentReceiverEmbedded && !myScreenForm.StudentReceiverDetached)
			{
				formToActivate = myScreenForm.Handle;
			}
			else if (Config.formChatDocking && myfrmChatPop != null)
			{
				formToActivate = myfrmChatPop.Handle;
			}

			if (formToActivate != IntPtr.Zero)
			{
				Win32Api.SetWindowPos(formToActivate, Win32Api.HWND_TOP, 0, 0, 0, 0, Win32Api.SWP_NOSIZE | Win32Api.SWP_NOMOVE | Win32Api.SWP_NOACTIVATE);
			}
		}

		/// <summary>
		/// Teacher only. cmsAVPanel.Tag holds the panel name, which GetAvpUserKey maps to a user
		/// key. The key is stored as text in tsmAvpUserName.Tag for the click handlers. When the
		/// menu is cancelled, an empty alias and the uint.MaxValue key are still written, and the
		/// handlers check for that value.
		/// </summary>
		private void cmsAVPanel_Opening(object sender, CancelEventArgs e)
		{
			if (!Config.IsTeacher)
			{
				e.Cancel = true;
				return;
			}

            string avpAlias = string.Empty;
			uint userKey = uint.MaxValue;
			{
				try
				{
					string btnTag = cmsAVPanel.Tag.ToString();
					userKey = GetAvpUserKey(btnTag);
					if (userKey == uint.MaxValue)
					{
						e.Cancel = true;
                    }
					else
					{
						avpAlias = ClientVar.myClient.GetUserAlias(userKey);
					}
				}
                catch
                {
                    e.Cancel = true;
                }
			}
            tsmAvpUserName.Text = avpAlias;
			tsmAvpUserName.Tag = userKey.ToString();
		}

		/// <summary>
		/// Re-reads the key saved when the menu opened. It does nothing for the uint.MaxValue
		/// value, for a user no longer known to the client, or for the teacher.
		/// </summary>
		private void tsmAvpKickout_Click(object sender, EventArgs e)
		{
			if (Config.IsTeacher)
			{
				uint userKey = uint.Parse(tsmAvpUserName.Tag.ToString());
				if (userKey == uint.MaxValue)
				{
					return;
				}

                ClientUserStruct user = ClientVar.myClient.FindUser(userKey);
                if (user == null)
                {
                    return;
                }
                if (user.UserLevel == USER_LEVEL_CODE.TEACHER)
                {
                    return;
                }
                RequestParticipantKick(user.UserKey);
			}
		}

		/// <summary>
		/// Revokes microphone participation for the panel's user by alias, with the same guards as
		/// the kick handler.
		/// </summary>
		private void tsmAvpOff_Click(object sender, EventArgs e)
		{
			if (Config.IsTeacher)
			{
				uint userKey = uint.Parse(tsmAvpUserName.Tag.ToString());
				if (userKey == uint.MaxValue)
				{
					return;
				}

                var user = ClientVar.myClient.FindUser(userKey);
                if (user == null)
                {
                    return;
                }
				if (user.UserLevel == USER_LEVEL_CODE.TEACHER)
				{
					return;
				}
				ClientVar.myClient.SendCommand(CHAT_COMMAND.CASTER_OFF, user.UserAlias);
			}
		}

		/// <summary>
		/// Public version of the panel revoke that takes the panel name instead of the stored menu
		/// Tag.
		/// </summary>
		public void AvpOff(string avpName)
		{
			if (Config.IsTeacher)
			{
				uint userKey = GetAvpUserKey(avpName);
				if (userKey == uint.MaxValue)
				{
					return;
				}

                var user = ClientVar.myClient.FindUser(userKey);
                if (user == null)
                {
                    return;
                }
				if (user.UserLevel == USER_LEVEL_CODE.TEACHER)
				{
					return;
				}
				ClientVar.myClient.SendCommand(CHAT_COMMAND.CASTER_OFF, user.UserAlias);
			}
		}

		/// <summary>
		/// Public version of the panel kick that takes the panel name; it never removes the
		/// teacher.
		/// </summary>
		public void AvpKickout(string avpName)
		{
			if (Config.IsTeacher)
			{
				uint userKey = GetAvpUserKey(avpName);
				if (userKey == uint.MaxValue)
				{
					return;
				}

                var user = ClientVar.myClient.FindUser(userKey);
                if (user == null)
                {
                    return;
                }
				if (user.UserLevel == USER_LEVEL_CODE.TEACHER)
				{
					return;
				}
                RequestParticipantKick(user.UserKey);
			}
		}

		/// <summary>
		/// Searches myAVPOut for the first panel with this name and reads the user key at the same
		/// index in myVideoAudioOut. For example, a match at index 2 returns
		/// myVideoAudioOut[2].UserKey. No match, an index outside myVideoAudioOut or a null entry
		/// gives uint.MaxValue.
		/// </summary>
		public uint GetAvpUserKey(string avpName)
		{
			int index = int.MaxValue;
			uint userKey = uint.MaxValue;

			for (int i = 0; i < myAVPOut.Length; ++i)
			{
				if (myAVPOut[i].Name == avpName)
				{
					index = i;
					break;
				}
			}
			if (index < int.MaxValue)
			{
				try
				{
					userKey = myVideoAudioOut[index].UserKey;
				}
				catch
				{
				}
			}
			return userKey;
		}

		#region 메뉴 및 종료 처리
		private void tsrInfo_Resize(object sender, EventArgs e)
		{
			Helper.ToolStripJustity(tsrInfo, tslLectureInfo);
		}

		private void avpIn_Load(object sender, EventArgs e)
		{
		}

        private void pnlTopLeft_Click(object sender, EventArgs e)
		{
			
		}

		private void tsbMenu_Click(object sender, EventArgs e)
		{
		}

		private void cmsLansaLin_Opening(object sender, CancelEventArgs e)
		{
			// Preferences are shown only to the teacher.
			tsbConfig.Visible = Config.IsTeacher;
		}


		private void tsdMenu_DropDownOpening(object sender, EventArgs e)
		{
		}


		private void tsmAbout_Click(object sender, EventArgs e)
		{
			frmSplash about = new frmSplash();
			about.OpenProgramInfo();
		}

		private void tsmHelp_Click(object sender, EventArgs e)
		{
			bool bOpenURL = false;
			try
			{
				bOpenURL = Helper.OpenURL(Config.HelpUrl);
			}
			catch
			{
				// Invalid URL
			}
			// Both a false result and an exception from opening the help URL lead to the same
			// error box.
			if (!bOpenURL)
			{
				StudioMessageBox.Show(
					Resource.String("invalid_url_please_check_your_web_browser"),
					Resource.String("help"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private void tsmExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void AppExit(LANSALIN_ERROR_CODE ErrorCode)
		{
			// StackFrame(1, true) captures the caller of AppExit, with file information, and logs
			// it together with the error code.
			StackTrace st = new StackTrace(new StackFrame(1, true));
			D.Write(D.LEVEL.ERROR, "ExitMsg()", st.ToString() + ErrorCode.Enum2String());

			//LOGOUT_NO_MSG, SUCCESS
			if (ErrorCode == 0 || ErrorCode == LANSALIN_ERROR_CODE.LOGOUT_NO_MSG)
			{
				_AppExit(string.Empty);
				return;
			}

			if (ErrorCode == LANSALIN_ERROR_CODE.LOGOUT_DUPLICATED)
			{
				Config.UserClosing = true;
			}
			_AppExit(ErrorCode.Enum2String());
		}

		private void AppExit(LansaLinException e)
		{
			// Dumps the exception at depth 2, then exits showing the exception's error code.
			D.Dump(D.LEVEL.ERROR, e, "ExitMsg()", 2);
			_AppExit(e.ErrorCode.Enum2String());
		}

        internal void ExitForUpdate()
        {
            // Exits without any message.
            _AppExit(string.Empty);
        }

        /// <summary>
        /// A non-empty text is shown first, on the default desktop, and blocks until dismissed.
        /// Only then are objects destroyed and the message loop ended.
        /// </summary>
        private void _AppExit(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				StudioMessageBox.Show(
					text,
					Resource.String("close"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1,
					MessageBoxOptions.DefaultDesktopOnly);
			}

			D.Write(D.LEVEL.DEBUG, "frmMain.AppExit() would be called");

			DestroyObject();

			System.Windows.Forms.Application.Exit();
			D.Write(D.LEVEL.NOTICE, "frmMain.AppExit() has been called");
		}

		/// <summary>
		/// For a user close, any whiteboard is ended before the confirmation, and a refusal cancels
		/// the close. Other close reasons skip the prompt. DestroyObject is also called from
		/// _AppExit and Disposed, so it must tolerate being called more than once.
		/// </summary>
		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				if (myScreenForm != null)
				{
					myScreenForm.WhiteboardEnd();
				}

				if (!AskCloseOK())
				{
					e.Cancel = true;
					return;
				}
			}

			Config.UserClosing = true;
			DestroyObject();
			Config.Write();
		}

		private void frmMain_Disposed(object sender, EventArgs e)
		{
			DestroyObject();
		}
		#endregion 메뉴 및 종료 처리
    }
}
