using AntdUI;
using AntdUI.Chat;
using System.Media;
using System.Net.Sockets;
using System.Windows.Forms;
using AntdUIChat = AntdUI.Chat;
using static LansaLin.LansaLinRes;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using LansaLin.Client;
using LansaLin.ServerTools;

namespace LansaLin
{
    // The main window's side of the lecture client: joining, server events, devices and role.
    partial class frmMain
    {
        /// <summary>
        /// Logs in at the root server named by the join link, then connects to the lecture server
        /// it answers with. Connection and login failures come out as LansaLinException.
        /// </summary>
        private void JoinLecture(NameValueCollection link)
        {
            UserNickName = link["nickname"];
            RootClient4ClientUser.ConnectionStruct lecture;
            using (RootClient4ClientUser root = new RootClient4ClientUser(
                new IPEndPoint(IPAddress.Parse(link["logip"]), int.Parse(link["logport"], CultureInfo.InvariantCulture))))
            {
                lecture = root.UserLogin4Rent(link["id"], string.Empty,
                    int.Parse(link["level"], CultureInfo.InvariantCulture), UserNickName, link["sitecode"],
                    uint.Parse(link["lectureid"], CultureInfo.InvariantCulture), string.Empty);
            }
            Config.IsTeacher = lecture.IsTeacher;
            UIClient client = new UIClient(link["id"], lecture.SessionCredential, lecture.ep);
            ClientVar.myClient = client;
            client.Start();
        }

        private void SendPublicChat(string msg)
        {
            UIClient client = ClientVar.myClient as UIClient;
            if (client != null)
            {
                client.SendChat(msg);
            }
        }

        /// <summary>
        /// Runs on the first tick after the client is ready, and again after a recording replaces
        /// the session.
        /// </summary>
        private void InReady()
        {
            myDisableMsgOnStartup = false;
            // Students open the received screen as soon as its first image arrives.
            myScreenAutoOpen = !Config.IsTeacher;
            UpdateStudioLectureTitle();
            ShowStudioSystemStatus("강의 서버 연결됨");
        }

        /// <summary>
        /// Hands each server event to the part of the window that shows it. An exit or a lost
        /// connection ends the program, and the events after it are dropped.
        /// </summary>
        private void PutChat(LinkedList<ChatOutputStruct> chats)
        {
            foreach (ChatOutputStruct chat in chats)
            {
                switch (chat.type)
                {
                    case CHAT_OUTPUT_CODE.EXIT:
                    case CHAT_OUTPUT_CODE.DISCONNECT:
                        AppExit((LANSALIN_ERROR_CODE)chat.msg);
                        return;
                    case CHAT_OUTPUT_CODE.SYS_MSG:
                        if (!HandleParticipantModerationMessage((string)chat.msg))
                        {
                            myChatView.MessageAdd(chat);
                        }
                        break;
                    case CHAT_OUTPUT_CODE.LECTURE_INFO:
                        UpdateStudioLectureTitle();
                        cbChatBox.RefreshWhisperPermissions();
                        break;
                    case CHAT_OUTPUT_CODE.CASTER_INVITATION:
                        ShowStudentMicrophoneInvitation();
                        break;
                    case CHAT_OUTPUT_CODE.TEACHER_SUB_SET:
                        // Every user update of a sub-teacher repeats this event; only a change of
                        // role is announced.
                        if (!Config.IsSubTeacher)
                        {
                            Init4SubTeacher();
                            myChatView.AddCommandMessage(Resource.String("TeacherSubTeacherSetDone"));
                        }
                        break;
                    case CHAT_OUTPUT_CODE.TEACHER_SUB_OFF:
                        if (Config.IsSubTeacher)
                        {
                            Config.IsSubTeacher = false;
                            RefreshRoleControls();
                            myChatView.AddCommandMessage(Resource.String("TeacherSubTeacherOffDone"));
                        }
                        break;
                    case CHAT_OUTPUT_CODE.USER_INFO:
                        myChatView.MessageAdd(chat);
                        tslUserCount.Text = lvExUsers.Items.Count.ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        myChatView.MessageAdd(chat);
                        break;
                }
            }
        }

        internal void Init4SubTeacher()
        {
            Config.IsSubTeacher = true;
            RefreshRoleControls();
        }

        private void RefreshRoleControls()
        {
            cbChatBox.Init(myChatView);
            cbChatBox.RefreshWhisperPermissions();
            lvExUsers.Invalidate();
            UpdateModernControlState();
        }

        /// <summary>
        /// The sound input exists exactly while this client holds a caster slot; it is taken off
        /// air before it is released.
        /// </summary>
        private void CreateVideoAudioIn(bool create)
        {
            if (create)
            {
                myVideoAudioIn = new VideoAudioIn(ClientVar.myClient as UIClient, avpIn);
                SetAudioSource(null);
            }
            else
            {
                myAudioOnAir = false;
                Utils.SafeDispose(ref myVideoAudioIn);
                avpIn.OutLevel = 0;
            }
            UpdateMediaButtonLabels();
        }

        /// <summary>
        /// Asks the server to start or stop saving the lecture. Starting is refused once the
        /// recording time limit has stopped a recording.
        /// </summary>
        internal void RequestRecording(bool start)
        {
            IUIClient client = ClientVar.myClient;
            if (!Config.IsTeacher || client == null || !client.IsReady)
            {
                return;
            }
            if (start && (myRectDisable || !client.LectureInfo.AllowRecord))
            {
                myChatView.AddCommandMessage(Resource.String("RecordFailedByDisable"));
                return;
            }
            client.SendCommand(start ? CHAT_COMMAND.RECORDER_SAVING_ON : CHAT_COMMAND.RECORDER_SAVING_OFF, null);
        }
    }
}
