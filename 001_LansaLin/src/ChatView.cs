/*
 * Keeps the chat history and the participant list for the main window. MessageAdd stores each
 * non-whisper event in chatOuts and renders it through MessageTask. MessageShow clears both native
 * message lists and replays chatOuts, so theme, split-view, filter, clear and removal changes all
 * redraw from that history. Auto-scrolling is governed by scrollLock, which ChatHoldBegin and
 * ChatHoldEnd set and release around a hold, and which MessageShow sets during a rebuild.
 * USER_INFO events add, refresh or remove rows in the user list view, and CASTER_INFO events
 * refresh the microphone markers.
 */
using AntdUI;
using AntdUI.Chat;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using AntdUIChat = AntdUI.Chat;
using static LansaLin.LansaLinRes;

namespace LansaLin
{
    internal class ChatView
    {
        #region ' 전역 개체\모듈 변수 선언 '

        private frmMain myFrmMain;
        private ChatBox myChatBox;
        private ListViewEx lvExUser;
        /// <summary>
        /// This is the history that MessageShow replays and ExportMessages writes out; whispers are
        /// never added to it.
        /// </summary>
        private List<ChatOutputStruct> chatOuts = new List<ChatOutputStruct>();
        /// <summary>
        /// Maps an alias to the time that user last left. It is used to suppress the entry notice
        /// when the same alias returns within five minutes.
        /// </summary>
        private Dictionary<string, DateTime> outUsers = new Dictionary<string, DateTime>();
        /// <summary>
        /// uint.MaxValue means no user is selected; UserMute, UserOut and UserOnAir do nothing in
        /// that state.
        /// </summary>
        private uint selectedUser = uint.MaxValue;
        private string selectedUserName = string.Empty;
        /// <summary>
        /// While true, newly added messages do not scroll their list to the bottom.
        /// </summary>
        private bool scrollLock;
        /// <summary>
        /// True only while MessageShow replays history. MessageTask checks it so that
        /// ReceiveWhisper is not called during a replay.
        /// </summary>
        private bool rebuildingMessages;
        /// <summary>
        /// uint.MaxValue means no filter; any other value limits chat lines to that sender's key.
        /// </summary>
        private uint UserKeyFilter = uint.MaxValue;
        public string SelectedMessage = string.Empty;
        private int themeIndex;
        private bool splitView;
        /// <summary>
        /// These two flags record whether each list was at the bottom and able to follow when
        /// ChatHoldBegin ran.
        /// </summary>
        private bool followFirst = true;
        private bool followSecond = true;

        #endregion

        #region ' 생성자\소멸자 '

        public ChatView()
        {
            // The stored theme index is read with a default of 0 and the bounds 0 to 3.
            themeIndex = ClientUiSafety.ReadIntegerSetting("ChatThemeIndex", 0, 0, 3);
        }

        internal void RefreshUiFont()
        {
            if (myChatBox == null)
            {
                return;
            }

            // Themes 2 and up use the large body text font; themes 0 and 1 use a 9.75-point UI
            // font. Both lists always get the same font.
            myChatBox.NativeMessages.Font = themeIndex >= 2
                ? ModernTheme.CreateTextFont(UiTextRole.LargeBody)
                : ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
            myChatBox.NativeMessages2.Font = themeIndex >= 2
                ? ModernTheme.CreateTextFont(UiTextRole.LargeBody)
                : ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
        }

        #endregion

        public bool OnFilter => UserKeyFilter != uint.MaxValue;

        public string UserLoginId
        {
            get
            {
                // While connected, the alias is looked up live from the client; otherwise the name
                // captured at the last chat click is used.
                if (ClientVar.myClient != null && ClientVar.myClient.IsReady)
                {
                    return ClientVar.myClient.GetUserAlias(selectedUser);
                }
                return selectedUserName;
            }
        }

        #region ' 기능 함수 '

        public void Init(ChatBox chatBox, ListViewEx listViewEx)
        {
            SetChatBox(chatBox);
            lvExUser = listViewEx;
            // Rows are ordered as text by sub-item 3, which holds the "level_alias" key built in
            // MessageTask, so they group by level number and then by alias.
            lvExUser.ListViewItemSorter = new ListViewEx.ListViewSubItemComparerText(3, SortOrder.Ascending);
        }

        public void SetParentForm(frmMain form)
        {
            myFrmMain = form;
        }

        internal static Color GetParticipantRoleColor(USER_LEVEL_CODE level)
        {
            switch (level)
            {
                case USER_LEVEL_CODE.TEACHER:
                    return Color.FromArgb(139, 92, 246);
                case USER_LEVEL_CODE.SUB_TEACHER:
                    return Color.FromArgb(244, 166, 193);
                case USER_LEVEL_CODE.STUDENT:
                case USER_LEVEL_CODE.MOBILE:
                case USER_LEVEL_CODE.STUDENT_WITHOUT_CAST:
                    return Color.FromArgb(34, 197, 94);
                default:
                    return Color.FromArgb(148, 163, 184);
            }
        }

        private static bool HasMicrophoneParticipation(ClientUserStruct user)
        {
            // A user counts as a microphone participant only when connected, below TEACHER level
            // and listed by the client as a caster.
            return user != null
                && user.connected
                && user.UserLevel != USER_LEVEL_CODE.TEACHER
                && ClientVar.myClient.IsUserCaster(user.UserKey);
        }

        private void RefreshParticipantMicrophones()
        {
            if (lvExUser == null)
            {
                return;
            }

            // Only rows that are ImageListViewExItem with a uint Tag are checked, and only rows
            // whose state changed are repainted.
            foreach (ListViewItem item in lvExUser.Items)
            {
                ImageListViewExItem participant = item as ImageListViewExItem;
                if (participant == null || !(participant.Tag is uint userKey))
                {
                    continue;
                }

                bool connected = HasMicrophoneParticipation(ClientVar.myClient.FindUser(userKey));
                if (participant.MicrophoneParticipant != connected)
                {
                    participant.MicrophoneParticipant = connected;
                    lvExUser.Invalidate(participant.Bounds);
                }
            }
        }
        public void SetChatBox(ChatBox chatBox)
        {
            myChatBox = chatBox;
            // Applying the theme also rebuilds the messages, so myChatBox must be assigned before
            // this call.
            SetTheme(themeIndex);
        }

        public void SplitView(bool on)
        {
            // Nothing happens if the mode is unchanged. Otherwise the history is rebuilt so that
            // messages are redistributed between the two lists.
            if (splitView == on) return;
            splitView = on;
            if (myChatBox.SplitView != splitView) myChatBox.SplitView = splitView;
            MessageShow();
        }

        public void SetTheme(int themeIndex)
        {
            // The font is set before the rebuild, so replayed messages use the new font; the box
            // theme is applied last.
            this.themeIndex = themeIndex;
            RefreshUiFont();
            MessageShow();
            myChatBox.Theme(themeIndex);
        }

        public void Notice(string msg)
        {
            myChatBox.Notice(msg);
        }

        public void ChatHoldBegin()
        {
            if (myChatBox == null)
            {
                return;
            }

            // These states are captured so that ChatHoldEnd returns to the bottom only the lists
            // that were already there.
            followFirst = myChatBox.NativeMessages.IsBottom && myChatBox.NativeMessages.CanAutoFollow;
            followSecond = myChatBox.NativeMessages2.IsBottom && myChatBox.NativeMessages2.CanAutoFollow;
            scrollLock = true;
        }

        public void ChatHoldEnd()
        {
            scrollLock = false;

            if (myChatBox == null || myChatBox.IsDisposed)
            {
                return;
            }

            // CanAutoFollow is checked again because it may have changed during the hold.
            if (followFirst && myChatBox.NativeMessages.CanAutoFollow)
            {
                myChatBox.NativeMessages.ToBottom();
            }

            if (followSecond && myChatBox.NativeMessages2.CanAutoFollow)
            {
                myChatBox.NativeMessages2.ToBottom();
            }
        }

        public void MessageAdd(ChatOutputStruct chat)
        {
            //귓속말 채팅을 chatOuts에 저장하면 안됨. (완전히 removing operation) <- MessageShow()는 chatOuts에 저장된 기록 기반(switch VOD mode)
            if (chat.type != CHAT_OUTPUT_CODE.WHISPER)
                chatOuts.Add(chat);

            // Whispers are still rendered immediately even though they are not kept in the
            // history.
            MessageTask(chat);
        }

        private void MessageShow()
        {
            // The caller's lock, for example one from an active hold, is saved and restored in the
            // finally block, as are the Rebuilding flags.
            bool wasLocked = scrollLock;
            scrollLock = true;
            myChatBox.NativeMessages.Rebuilding = myChatBox.NativeMessages2.Rebuilding = true;
            rebuildingMessages = true;
            try
            {
                myChatBox.NativeMessages.ClearMessages();
                myChatBox.NativeMessages2.ClearMessages();

                foreach (ChatOutputStruct chat in chatOuts)
                {
                    MessageTask(chat);
                }

                // After a replay, both lists jump to the latest message whatever the lock state.
                myChatBox.NativeMessages.JumpToLatest();
                myChatBox.NativeMessages2.JumpToLatest();
            }
            finally
            {
                myChatBox.NativeMessages.Rebuilding = myChatBox.NativeMessages2.Rebuilding = false;
                rebuildingMessages = false;
                scrollLock = wasLocked;
            }
        }

        private void MessageTask(ChatOutputStruct c)
        {
            if (c.type == CHAT_OUTPUT_CODE.CHAT || c.type == CHAT_OUTPUT_CODE.WHISPER)
            {
                bool isWhisper = (c.type == CHAT_OUTPUT_CODE.WHISPER);

                // Whispers from other users are dropped when whisper blocking is on; this client's
                // own whispers are still shown.
                if (isWhisper && (c.UserKey != ClientVar.myClient.MyUserKey) && Config.chatWhisperBlock)
                {
                    return;
                }

                // Outside VOD mode, whispers go to the whisper window and never to the lists. In
                // VOD mode they fall through and are shown like public chat.
                if (isWhisper && !Config.VodMode)
                {
                    // Messages are already stored while rebuilding; do not create another window from history.
                    if (!rebuildingMessages)
                    {
                        myChatBox.ReceiveWhisper(c);
                        // The sound plays only on non-teacher clients, and only for senders below
                        // TEACHER level.
                        if (!Config.IsTeacher && ClientVar.myClient.GetUserLevel(c.UserKey) < USER_LEVEL_CODE.TEACHER)
                        {
                            PlayMessageSound();
                        }
                    }
                    return;
                }

                // The user filter applies only to chat lines; notices, system messages and user
                // events are not filtered.
                if (UserKeyFilter != uint.MaxValue && UserKeyFilter != c.UserKey)
                {
                    return;
                }

                USER_LEVEL_CODE senderLevel = ClientVar.myClient.GetUserLevel(c.UserKey);
                // Senders below TEACHER level are participants. In split view, teacher-level
                // messages go to the second list, and all others go to the first.
                bool participantMessage = senderLevel < USER_LEVEL_CODE.TEACHER;
                NativeChatList messageList = (splitView && !participantMessage) ? myChatBox.NativeMessages2 : myChatBox.NativeMessages;
                // The list follows the new message only when it is not locked and is already at
                // the bottom.
                messageList.AddMessage(c.UserLoginId, c.UserKey, (string)c.msg, new DateTime(c.Ticks), participantMessage, isWhisper, c.RecvUserLoginId, !scrollLock && messageList.IsBottom);

                if (participantMessage && !Config.IsTeacher) PlayMessageSound();
            }
            else if (c.type == CHAT_OUTPUT_CODE.NOTICE)
            {
                string msg = (string)c.msg;
                myChatBox.Notice(msg);
                USER_LEVEL_CODE senderLevel = ClientVar.myClient.GetUserLevel(c.UserKey);
                // A notice plays the sound only when its sender is TEACHER level or above, this
                // client is not a teacher and the text is not empty.
                if (senderLevel >= USER_LEVEL_CODE.TEACHER && !Config.IsTeacher && msg.Length > 0) PlayMessageSound();
            }
            else if (c.type == CHAT_OUTPUT_CODE.SYS_MSG)
            {
                string msg = (string)c.msg;
                // Admin broadcasts have their prefix stripped and always go to the first list.
                // Other system messages are resolved by GetSysMsg and passed to AddCommandMessage
                // as type 0.
                if (msg != null && msg.StartsWith("@LansaLin.AdminBroadcast:", StringComparison.Ordinal))
                {
                    NativeChatList list = myChatBox.NativeMessages;
                    list.AddAdminMessage(msg.Substring("@LansaLin.AdminBroadcast:".Length), !scrollLock && list.IsBottom);
                    return;
                }

                AddCommandMessage(GetSysMsg(msg));
            }
            else if (c.type == CHAT_OUTPUT_CODE.CASTER_INFO)
            {
                RefreshParticipantMicrophones();
            }
            else if (c.type == CHAT_OUTPUT_CODE.USER_INFO)
            {
                ClientUserStruct user = ClientVar.myClient.FindUser(c.UserKey);
                if (user == null)
                {
                    return;
                }

                if (user.connected)
                {
                    // Rows are keyed by alias through Name. Passing false searches item names
                    // only, not sub-items.
                    ListViewItem[] lvItems = lvExUser.Items.Find(user.UserAlias, false);
                    ImageListViewExItem lvItem;
                    bool isNewItem = false;
                    if (lvItems != null && lvItems.Length > 0)
                    {
                        lvItem = (ImageListViewExItem)lvItems[0];
                    }
                    else
                    {
                        lvItem = new ImageListViewExItem();
                        lvItem.Name = user.UserAlias;
                        lvItem.Text = user.UserAlias;
                        lvItem.Tag = user.UserKey;

                        // The sub-item order is fixed: index 1 holds empty text, index 2 holds an
                        // image and index 3 holds the sort key. The refresh below and the sorter
                        // depend on these indices.
                        ListViewExSubItem ln2Lvsi = new ListViewExSubItem(string.Empty);
                        lvItem.SubItems.Add(ln2Lvsi);

                        lvItem.SubItems.Add(new ImageListViewExSubItem());

                        ListViewExSubItem ln4Lvsi = new ListViewExSubItem(
                            string.Format("{0}_{1}", (int)user.UserLevel, user.UserAlias));
                        lvItem.SubItems.Add(ln4Lvsi);

                        isNewItem = true;
                        if (Config.IsTeacher || Config.IsSubTeacher)
                        {
                            // Entry notices appear only on teacher and sub-teacher clients, and
                            // only for entrants whose level is TEACHER or above.
                            if (user.UserLevel >= USER_LEVEL_CODE.TEACHER)
                            {
                                bool addmsg = true;
                                // For example, if an alias left at 10:00 and returns at 10:03, no
                                // sound or message is produced.
                                if (outUsers.ContainsKey(user.UserAlias) && DateTime.Now - outUsers[user.UserAlias] < new TimeSpan(0, 5, 0))
                                {
                                    addmsg = false;
                                }
                                if (addmsg)
                                {
                                    if (ClientUiSafety.ReadBooleanSetting("NotifyUserAddSound", true))
                                        PlayMessageSound();
                                    if (ClientUiSafety.ReadBooleanSetting("NotifyUserAddMsg", true))
                                        AddCommandMessage(string.Format(Resource.String("enter_room"), user.UserAlias), 1);
                                }
                            }
                        }
                    }

                    // A failure while refreshing a row is logged as a warning, and the row is
                    // still added and repainted.
                    try
                    {
                        lvItem.MyImage = null;
                        lvItem.RoleColor = GetParticipantRoleColor(user.UserLevel);
                        lvItem.MicrophoneParticipant = HasMicrophoneParticipation(user);
                        lvItem.SubItems[1].Text = string.Empty;
                        ((ImageListViewExSubItem)lvItem.SubItems[2]).MyImage = null;
                    }
                    catch (Exception)
                    {
                        D.Write(D.LEVEL.WARNING, "user list error");
                    }

                    if (isNewItem)
                    {
                        lvExUser.Items.Add(lvItem);
                    }

                    // Invalidate followed by Update repaints the row at once instead of waiting
                    // for the next paint cycle.
                    lvExUser.Invalidate(lvItem.Bounds);
                    lvExUser.Update();

                    // When this client is a teacher and its own record now shows STUDENT, it
                    // switches to sub-teacher mode through the main form.
                    if (user.UserKey == ClientVar.myClient.MyUserKey && Config.IsTeacher)
                    {
                        if (user.UserLevel == USER_LEVEL_CODE.STUDENT)
                        {
                            Config.IsTeacher = false;
                            myFrmMain.Init4SubTeacher();
                        }
                    }
                }
                else
                {
                    // On a disconnect, every row with that alias is removed and the departure time
                    // is recorded for the five-minute check.
                    ListViewItem[] items = lvExUser.Items.Find(user.UserAlias, false);
                    foreach (ListViewItem item in items)
                    {
                        lvExUser.Items.Remove(item);
                    }

                    if (outUsers.ContainsKey(user.UserAlias)) outUsers[user.UserAlias] = DateTime.Now;
                    else outUsers.Add(user.UserAlias, DateTime.Now);
                }
            }
        }

        private void PlayMessageSound()
        {
            using (System.Media.SoundPlayer sp = new System.Media.SoundPlayer(LansaLinRes.message))
            {
                sp.Play();
            }
        }
        public string GetSysMsg(string msg)
        {
            if (msg != null && msg.StartsWith("@LansaLin.AdminBroadcast:", StringComparison.Ordinal))
            {
                return msg.Substring("@LansaLin.AdminBroadcast:".Length);
            }

            string[] param = new string[0];

            // 내부 메시지 관련
            if (msg.IndexOf('|') > -1)
            {
                // Raw text takes the form "key|a,b". Splitting with a count of 2 keeps later pipes
                // inside the parameters, so "x|Kim,3" looks up resource "x" and formats it with
                // "Kim" and "3".
                string[] str2 = msg.Split(new char[] { '|' }, 2);
                msg = str2[0];
                param = str2[1].Split(new char[] { ',' });
            }

            // Without a pipe, the whole message is the resource key and no formatting is applied.
            string text = Resource.String(msg);
            if (param.Length > 0)
            {
                text = string.Format(text, param);
            }

            return text;
        }

        public void AddCommandMessage(string str)
        {
            AddCommandMessage(str, 0);
        }

        public void AddCommandMessage(string str, int type)
        {
            // Type 0 text other than a screen-limit command goes to the studio status bar whenever
            // the parent form is set, not to the chat list.
            if (type == 0 && myFrmMain != null && !StringLib.StrEqualsLeft(str, "//screenlimit", false))
            {
                myFrmMain.ShowStudioSystemStatus(str);
                return;
            }

            // Everything past this point runs only on teacher and sub-teacher clients.
            if (!Config.IsTeacher && !Config.IsSubTeacher)
            {
                return;
            }

            // "//screenlimit 4" sets the limit to 4; a missing or unparsable number sets it to 0.
            if (StringLib.StrEqualsLeft(str, "//screenlimit", false))
            {
                int newLimit = 0;
                string[] a = str.Split(new char[] { ' ' }, 2);
                if (a.Length == 2)
                {
                    int.TryParse(a[1], out newLimit);
                }
                Config.screenLimit = newLimit;
                return;
            }

            NativeChatList list = myChatBox.NativeMessages;
            bool follow = !scrollLock && list.IsBottom;
            // Type 1 is rendered as an entry message; every other type is rendered as a system
            // message.
            if (type == 1)
            {
                list.AddEntryMessage(str, follow);
                return;
            }

            list.AddSystemMessage(str, follow);
        }

        private void AddHtmlMessage(string str)
        {
            AddHtmlMessage(str, false);
        }

        private void AddHtmlMessage(string str, bool IsTeacher)
        {
            // In split view, text not marked as from a teacher goes to the second list.
            NativeChatList list = (splitView && !IsTeacher) ? myChatBox.NativeMessages2 : myChatBox.NativeMessages;
            list.AddSystemMessage(str, !scrollLock && list.IsBottom);
        }

        public void Clear()
        {
            // The history and whisper history are emptied and then rebuilt into empty lists; the
            // user filter is left as it was.
            chatOuts.Clear();
            myChatBox.ClearWhisperHistory();
            MessageShow();
        }

        internal void NativeClick(NativeChatList list, AntdUI.ChatItemEventArgs e, ContextMenuStrip menu)
        {
            // Only items tagged with a NativeChatSelection respond to clicks.
            NativeChatSelection selection = e.Item.Tag as NativeChatSelection;
            if (selection == null)
            {
                return;
            }

            // The selection is stored even when disconnected, so UserLoginId can fall back to the
            // clicked name.
            selectedUser = selection.UserKey;
            selectedUserName = selection.UserName;
            SelectedMessage = selection.Text;
            bool connected = ClientVar.myClient != null && ClientVar.myClient.IsReady;
            if (connected)
            {
                UserSelect(selectedUser);
            }

            if (e.Button == MouseButtons.Left)
            {
                // A left click on a whisper opens a whisper to its recipient, unless that
                // recipient is this client.
                if (connected && !string.IsNullOrEmpty(selection.WhisperRecipient) && selection.WhisperRecipient != ClientVar.myClient.MyUserAlias)
                {
                    myChatBox.ChatWhisperOn(selection.WhisperRecipient);
                }
                return;
            }

            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            // On right click, every menu item is hidden and then only the chat items are shown.
            // Reply is hidden for whispers, and participant actions are filled only when
            // connected.
            foreach (ToolStripItem item in menu.Items) item.Visible = false;
            menu.Items["tsmUserInChat"].Text = selection.UserName;
            menu.Items["tsmUserInChat"].Visible = true;
            menu.Items["tsmChatReply"].Tag = selection;
            menu.Items["tsmChatReply"].Visible = !selection.IsWhisper;
            menu.Items["tssChatView"].Visible = true;
            menu.Items["tsmChatEditSep"].Visible = true;
            menu.Items["tsmChatCopy"].Visible = true;
            menu.Items["tsmChatCopyAll"].Visible = true;
            menu.Items["tsmChatSaveAll"].Visible = true;
            ToolStripMenuItem participantActions = (ToolStripMenuItem)menu.Items["tsmParticipantActions"];
            if (connected && myFrmMain != null)
            {
                myFrmMain.FillParticipantActions(participantActions, selectedUser);
            }
            menu.Show(list, e.Location);
        }

        internal string ExportMessages(bool html)
        {
            List<string> lines = new List<string>();
            foreach (ChatOutputStruct chat in chatOuts)
            {
                // Only chat, system and notice entries are exported; user and caster events are
                // skipped.
                if (chat.type != CHAT_OUTPUT_CODE.CHAT && chat.type != CHAT_OUTPUT_CODE.SYS_MSG && chat.type != CHAT_OUTPUT_CODE.NOTICE)
                {
                    continue;
                }

                string prefix = chat.type == CHAT_OUTPUT_CODE.NOTICE ? "[공지] " : chat.type == CHAT_OUTPUT_CODE.SYS_MSG ? "[시스템] " : string.Empty;
                string raw = chat.msg as string;
                bool adminBroadcast = chat.type == CHAT_OUTPUT_CODE.SYS_MSG && raw != null && raw.StartsWith("@LansaLin.AdminBroadcast:", StringComparison.Ordinal);
                string text = adminBroadcast ? raw.Substring("@LansaLin.AdminBroadcast:".Length) : chat.type == CHAT_OUTPUT_CODE.SYS_MSG ? GetSysMsg(raw) : raw;
                if (adminBroadcast) prefix = "SYSTEM : ";
                // For example, a notice "hi" from t1 at 14:05 becomes "14:05 t1 [공지] hi", and an
                // admin broadcast uses the "SYSTEM : " prefix instead.
                string line = new DateTime(chat.Ticks).ToString("HH:mm") + " " + chat.UserLoginId + " " + prefix + NativeChatList.PlainText(text);
                // In HTML mode, each line is encoded and wrapped in a div inside a minimal UTF-8
                // document.
                lines.Add(html ? "<div>" + WebUtility.HtmlEncode(line) + "</div>" : line);
            }

            string body = string.Join(Environment.NewLine, lines);
            return html ? "<!doctype html><html><head><meta charset='utf-8'></head><body>" + body + "</body></html>" : body;
        }

        public static string DisableTags(string message)
        {
            message = message.Replace("<", "&lt");
            message = message.Replace(">", "&gt");
            return message;
        }

        public static string RidOfTags(string message)
        {
            return message;
        }

        public void SetFilter()
        {
            SetFilter(selectedUser);
        }

        public void SetFilter(uint UserKey)
        {
            // Setting a filter rebuilds the lists so that only that sender's chat is replayed,
            // then turns on the filter indicator.
            UserKeyFilter = UserKey;
            MessageShow();
            myChatBox.SetFilterOn(true);
        }

        public void UserSelect(uint SelectedUser)
        {
            foreach (ListViewItem item in lvExUser.Items)
            {
                // Keys are compared as strings. The first match is selected and scrolled into
                // view; if nothing matches, selectedUser is left unchanged.
                if (item.Tag.ToString() == SelectedUser.ToString())
                {
                    item.Selected = true;
                    item.EnsureVisible();
                    selectedUser = SelectedUser;
                    break;
                }
            }
        }

        public void UserMute()
        {
            if (selectedUser != uint.MaxValue)
            {
                // Muting is a toggle: a muted user is sent ALLOWED_ON, otherwise ALLOWED_OFF, and
                // the user is addressed by alias.
                if (ClientVar.myClient.GetUserMuted(selectedUser))
                {
                    ClientVar.myClient.SendCommand(CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_ON, ClientVar.myClient.GetUserAlias(selectedUser));
                }
                else
                {
                    ClientVar.myClient.SendCommand(CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_OFF, ClientVar.myClient.GetUserAlias(selectedUser));
                }
            }
        }

        public void UserMuteAllUI()
        {
            myChatBox.ChatMutallUI();
        }

        internal void RemoveParticipantPublicChats(uint key)
        {
            // Only public chat from that key is removed from the history; notices and system
            // messages stay, and the lists are rebuilt.
            chatOuts.RemoveAll(chat => chat.type == CHAT_OUTPUT_CODE.CHAT && chat.UserKey == key);
            MessageShow();
        }

        public void UserOut()
        {
            if (selectedUser != uint.MaxValue)
            {
                myFrmMain.RequestParticipantKick(selectedUser);
            }
        }

        public void UserOnAir()
        {
            if (selectedUser != uint.MaxValue)
            {
                // The caster request is addressed by the selected user's alias.
                ClientVar.myClient.SendCommand(CHAT_COMMAND.CASTER_ON, ClientVar.myClient.GetUserAlias(selectedUser));
            }
        }

        #endregion
    }
}
