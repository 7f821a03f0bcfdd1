/*
 * Runs the real frmMain on its own STA thread with a message loop, started as a join link would
 * start it, against a StandInServer. UIClient instances joined through LectureServerTests.Join
 * play the other participants. The using blocks dispose in reverse order of declaration, so the
 * last participant or window declared is shut down first and the server last. Window.Ui marshals
 * every read or click onto the window's thread through Invoke, and Until and Pump poll a condition
 * every 20 ms for up to 15 s, so network effects are awaited rather than slept for. Private
 * controls and fields are reached by name through Controls.Find and reflection. Window's
 * constructor and Dispose reset the static state in Config and ClientVar between tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LansaLin.Client;
using LectureServer;
using Xunit;

namespace LansaLin.Tests
{
    /// <summary>
    /// The main window as Program.Main runs it for a join link (its own thread and message loop),
    /// against the stand-in server; the other side of the lecture is a bare UIClient.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void WindowOpensWithLectureTitleAndParticipants()
        {
            using (var server = new StandInServer(0, 0))
            using (var teacher = LectureServerTests.Join(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var window = new Window(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // Both conditions are evaluated in one Invoke, so the title and the participant
                // entry keyed by the teacher's nickname must be present at the same moment for the
                // wait to end.
                window.Until(main => Find<Label>(main, "studioLectureTitle").Text == "강의" &&
                    Find<ListView>(main, "lvExUsers").Items.ContainsKey("Kim"));
                // The status label is read once, without polling, after the title and the list
                // have arrived.
                Assert.Equal("강의 서버 연결됨", window.Ui(main => Find<Label>(main, "studioSystemStatus").Text));
            }
        }

        [Fact]
        public void ChatGoesBothWaysWithTeacherColour()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The emoji is a UTF-16 surrogate pair, so this also checks that such a pair
                // survives the trip to the other client.
                window.Type("안녕하세요 😀");
                // WaitFor polls the student's chats and returns the first CHAT entry; msg is cast
                // because it is typed as object.
                string text = (string)WaitFor(student, o => o.type == CHAT_OUTPUT_CODE.CHAT).msg;
                Assert.Contains("안녕하세요 😀", text);
                // The student gets the line as HTML that opens with a font tag whose colour is the
                // teacher chat colour in ColorTranslator.ToHtml form.
                Assert.StartsWith("<font color='" + System.Drawing.ColorTranslator.ToHtml(StudioPalette.TeacherChatText), text);

                student.SendChat("네 선생님");
                // In plain export the line reads as nickname, a space, then the text; the HTML
                // export must hold the same text HTML-encoded.
                window.Until(main => Field<ChatView>(main, "myChatView").ExportMessages(false).Contains("Lee 네 선생님"));
                Assert.Contains(WebUtility.HtmlEncode("Lee 네 선생님"), window.Ui(main => Field<ChatView>(main, "myChatView").ExportMessages(true)));
            }
        }

        /// <summary>
        /// The teacher's chat announces a teacher-level join (ChatView leaves students' joins
        /// out) in the Messages sentence with the alias, not the resource key.
        /// </summary>
        [Fact]
        public void JoinLineInTeachersChatShowsTheAlias()
        {
            // No second participant is needed, because the teacher's own join produces the
            // announcement in its chat.
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            {
                window.Until(main => ChatListRows(main).Contains("Kim 님이 입장하셨습니다."));
                // The check spans every row, so the resource key must not appear anywhere in the
                // list.
                Assert.DoesNotContain("enter_room", window.Ui(main => ChatListRows(main)));
            }
        }

        [Fact]
        public void EmptyChatLineIsNotSent()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // WaitFor returns the first CHAT the student sees, so if the empty line had been
                // sent, that first entry would lack the later text and the assertion would fail.
                window.Type("");
                window.Type("다음");
                Assert.Contains("다음", (string)WaitFor(student, o => o.type == CHAT_OUTPUT_CODE.CHAT).msg);
            }
        }

        [Fact]
        public void WhisperOpensItsWindow()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The whisper argument is the target's nickname, a space, then the message.
                student.SendCommand(CHAT_COMMAND.WHISPER, "Kim 질문 있어요");
                // Exactly one WhisperChatWindow must be open, and it must be the one for the
                // student.
                window.Until(main => main.cbChatBox.IsWhisperOpen("Lee") &&
                    Application.OpenForms.OfType<WhisperChatWindow>().Count() == 1);
            }
        }

        [Fact]
        public void NoticeAndTitleChangeReachTheStudent()
        {
            using (var server = new StandInServer(0, 0))
            using (var teacher = LectureServerTests.Join(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var window = new Window(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The title is sent encoded by LectureMetadata.EncodeTitle, and the label must
                // show the decoded title.
                teacher.SendCommand(CHAT_COMMAND.NOTICE, "내일 휴강");
                teacher.SendCommand(CHAT_COMMAND.LECTURE_TITLE_SET, LectureMetadata.EncodeTitle("새 제목"));
                window.Until(main => Find<Label>(main, "lblNotice").Text == "내일 휴강" &&
                    Find<Label>(main, "studioLectureTitle").Text == "새 제목");
            }
        }

        [Fact]
        public void MutedStudentCannotType()
        {
            using (var server = new StandInServer(0, 0))
            using (var teacher = LectureServerTests.Join(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var window = new Window(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // Waiting for the input to be enabled first shows that the later disabled state
                // comes from the mute and not from the state before joining.
                window.Until(main => Find<TextBox>(main, "txtChatInput").Enabled);
                teacher.SendCommand(CHAT_COMMAND.USER_SEND_CHAT_ALLOWED_OFF, "Lee");
                window.Until(main => !Find<TextBox>(main, "txtChatInput").Enabled);
            }
        }

        [Fact]
        public void AcceptedMicrophoneInvitationMakesTheStudentCaster()
        {
            using (var server = new StandInServer(0, 0))
            using (var teacher = LectureServerTests.Join(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var window = new Window(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The timer is installed before the invitation arrives so that each dialog the
                // invitation opens is confirmed.
                window.AnswerDialogs();
                teacher.SendCommand(CHAT_COMMAND.CASTER_ON, "Lee");
                // ClientVar.myClient is the window's own client; the audio and video input exists
                // only once the student is casting.
                window.Until(main => ClientVar.myClient.AmICaster && main.myVideoAudioIn != null);
                Assert.True(teacher.IsUserCaster(ClientVar.myClient.MyUserKey));
                // Two modal dialogs were confirmed along the way.
                Assert.Equal(2, window.Answered);
            }
        }

        [Fact]
        public void SubTeacherRoleReachesTheStudent()
        {
            using (var server = new StandInServer(0, 0))
            using (var teacher = LectureServerTests.Join(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var window = new Window(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The sub-teacher commands address a user as "#" followed by the user key.
                teacher.SendCommand(CHAT_COMMAND.TEACHER_SUB_SET, "#" + ClientVar.myClient.MyUserKey);
                window.Until(main => Config.IsSubTeacher);
                teacher.SendCommand(CHAT_COMMAND.TEACHER_SUB_OFF, "#" + ClientVar.myClient.MyUserKey);
                window.Until(main => !Config.IsSubTeacher);
            }
        }

        [Fact]
        public void KickedStudentShowsInKickListUntilReleased()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The timer confirms the kick dialog through its button with the kick text.
                window.AnswerDialogs();
                window.Until(main => Field<ListView>(main, "lvExUsers").Items.ContainsKey("Lee"));
                // The participant list takes a selection once the participants window shows it.
                window.Ui(main => { Find<Button>(main, "studioParticipantsAction").PerformClick(); return 0; });
                // Selection is set only after the list is visible, as the existing note requires.
                window.Until(main => Field<ListView>(main, "lvExUsers").Visible);
                window.Ui(main =>
                {
                    Field<ListView>(main, "lvExUsers").Items["Lee"].Selected = true;
                    // The menu click is posted, not called, so this Invoke returns before any
                    // modal dialog the click opens runs its own loop; the timer then answers it.
                    main.BeginInvoke(new Action(Field<ToolStripMenuItem>(main, "tsmUserOut").PerformClick));
                    return 0;
                });
                // The kicked student sees an EXIT entry whose msg is the kicked error code.
                Assert.Equal(LANSALIN_ERROR_CODE.LOGOUT_KICKED, WaitFor(student, o => o.type == CHAT_OUTPUT_CODE.EXIT).msg);
                // The participants window is found by its title text, and the kick management
                // button is found by its text among visible buttons.
                window.Ui(main => { Button(Windows<StudioWindow>().First(f => f.Text == "참여자"), "강퇴자 관리").PerformClick(); return 0; });
                // KickList is null until a window with a kickList control is open, so it is
                // checked before Items is read.
                window.Until(main => KickList() != null && KickList().Items.Count == 1 && KickList().Items[0].Text == "Lee");
                window.Ui(main =>
                {
                    KickList().Items[0].Selected = true;
                    // The release button is looked up in the form that holds the kick list.
                    Button(KickList().FindForm(), "차단 해제").PerformClick();
                    return 0;
                });
                window.Until(main => KickList().Items.Count == 0);
            }
        }

        [Fact]
        public void ChatPermissionMenuReachesTheLecture()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                window.Ui(main =>
                {
                    // The click opens a drop-down; it is taken as the last ToolStripDropDown in
                    // the form's components container, so this relies on the menu having been
                    // added there last.
                    Find<Button>(main, "studioAllChatButton").PerformClick();
                    Field<IContainer>(main, "components").Components.OfType<ToolStripDropDown>().Last()
                        .Items.OfType<ToolStripMenuItem>().First(i => i.Text == "강사만 입장·채팅 (그 외 퇴장)").PerformClick();
                    return 0;
                });
                // The state lives in the student's client, so it is polled directly without going
                // through the window.
                Pump(() => student.LectureInfo.ChatPermission == 2 && student.MutedAll);
            }
        }

        [Fact]
        public void RecordingShowsElapsedTime()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            {
                window.Ui(main => { Field<ToolStripButton>(main, "tsbRecord").PerformClick(); return 0; });
                // The label shows elapsed time as hours, minutes and seconds, so this waits for
                // the first full second.
                window.Until(main => Field<ToolStripLabel>(main, "tslTime").Text == "00:00:01");
                window.Ui(main => { Field<ToolStripButton>(main, "tsbRecord").PerformClick(); return 0; });
                // Waits until the recorder has finished saving before reading the stopped time.
                Pump(() => !ClientVar.myClient.LectureInfo.RecorderSaving);
                string stopped = window.Ui(main => Field<ToolStripLabel>(main, "tslTime").Text);
                // 1.5 s spans at least one one-second tick, so an unchanged label shows the clock
                // stopped.
                Thread.Sleep(1500);
                Assert.Equal(stopped, window.Ui(main => Field<ToolStripLabel>(main, "tslTime").Text));
            }
        }

        [Fact]
        public void PreferencesAreSavedAndSent()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The switch guards against capture, so setting it to the current allowed value
                // flips the flag the student sees; for example, allowed true means protection on,
                // and the student then reads AllowScreenCapture as false.
                bool allowed = student.LectureInfo.AllowScreenCapture;
                window.Ui(main =>
                {
                    Field<Button>(main, "studioPreferencesNav").PerformClick();
                    // Single needs exactly one frmConfig, which the nav click must have opened by
                    // the time it returns.
                    var preferences = Windows<frmConfig>().Single();
                    All(preferences).OfType<AntdUI.Switch>().Single(s => s.AccessibleName == "학생 수신 화면 캡처 방지").Checked = allowed;
                    Button(preferences, "저장").PerformClick();
                    return 0;
                });
                Pump(() => student.LectureInfo.AllowScreenCapture != allowed);
                // The settings file written to the temp path holds the key with the boolean's
                // ToString form.
                Assert.Contains("StudentCaptureProtection=" + allowed, File.ReadAllText(Config.FilePath));
            }
        }

        [Fact]
        public void TeacherExitAsksAndClosesTheLecture()
        {
            using (var server = new StandInServer(0, 0))
            using (var window = new Window(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = LectureServerTests.Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                window.AnswerDialogs();
                // Close is posted so the Invoke returns before the exit confirmation runs its
                // modal loop.
                window.Ui(main => { main.BeginInvoke(new Action(main.Close)); return 0; });
                // The close command and the logout race the socket's close; either way the student
                // sees the teacher gone.
                Pump(() => !student.FindUser("Kim").connected ||
                    student.GetChats()?.Any(o => o.type == CHAT_OUTPUT_CODE.EXIT) == true);
                // Only the exit confirmation was answered.
                Assert.Equal(1, window.Answered);
                // ClientVar.myClient is cleared once the window has shut its client down.
                Pump(() => ClientVar.myClient == null);
            }
        }

        [Fact]
        public void StudentReconnectsAfterTheConnectionDrops()
        {
            using (var server = new StandInServer(0, 0))
            using (var teacher = LectureServerTests.Join(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var window = new Window(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                // The server-side peer's Socket field is disposed to cut the connection from the
                // server end.
                object dropped = PeerOf(server, "lee");
                ((IDisposable)dropped.GetType().GetField("Socket").GetValue(dropped)).Dispose();
                // Reconnection is seen as a peer for the same login that is a different object
                // from the dropped one.
                Pump(() => PeerOf(server, "lee") != null && PeerOf(server, "lee") != dropped);
                // A chat sent after reconnecting must reach the teacher.
                window.Type("다시 연결됨");
                Assert.Contains("다시 연결됨", (string)WaitFor(teacher, o => o.type == CHAT_OUTPUT_CODE.CHAT).msg);
            }
        }

        /// <summary>The bodies of the chat list's rows, one after another.</summary>
        private static string ChatListRows(frmMain main)
        {
            // Joins with '|', so Contains can match text in any row; rows and each row's Body are
            // private and read by reflection.
            return string.Join("|", Field<IList>(main.cbChatBox.NativeMessages, "rows").Cast<object>().Select(row => (string)row.GetType().GetField("Body", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(row)));
        }

        /// <summary>The stand-in's connection of that login, or null while it has none.</summary>
        private static object PeerOf(StandInServer server, string loginId)
        {
            // The peer list is private to StandInServer; it is enumerated inside lock(peers).
            var peers = (IList)typeof(StandInServer).GetField("myPeers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            lock (peers)
            {
                return peers.Cast<object>().FirstOrDefault(peer =>
                {
                    // Peers with no User yet are skipped.
                    object user = peer.GetType().GetField("User").GetValue(peer);
                    return user != null && (string)user.GetType().GetField("LoginId").GetValue(user) == loginId;
                });
            }
        }

        private static ListView KickList()
        {
            // Null when no StudioWindow holds a kickList control.
            return Windows<StudioWindow>().Select(form => Find<ListView>(form, "kickList")).FirstOrDefault(list => list != null);
        }

        private static ChatOutputStruct WaitFor(UIClient client, Func<ChatOutputStruct, bool> match)
        {
            ChatOutputStruct found = null;
            // found is assigned inside the predicate so the match is kept; a null from GetChats
            // turns into null through ?. and polling goes on.
            Pump(() => (found = client.GetChats()?.FirstOrDefault(match)) != null);
            return found;
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // Throws after 15 s so a condition that never holds fails the test instead of
                // hanging it.
                if (watch.ElapsedMilliseconds > 15000) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        private static IEnumerable<T> Windows<T>() where T : Form
        {
            // ToList takes a snapshot, so callers can click buttons that open or close forms while
            // they enumerate.
            return Application.OpenForms.OfType<T>().ToList();
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all descendants; null when nothing by that name is of type T.
            return root.Controls.Find(name, true).OfType<T>().FirstOrDefault();
        }

        private static Button Button(Control root, string text)
        {
            // First throws when no visible button has that text.
            return All(root).OfType<Button>().First(b => b.Text == text && b.Visible);
        }

        private static IEnumerable<Control> All(Control root)
        {
            foreach (Control child in root.Controls)
            {
                yield return child;
                // Yields depth-first, each parent before its children.
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        private static T Field<T>(object owner, string name)
        {
            // Only non-public instance fields are found; a wrong name leaves GetField null and the
            // GetValue call fails.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Static, so ModernTheme.Enable runs only for the first Window in the process; xUnit runs
        /// the tests of one class one after another.
        /// </summary>
        private static bool themeEnabled;

        /// <summary>
        /// Program.Main for a join link on its own STA thread: the settings of a fresh start (in a
        /// file of its own), the theme, the parsed link, and frmMain under Application.Run.
        /// </summary>
        private sealed class Window : IDisposable
        {
            private readonly Thread thread;
            /// <summary>
            /// Captured before the constructor swaps in a temp file, and put back by Dispose.
            /// </summary>
            private readonly string savedSettings = Config.FilePath;
            private frmMain main;
            private System.Windows.Forms.Timer answers;
            /// <summary>
            /// Counted by the timer on the UI thread and read by tests afterwards.
            /// </summary>
            internal int Answered;

            internal Window(StandInServer server, string id, string nickName, USER_LEVEL_CODE level)
            {
                // The level goes into the link as its integer value, and the port is the server's
                // RootPort.
                string link = "lansalinv1://join?sitecode=demo&id=" + id + "&nickname=" + nickName + "&level=" + (int)level +
                    "&lectureid=7&logip=127.0.0.1&logport=" + server.RootPort;
                // A fresh directory per window keeps settings the test saves out of the usual
                // settings file.
                Config.FilePath = Path.Combine(Path.GetTempPath(), "lansalin-main-" + Guid.NewGuid().ToString("N"), "LansaLin.ini");
                Config.Load();
                // Static flags that can linger from an earlier test are cleared before the window
                // starts.
                Config.UserClosing = Config.IsTeacher = Config.IsSubTeacher = false;
                var created = new ManualResetEvent(false);
                Exception failure = null;
                thread = new Thread(delegate ()
                {
                    try
                    {
                        if (!themeEnabled)
                        {
                            themeEnabled = true;
                            ModernTheme.Enable();
                        }
                        NameValueCollection parameters = WebLaunch.Parse(link);
                        // A join link has no vod parameter, so VodMode is false here.
                        Config.VodMode = parameters["vod"] != null;
                        main = new frmMain(new[] { link }) { StartupParameters = parameters };
                        // created is also set on failure, so the constructor does not wait the
                        // full 15 s for a window that will never show.
                        main.Shown += delegate { created.Set(); };
                        Application.Run(main);
                    }
                    catch (Exception e)
                    {
                        failure = e;
                        created.Set();
                    }
                });
                // WinForms needs a single-threaded apartment for its forms and message loop.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                Assert.True(created.WaitOne(15000));
                Assert.Null(failure);
                // Waits until the client is ready and finds its own user key in the user list.
                Pump(() => ClientVar.myClient != null && ClientVar.myClient.IsReady &&
                    ClientVar.myClient.FindUser(ClientVar.myClient.MyUserKey) != null);
            }

            internal T Ui<T>(Func<frmMain, T> action)
            {
                // Invoke blocks until the action has run on the window's thread and returns its
                // result as object, which is cast back to T.
                return (T)main.Invoke(new Func<T>(() => action(main)));
            }

            internal void Until(Func<frmMain, bool> done)
            {
                // Each poll is a separate Invoke, so the UI keeps processing messages between
                // checks.
                Pump(() => Ui(done));
            }

            /// <summary>Text typed into the chat input, then Enter.</summary>
            internal void Type(string text)
            {
                Ui(form =>
                {
                    var input = Find<TextBox>(form, "txtChatInput");
                    input.Text = text;
                    // '\r' is the key character that Enter produces, so ChatInput handles the line
                    // as if Enter were pressed.
                    form.cbChatBox.ChatInput(input, new KeyPressEventArgs('\r'));
                    return 0;
                });
            }

            /// <summary>From now on every message box and the kick dialog is confirmed.</summary>
            internal void AnswerDialogs()
            {
                Ui(form =>
                {
                    // A Forms timer ticks on the UI thread, so every 100 ms it can click dialog
                    // buttons directly.
                    answers = new System.Windows.Forms.Timer { Interval = 100 };
                    answers.Tick += delegate
                    {
                        // The list is copied first because a click closes its dialog and changes
                        // OpenForms.
                        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                        {
                            // Only a button named btnOk or one with the kick text counts; dialogs
                            // without either stay open.
                            Button confirm = All(dialog).OfType<Button>().FirstOrDefault(b => b.Name == "btnOk" || b.Text == "강퇴");
                            if (confirm == null) continue;
                            Answered++;
                            confirm.PerformClick();
                        }
                    };
                    answers.Start();
                    return 0;
                });
            }

            /// <summary>
            /// Ends the window's message loop as the program's exit does, without asking, and puts
            /// back the settings a fresh start has.
            /// </summary>
            public void Dispose()
            {
                // Once the loop has ended, BeginInvoke throws InvalidOperationException, which is
                // ignored.
                if (thread.IsAlive)
                {
                    try
                    {
                        main.BeginInvoke(new Action(delegate
                        {
                            if (answers != null) answers.Dispose();
                            // ExitThread ends the message loop without closing the form, so no
                            // exit confirmation appears.
                            Application.ExitThread();
                        }));
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                Assert.True(thread.Join(15000));
                // Removes the temp settings directory before the saved path is restored.
                if (Directory.Exists(Path.GetDirectoryName(Config.FilePath)))
                    Directory.Delete(Path.GetDirectoryName(Config.FilePath), true);
                Config.FilePath = savedSettings;
                Config.Load();
                Config.IsTeacher = Config.IsSubTeacher = Config.UserClosing = false;
            }
        }
    }
}
