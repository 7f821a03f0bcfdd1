/*
 * Handles closing the main window and the periodic refresh that copies state from the shared
 * client into the UI. A tick routine waits for the client to be ready and runs a one-time ready
 * step. After that, each tick tracks recording time, refreshes the audio/video panels and the
 * shared screen, adds new chats and updates VOD playback progress. Shutdown runs at most once: it
 * stops the main timer, then releases audio input, the screen form and the shared client, in that
 * order. A language change is kept only if the user agrees to exit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;
using AntdUI;
using AntdUIWindow = AntdUI.Window;
using LansaLin.Client;


namespace LansaLin
{
	// UI: 메인화면
	partial class frmMain : AntdUIWindow
	{
		#region LansaLinple Class Events

		/// <summary>
		/// Returns whether closing may continue. A teacher is always asked; on OK the lecture is
		/// closed. A student is asked only when they are the current caster; on OK they give up
		/// casting and log out. Any other student closes without a prompt.
		/// </summary>
		private bool AskCloseOK()
		{
			if (Config.IsTeacher)
			{
				DialogResult result;
				using (frmMsgbox msgbox = new frmMsgbox())
				{
					result = msgbox.ShowMessage("LansaLin", "종료하시겠습니까?", SystemIcons.Warning, this, true);
				}
				if (result == DialogResult.OK)
				{
					// The window is hidden before the send, and errors from the send are
					// swallowed, so closing still goes ahead.
					Hide();
					try
					{
						ClientVar.myClient.SendCommand(CHAT_COMMAND.CLOSE_LECTURE, null);
					}
					catch { }
					return true;
				}
			}
			else
			{
				if (ClientVar.myClient != null && ClientVar.myClient.AmICaster)
				{
					DialogResult result;
					using (frmMsgbox msgbox = new frmMsgbox())
					{
						result = msgbox.ShowMessage("LansaLin", Resource.String("return_the_right_of_lecturing"), SystemIcons.Warning, this, true);
					}
					if (result == DialogResult.OK)
					{
						ClientVar.myClient.SendCommand(CHAT_COMMAND.CASTER_OFF_SELF, null);
						ClientVar.myClient.SendCommand(CHAT_COMMAND.LOGOUT, null);
						return true;
					}
					return false;
				}
				return true;
			}
			return false;
		}

		private void DestroyObject()
		{
			// The studioShutdownStarted flag makes repeated calls return at once, so teardown
			// never runs twice.
			if (studioShutdownStarted)
			{
				return;
			}
			studioShutdownStarted = true;

			DisposeCompactBroadcast();

			Config.UserClosing = true;
			if (tmrMainTask != null)
			{
				tmrMainTask.Stop();
			}
			ClientUiSafety.Cleanup(
				delegate
				{
					Utils.SafeDispose<VideoAudioIn>(ref myVideoAudioIn);
				},
				"MAIN_AUDIO_DISPOSE");

			ClientUiSafety.Cleanup(
				delegate
				{
					frmScreen.ScreenRequestClose(ref myScreenForm);
				},
				"MAIN_SCREEN_DISPOSE");

			ClientUiSafety.Cleanup(
				delegate
				{
					Utils.SafeDispose<IUIClient>(ref ClientVar.myClient);
				},
				"MAIN_CLIENT_DISPOSE");
		}

		/// <summary>
		/// Nothing happens until the client exists and reports IsReady. The first ready tick only
		/// calls InReady and returns, so the regular refresh begins on the next tick.
		/// </summary>
		void Refactoring_Tick()
		{
			try
			{
				if (ClientVar.myClient == null || !ClientVar.myClient.IsReady)
				{
					return;
				}
				if (!myLastIsReady)
				{
					myLastIsReady = true;
					InReady();
					return;
				}

				if(ClientVar.myClient.LectureInfo.RecorderSaving )
				{
					if (!myRecordStopWatch.IsRunning)
						myRecordStopWatch.Start();

					// Adding Elapsed to a fixed date lets "HH:mm:ss" format it. For example, 1h 2m
					// 3s shows as 01:02:03. The hour wraps after 24 hours.
					DateTime time = new DateTime(2000, 1, 1).Add(myRecordStopWatch.Elapsed);
					tslTime.Text = time.ToString("HH:mm:ss");

					// myRecordTimeLimit is compared against hours, and 0 disables the check. Once
					// the limit is hit it is cleared, so the quit sequence runs only once. Stop
					// does not reset the stopwatch.
					if (myRecordTimeLimit > 0)
					{
						if (myRecordStopWatch.Elapsed.TotalHours >= myRecordTimeLimit)
						{
							RequestRecording(false);
							myRecordStopWatch.Stop();
							myRecordTimeLimit = 0;
							myRectDisable = true;
							ClientVar.myClient.SendCommand(CHAT_COMMAND.RECORDER_QUIT, null);
						}
					}
				}
				else
				{
					if (myRecordStopWatch.IsRunning)
						myRecordStopWatch.Stop();
				}

                studioStudentTickLogged = true;

                UpdateAudioVideo();
				UpdateScreen();

				LinkedList<ChatOutputStruct> chats = ClientVar.myClient.GetChats();
				if (!Utils.IsListEmpty(chats))
				{
					this.PutChat(chats);
				}

				if (ClientVar.myClient != null)
				{
					tslVodTime.Text = Utils.GetFormattedTime(ClientVar.myClient.VodPlayBackTime) + "/" + Utils.GetFormattedTime(ClientVar.myClient.VodPlayFullLength);
					// All three playback values are divided by the same VOD_PLAYTIME_DIV, so
					// position, downloaded amount and maximum stay on one scale.
					tspProgress.Value = ClientVar.myClient.VodPlayBackTime / VOD_PLAYTIME_DIV;
					tspProgress.DownloadValue = ClientVar.myClient.VodPlayLength / VOD_PLAYTIME_DIV;
					tspProgress.Maximum = ClientVar.myClient.VodPlayFullLength / VOD_PLAYTIME_DIV;
				}

				Win32Api.NoScreenSaver();
			}
			catch (NullReferenceException ne)
			{
				D.Dump(D.LEVEL.NO_FILE, ne);
			}
			catch (Exception ex)
			{
				D.Dump(D.LEVEL.ERROR, ex, "UPDATE_CONT");
			}

		}

		/// <summary>
		/// Calls VideoAudioUIInit when the layout must be rebuilt. That happens if input-device
		/// presence differs from caster state, the input width changes, any of the 16 output panels
		/// turns on or off, or the first output's width changes.
		/// </summary>
		private void UpdateAudioVideo()
		{
			try
			{
				bool change = false;

				bool m_Caster = ClientVar.myClient.AmICaster;

				if ((myVideoAudioIn != null) != m_Caster) // 장치연결과 캐스터상태와 차이
				{
					CreateVideoAudioIn(m_Caster);
					change = true;
				}

				if (avpIn.Visible && avpIn.ImageWidth != Config.videoImageWidthIn)
				{
					change = true;
					Config.videoImageWidthIn = avpIn.ImageWidth;
				}

				// elapsed is in 100-nanosecond ticks since the previous call, and 0 on the first
				// call.
				long elapsed = myLastUpdateTicks > 0 ? DateTime.Now.Ticks - myLastUpdateTicks : 0;
				myLastUpdateTicks = DateTime.Now.Ticks;

				// Camera Frame 처리 : 최대 16명
				for (UInt16 i = 0; i < 16; ++i)
				{
					AudioVideoOutStruct videoOut = ClientVar.myClient.GetAudioVideoOut(i);
					NewVideoAudioOut panel = myVideoAudioOut[i];
					bool was_enabled = panel.Enabled;
					panel.Update(videoOut, elapsed);
					bool is_enabled = panel.Enabled;
					if (was_enabled != is_enabled)
					{
						change = true;
					}
					if (0 == i && myAVPOut[0].ImageWidth != Config.videoImageWidthOut)
					{
						change = true;
						Config.videoImageWidthOut = myAVPOut[0].ImageWidth;
					}
				}

				if (change)
				{
					VideoAudioUIInit();
				}

				// 진행시간 표시 //
				SetAvPanelTime(ClientVar.myClient.MyOnAirTime);
			}
			catch (Exception)
			{ }
			finally
			{
				// The finally block refreshes the microphone controls even when the update above
				// failed silently.
				UpdateStudentMicrophoneControls();
			}
		}

		private void UpdateScreen()
		{
			try
			{
				// 주의  : Need2Decode 체크 는 Request2DecodeScreenOut 호출 전 체크  항상 해야 됨
				bool need2Decode = ClientVar.myClient.Need2Decode;
				if (need2Decode)
				{
					// Decoding is requested only when an automatic popup is pending or the screen
					// form is already open.
					if (myScreenAutoOpen || myScreenForm != null)
					{
						ClientVar.myClient.Request2DecodeScreenOut();
					}
				}

				BitmapOutStruct screen = ClientVar.myClient.GetScreenOut(myScreenAutoOpen);
				if (screen != null)
				{
					PortBitmap image = null;

					image = screen.Bitmap;

					// Image 체크 후 팝업 처리
					if (image != null)
						if (myScreenAutoOpen && myScreenForm == null)
						{
							this.OpenScreenOut();
						}

					if (myScreenForm != null)
					{
						myScreenForm.UpdateStudentScreen(image);
					}

					// Sharing stays enabled while a decode is pending, even before any image has
					// arrived.
					tsbPopShare.Enabled = need2Decode || (image != null);
				}
			}
			catch (Exception ex)
			{
				this.myChatView.Notice("screen error : " + ex.ToString());
				if (myScreenForm != null)
					myScreenForm.Text = "Screen error";
				D.Dump(D.LEVEL.ERROR, ex, "UPDATE_SCRN");
			}
		}

		private void OpenScreenOut()
		{
			// Clearing the flag first means the screen form opens automatically only once.
			myScreenAutoOpen = false;
			myScreenForm = frmScreen.StartClient(this);
		}

		private void tslAVSpace_Click(object sender, EventArgs e)
		{

		}

		private void tsmLanguage_Click(object sender, EventArgs e)
		{
			string language = string.Empty;
			try
			{
				language = (sender as ToolStripMenuItem).Tag.ToString();
				LanguageSelect(language);
			}
			catch { }
		}
		private void LanguageSelect(string code)
		{
			// 백업
			string oldCode = Config.Language;
			// Only "en" and "zh-Hans" are kept. Any other code is stored as an empty string, and
			// cancelling restores the previous value.
			if (code == "en" || code == "zh-Hans")
				Config.Language = code;
			else
				Config.Language = "";

			if (DialogResult.OK == StudioMessageBox.Show("언어 변경을 적용하려면 다시 시작해야 합니다.\n지금 종료하시겠습니까?", "언어 변경",
				MessageBoxButtons.OKCancel, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0))
			{
				Close();
				Dispose();
				Application.Exit();
			}
			else
				Config.Language = oldCode;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
