/*
 * Drives a teacher copy and a student copy of the client end to end through a StandInServer, and
 * checks what the student's screen form receives. The Lecture fixture starts the server once for
 * every test in the class. It loads each client into its own AppDomain, so static state such as
 * ClientVar.myClient and Config is kept apart per client. Each Client proxy runs frmMain on its
 * own STA thread and moves every query or action onto that thread through Ui, reading private
 * members by reflection where the form exposes none. Tests act on the teacher and then poll the
 * student with WaitFor, because frames arrive asynchronously.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LectureServer;
using Xunit;

namespace LansaLin.Tests
{
    /// <summary>
    /// The screen jobs between a teacher and a student: each is the client program (frmMain from
    /// a join link) in its own application domain, against the stand-in lecture server.
    /// </summary>
    public class ScreenTests : IClassFixture<ScreenTests.Lecture>
    {
        /// <summary>
        /// xUnit shares this one fixture across every test in the class, so the chosen source and
        /// the board contents carry over from one test to the next.
        /// </summary>
        private readonly Lecture lecture;

        public ScreenTests(Lecture lecture)
        {
            this.lecture = lecture;
        }

        [Fact]
        public void ImageSharedByTeacherReachesStudentScreen()
        {
            // With a file given, SelectSource answers the file dialog that the menu handler opens
            // with MakePicture's path.
            lecture.Teacher.SelectSource("_image", MakePicture());
            WaitFor(() => lecture.Student.ShowsPicture(), "the picture on the student's screen");
            // The received frame must have the size of the teacher's capture window, which is read
            // on the teacher's own UI thread.
            WaitFor(() => lecture.Student.ReceivedSize() == lecture.Teacher.CaptureWindowSize(), "the picture at the capture window's size");
        }

        [Fact]
        public void ImageSharedAfterTheDesktopReplacesItOnStudentScreen()
        {
            // The desktop source is picked by the desktop window's handle, written as a decimal
            // number.
            lecture.Teacher.SelectSource(Win32Api.GetDesktopWindow().ToInt32().ToString(), null);
            WaitFor(() => lecture.Student.ReceivedSize() == lecture.Teacher.DesktopSize(), "the desktop on the student's screen");
            lecture.Teacher.SelectSource("_image", MakePicture());
            WaitFor(() => lecture.Student.ShowsPicture(), "the picture in place of the desktop");
            // Three more seconds pass before the second check, so a late desktop frame that
            // overwrote the picture would fail the test.
            Thread.Sleep(3000);
            Assert.True(lecture.Student.ShowsPicture());
        }

        [Fact]
        public void ProgramWindowPickedFromTheMenuReachesStudentScreen()
        {
            // ffplay shows the four-colour picture in a borderless window at the top-left corner,
            // with audio and logging off, under a title the source menu can be searched for.
            Process viewer = Process.Start(new ProcessStartInfo("ffplay",
                "-loglevel quiet -an -noborder -left 0 -top 0 -window_title LansaLinPicture " + MakePicture()) { UseShellExecute = false });
            try
            {
                string tag = null;
                // The menu is refilled on every poll because the window may not be listed yet; the
                // tag is captured from inside the condition.
                WaitFor(() => (tag = lecture.Teacher.SourceTag("LansaLinPicture")) != null, "the window in the source menu");
                lecture.Teacher.SelectSource(tag, null);
                WaitFor(() => lecture.Student.ShowsPicture(), "the window's picture on the student's screen");
            }
            finally
            {
                // Killed in finally so the viewer window is closed even when a wait times out.
                viewer.Kill();
                viewer.Dispose();
            }
        }

        [Fact]
        public void WhiteboardStrokeTextUndoAndClearReachStudent()
        {
            // InkIn returns -1 without a frame, so this first wait also requires that a frame has
            // arrived.
            lecture.Teacher.SelectSource("_blank", null);
            WaitFor(() => lecture.Student.InkIn(new Rectangle(20, 20, 400, 300)) == 0, "a white board");
            // A horizontal pen stroke at y 100 from x 40 to x 360; the checked area, x 150..199 by
            // y 95..104, sits on its middle.
            lecture.Teacher.Draw("tsbStylePen", new Point(40, 100), new Point(360, 100));
            WaitFor(() => lecture.Student.InkIn(new Rectangle(150, 95, 50, 10)) > 0, "the stroke");
            lecture.Teacher.Write(new Point(40, 200), "LansaLin");
            WaitFor(() => lecture.Student.InkIn(new Rectangle(40, 200, 200, 40)) > 0, "the text");
            // Undo must take away the text, the last action, while the earlier stroke stays.
            lecture.Teacher.Click("tsbUndo");
            WaitFor(() => lecture.Student.InkIn(new Rectangle(40, 200, 200, 40)) == 0, "the text undone");
            Assert.True(lecture.Student.InkIn(new Rectangle(150, 95, 50, 10)) > 0);
            lecture.Teacher.Click("tsbClear");
            // Clear must empty the same 400x300 area that was checked at the start.
            WaitFor(() => lecture.Student.InkIn(new Rectangle(20, 20, 400, 300)) == 0, "the board cleared");
        }

        [Fact]
        public void StudentDetachesDocksScalesAndSetsVolume()
        {
            lecture.Teacher.SelectSource("_blank", null);
            WaitFor(() => lecture.Student.Receiver() == "embedded", "the embedded receiver");
            // The main window's width with the receiver embedded; detaching must shrink it and
            // docking again must restore it exactly.
            int width = lecture.Student.MainWidth();
            lecture.Student.Click("screenReceiverDock");
            Assert.Equal("detached", lecture.Student.Receiver());
            Assert.True(lecture.Student.MainWidth() < width);
            lecture.Student.Click("studioForceReceiverDock");
            Assert.Equal("embedded", lecture.Student.Receiver());
            Assert.Equal(width, lecture.Student.MainWidth());
            // Without scaling, the received frame's size and the picture box's size must be equal.
            var sizes = lecture.Student.ScaledOff();
            Assert.Equal(sizes.Item1, sizes.Item2);
            // Click and SetVolume both return frmMain.ReadReceiveVolume(), so the mute button is
            // checked by reading back 0.
            Assert.Equal(30, lecture.Student.SetVolume(30));
            Assert.Equal(0, lecture.Student.Click("studentReceiveMute"));
        }

        [Fact]
        public void BitmapCommandSavesTheNextFrame()
        {
            // A new folder becomes the current directory, where the test expects "//bitmap" to
            // save exactly one .bmp file.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                lecture.Teacher.SelectSource(Win32Api.GetDesktopWindow().ToInt32().ToString(), null);
                // SendChat types the command into the teacher's chat input and sends it with
                // Enter.
                lecture.Teacher.SendChat("//bitmap");
                WaitFor(() => Directory.GetFiles(folder, "*.bmp").Length == 1, "the saved frame");
                // The file counts as soon as it exists, so the half-second wait gives its writing
                // time to end before Image.FromFile opens it.
                Thread.Sleep(500);
                // A frame saved from the desktop source must have the primary screen's size.
                using (Image saved = Image.FromFile(Directory.GetFiles(folder, "*.bmp")[0]))
                    Assert.Equal(lecture.Teacher.DesktopSize(), saved.Size);
            }
            finally
            {
                // The current directory is process-wide, so it is put back even when the test
                // fails.
                Environment.CurrentDirectory = previous;
            }
        }

        /// <summary>A 480x320 picture in four colours, one per quarter.</summary>
        private static string MakePicture()
        {
            // Each call writes a new PNG named by a GUID in the temp folder.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap picture = new Bitmap(480, 320))
            using (Graphics graphics = Graphics.FromImage(picture))
            {
                for (int i = 0; i < Quarters.Length; i++)
                    using (Brush brush = new SolidBrush(Quarters[i]))
                        graphics.FillRectangle(brush, i % 2 * 240, i / 2 * 160, 240, 160);
                picture.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// ShowsPicture samples the quarters in the same index order, so the two must stay in step.
        /// </summary>
        private static readonly Color[] Quarters = { Color.Red, Color.Lime, Color.Blue, Color.Yellow };

        /// <summary>
        /// Polls every 100 ms and throws a TimeoutException naming what it waited for once 20
        /// seconds have passed; the condition runs on the test thread and reaches a client only
        /// through its Ui calls.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 20000) throw new TimeoutException("waiting for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>The stand-in server with a teacher and a student joined by link.</summary>
        public sealed class Lecture : IDisposable
        {
            /// <summary>
            /// One server serves both clients, which reach it through the join link's logip and
            /// logport at RootPort.
            /// </summary>
            private readonly StandInServer server = new StandInServer(0, 0);
            /// <summary>
            /// The new domains take the test domain's setup, so they resolve assemblies from the
            /// same base directory.
            /// </summary>
            private readonly AppDomain teacherDomain = AppDomain.CreateDomain("teacher", null, AppDomain.CurrentDomain.SetupInformation);
            private readonly AppDomain studentDomain = AppDomain.CreateDomain("student", null, AppDomain.CurrentDomain.SetupInformation);
            internal readonly Client Teacher, Student;

            public Lecture()
            {
                // Start returns only after the client's Ready check passes, so the teacher is
                // fully logged in before the student joins.
                Teacher = Client.Start(teacherDomain, server.RootPort, "kim", USER_LEVEL_CODE.TEACHER);
                Student = Client.Start(studentDomain, server.RootPort, "lee", USER_LEVEL_CODE.STUDENT);
            }

            public void Dispose()
            {
                // The UI threads end before their domains are unloaded, and the server is disposed
                // last, after both clients are gone.
                Student.Stop();
                Teacher.Stop();
                AppDomain.Unload(studentDomain);
                AppDomain.Unload(teacherDomain);
                server.Dispose();
            }
        }

        /// <summary>One client program, driven on its own UI thread inside its own domain.</summary>
        public sealed class Client : MarshalByRefObject
        {
            /// <summary>
            /// Set on the client's UI thread inside Run; every other member reaches it only through
            /// Ui.
            /// </summary>
            private frmMain main;

            /// <summary>
            /// Returning null gives the proxy an unlimited lease, so the test domain can keep
            /// calling it for as long as the fixture lives.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }

            internal static Client Start(AppDomain domain, int rootPort, string id, USER_LEVEL_CODE level)
            {
                // Creates the Client inside the target domain and returns a proxy to it; every
                // later call crosses into that domain.
                Client client = (Client)domain.CreateInstanceAndUnwrap(typeof(Client).Assembly.FullName, typeof(Client).FullName);
                // The link carries the id as both id and nickname, the role as its numeric level,
                // and the server's port as logport.
                client.Run("lansalinv1://join?sitecode=demo&id=" + id + "&nickname=" + id + "&level=" + (int)level
                    + "&lectureid=7&logip=127.0.0.1&logport=" + rootPort);
                WaitFor(() => client.Ready(), id + "'s login");
                return client;
            }

            public void Stop()
            {
                // ExitThread ends the message loop that Run started, which closes that thread's
                // form.
                Ui(() => { Application.ExitThread(); return 0; });
            }

            public void Run(string link)
            {
                // The form's Shown event sets this, so Run returns once the window is up, or after
                // 60 seconds at most.
                ManualResetEvent shown = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    ModernTheme.Enable();
                    // StartupParameters is filled from the same link, as WebLaunch.Parse reads it.
                    main = new frmMain(new[] { link }) { StartupParameters = WebLaunch.Parse(link) };
                    main.Shown += delegate { shown.Set(); };
                    Application.Run(main);
                });
                // WinForms needs a single-threaded apartment; as a background thread it does not
                // keep the process alive.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                shown.WaitOne(60000);
            }

            private T Ui<T>(Func<T> action)
            {
                // Invoke runs the delegate synchronously on the form's UI thread and returns its
                // boxed result; an exception thrown there comes back to the caller.
                return (T)main.Invoke(action);
            }

            public bool Ready()
            {
                // The client object must exist and report IsReady, and a teacher must also have a
                // grabber.
                return Ui(() => ClientVar.myClient != null && ClientVar.myClient.IsReady
                    && (!Config.IsTeacher || ClientVar.myClient.GetGrabber() != null));
            }

            private frmScreen Screen
            {
                // The screen form sits in a private field of frmMain and is read by reflection on
                // every use; callers treat null as no screen form.
                get { return (frmScreen)typeof(frmMain).GetField("myScreenForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main); }
            }

            private T Find<T>(string name) where T : Control
            {
                // Searches the main window's control tree first, then the screen form's; with no
                // match anywhere, found[0] throws IndexOutOfRangeException.
                Control[] found = main.Controls.Find(name, true);
                if (found.Length == 0 && Screen != null) found = Screen.Controls.Find(name, true);
                return (T)found[0];
            }

            /// <summary>Picks a source as its menu item does; a file dialog is answered with the file.</summary>
            public int SelectSource(string tag, string file)
            {
                return Ui(() =>
                {
                    if (file != null)
                    {
                        // The menu handler opens the file dialog modally and does not return until
                        // it closes, so this timer, started first on the UI thread, ticks inside
                        // the dialog's message loop.
                        System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 1000 };
                        answer.Tick += delegate
                        {
                            // The timer ticks once a second until a modal form is open, and the
                            // last open modal form is taken as the dialog.
                            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal);
                            if (dialog == null) return;
                            // Disposing the timer stops it, so the dialog is answered only once.
                            answer.Dispose();
                            // The path goes into the first editable combo box and is accepted with
                            // the first button that is not Cancel.
                            All(dialog).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                            All(dialog).OfType<Button>().First(button => button.DialogResult != DialogResult.Cancel).PerformClick();
                        };
                        answer.Start();
                    }
                    // The handler is called directly with a new menu item that carries the tag as
                    // both its text and its Tag.
                    main.tsbWindowsItem_Click(new ToolStripMenuItem(tag) { Tag = tag }, EventArgs.Empty);
                    // The 0 only satisfies Ui's need for a result.
                    return 0;
                });
            }

            /// <summary>The tag of the screen source menu's item with the text, as its opening fills it; null when not listed.</summary>
            public string SourceTag(string text)
            {
                return Ui(() =>
                {
                    // Calling the private DropDownOpening handler fills the menu's items as
                    // opening the menu would.
                    typeof(frmMain).GetMethod("tsbScreenSelect_DropDownOpening", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(main, new object[] { null, EventArgs.Empty });
                    ToolStripSplitButton menu = (ToolStripSplitButton)typeof(frmMain)
                        .GetField("tsbScreenSelect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                    // Gives null when no item has exactly this text.
                    return menu.DropDownItems.Cast<ToolStripItem>().Where(item => item.Text == text).Select(item => (string)item.Tag).FirstOrDefault();
                });
            }

            private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
            {
                // Flattens the tree depth-first, listing each parent before its children.
                return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
            }

            /// <summary>The size of the frame window that a picture or whiteboard source is sent at.</summary>
            public Size CaptureWindowSize()
            {
                return Ui(() => View.Size);
            }

            public Size DesktopSize()
            {
                return Ui(() => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size);
            }

            /// <summary>Types a line into the chat input and presses Enter.</summary>
            public int SendChat(string text)
            {
                return Ui(() =>
                {
                    // txtChatInput is searched only inside cbChatBox.
                    Control input = main.cbChatBox.Controls.Find("txtChatInput", true)[0];
                    input.Text = text;
                    // Enter is raised as a carriage-return KeyPress through the protected
                    // OnKeyPress.
                    Raise(input, "OnKeyPress", new KeyPressEventArgs('\r'));
                    return 0;
                });
            }

            private Control View
            {
                // Throws when the screen form is null or contains no screenView.
                get { return Screen.Controls.Find("screenView", true)[0]; }
            }

            public int Click(string name)
            {
                return Ui(() =>
                {
                    // When the screen form has a captureToolStrip, the name is looked up only
                    // among its items; otherwise the named control's protected OnClick is invoked.
                    if (Screen != null && Screen.Controls.Find("captureToolStrip", true).Length > 0)
                        ((ToolStrip)Screen.Controls.Find("captureToolStrip", true)[0]).Items[name].PerformClick();
                    else
                        Find<Control>(name).GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(Find<Control>(name), new object[] { EventArgs.Empty });
                    // Returning the receive volume lets a caller see the effect of a volume or
                    // mute button.
                    return frmMain.ReadReceiveVolume();
                });
            }

            private static void Raise(Control control, string name, EventArgs args)
            {
                // The method is looked up on Control, so a control's own override is the one that
                // runs.
                typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
            }

            /// <summary>A stroke with the tool, as the mouse draws it on the frame.</summary>
            public int Draw(string tool, Point from, Point to)
            {
                // Click makes its own Ui call before the mouse events are sent.
                Click(tool);
                return Ui(() =>
                {
                    Raise(View, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
                    // Ten moves, evenly spaced by integer division: from 40,100 to 360,100, step 1
                    // is at x 72 and step 10 at x 360, where the mouse is released.
                    for (int step = 1; step <= 10; step++)
                        Raise(View, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0,
                            from.X + (to.X - from.X) * step / 10, from.Y + (to.Y - from.Y) * step / 10, 0));
                    Raise(View, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
                    return 0;
                });
            }

            public int Write(Point at, string text)
            {
                Click("tsbStyleText");
                return Ui(() =>
                {
                    Raise(View, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
                    // The mouse down must have placed exactly one TextBox in the view, or Single
                    // throws.
                    TextBox input = View.Controls.OfType<TextBox>().Single();
                    input.Text = text;
                    // Enter sent as KeyDown commits the text.
                    Raise(input, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                    return 0;
                });
            }

            private Bitmap Received
            {
                get
                {
                    // There is no frame when the screen form is missing, the picture box is
                    // hidden, or its image is not a Bitmap.
                    PictureBox picture = Screen == null ? null : Find<PictureBox>("screenImage");
                    return picture == null || !picture.Visible ? null : picture.Image as Bitmap;
                }
            }

            public Size ReceivedSize()
            {
                // Size.Empty means no frame.
                return Ui(() => Received == null ? Size.Empty : Received.Size);
            }

            /// <summary>Each quarter of the student's frame shows the picture's colour there.</summary>
            public bool ShowsPicture()
            {
                return Ui(() =>
                {
                    Bitmap image = Received;
                    if (image == null) return false;
                    for (int i = 0; i < Quarters.Length; i++)
                    {
                        // Reads the centre of each quarter; for 480x320, i = 0 is read at 120,80
                        // and i = 3 at 360,240, and the colour must match exactly.
                        Color pixel = image.GetPixel((i % 2 * 2 + 1) * image.Width / 4, (i / 2 * 2 + 1) * image.Height / 4);
                        if (pixel.ToArgb() != Quarters[i].ToArgb()) return false;
                    }
                    return true;
                });
            }

            /// <summary>Pixels of the student's frame in the area that are not white; -1 without a frame.</summary>
            public int InkIn(Rectangle area)
            {
                return Ui(() =>
                {
                    Bitmap image = Received;
                    if (image == null) return -1;
                    int ink = 0;
                    // GetPixel throws when the area reaches outside the frame, so the frame must
                    // cover the area.
                    for (int y = area.Top; y < area.Bottom; y++)
                        for (int x = area.Left; x < area.Right; x++)
                            if (image.GetPixel(x, y).ToArgb() != Color.White.ToArgb()) ink++;
                    return ink;
                });
            }

            public string Receiver()
            {
                // "detached" is tested before "embedded", and "other" is returned when neither
                // holds.
                return Ui(() => Screen == null ? "none" : Screen.StudentReceiverDetached ? "detached"
                    : Screen.StudentReceiverEmbedded ? "embedded" : "other");
            }

            public int MainWidth()
            {
                return Ui(() => main.Width);
            }

            /// <summary>
            /// Turns scaling off, then reads the received frame's size and the shown picture's size
            /// in the same UI turn, so a newer frame cannot arrive between the two.
            /// </summary>
            public Tuple<Size, Size> ScaledOff()
            {
                return Ui(() =>
                {
                    Screen.SetStdScreenScaledMode(false);
                    return Tuple.Create(Received == null ? Size.Empty : Received.Size, Find<PictureBox>("screenImage").Size);
                });
            }

            public int SetVolume(int value)
            {
                return Ui(() =>
                {
                    // ReadReceiveVolume must return the value the slider was set to.
                    Find<AntdUI.Slider>("studentReceiveVolume").Value = value;
                    return frmMain.ReadReceiveVolume();
                });
            }
        }
    }
}
