using System;
using System.Drawing;
using System.Windows.Forms;
using LansaLin.Screen;

namespace LansaLin
{
    /// <summary>
    /// The screen window of both sides. A teacher's is the capture frame: a tool strip above the
    /// shared area, which the grabber captures (screen area) or the frame shows (colour, image);
    /// for a window target it is the strip alone. Its whiteboard tools drive the grabber and a
    /// local WhiteBoard that shows the teacher the same strokes. A student's is the receiving
    /// screen, embedded in the main window or detached beside it (joined when it touches it).
    /// </summary>
    internal sealed class frmScreen : AntdUI.Window
    {
        private const int FrameEdge = 6, TitleHeight = 36;
        private static readonly string[] Tools = { "screenMouse", "tsbStylePen", "tsbStyleLine", "tsbStyleArrow",
            "tsbStyleOval", "tsbStyleRect", "tsbStyleText", "tsbStyleEraser" };
        private static readonly string[] ToolTips = { "마우스", "펜", "직선", "화살표", "원", "사각형", "글자", "지우개" };
        private static readonly Color[] Colors = { Color.Red, Color.Blue, Color.Black, Color.Green, Color.Yellow };
        private static readonly byte[] Sizes = { 2, 4, 6, 8 };

        private readonly frmMain main;
        private readonly Grabber grabber;
        private bool placing, released;

        // Teacher
        private CaptureFrameSurface surface;
        private PictureBox view;
        private ToolStrip strip;
        private ToolStripButton transmitButton, microphoneButton, recordButton;
        private WhiteBoard board;
        private WhiteboardOverlay overlay;
        private ScreenTargetStruct target;
        private string tool = "screenMouse";
        private Color penColor = Color.Red;
        private byte penSize = 4;
        private bool drawing;
        private Point lastPoint;
        private TextBox textInput;

        // Student
        private Panel viewport, header, vodRow;
        private FlowLayoutPanel receiverTools;
        private StudioReceiverDockButton dockButton;
        private PictureBox picture;
        private StudentReceivePlaceholder placeholder;
        private StudioScreenScrollbars scrollbars;
        private PortBitmap shown;
        private bool scaled, embedded, detached, joined, joinedLeft, fullScreen, fullScreenFromMain;
        private Rectangle boundsBeforeFullScreen;

        private frmScreen(frmMain main, Grabber grabber)
        {
            this.main = main;
            this.grabber = grabber;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Text = "LansaLin : Screen";
            if (grabber != null) BuildCaptureFrame();
            else BuildReceiver();
        }

        /// <summary>Opens the student's receiving screen, embedded in the main window.</summary>
        internal static frmScreen StartClient(frmMain main)
        {
            frmScreen screen = new frmScreen(main, null);
            main.EmbedStudentReceiver(screen, false);
            return screen;
        }

        /// <summary>Opens the teacher's capture frame on the target; null without a grabber.</summary>
        internal static frmScreen StartGrabbing(frmMain main, ScreenTargetStruct target)
        {
            Grabber grabber = ClientVar.myClient.GetGrabber();
            if (grabber == null) return null;
            frmScreen screen = new frmScreen(main, grabber);
            screen.SetTargetWindow(target);
            return screen;
        }

        internal static void ScreenRequestClose(ref frmScreen screen)
        {
            frmScreen closing = screen;
            screen = null;
            if (closing == null || closing.IsDisposed) return;
            closing.Close();
            closing.Dispose();
        }

        internal bool StudentReceiverDetached { get { return detached; } }
        internal bool StudentReceiverEmbedded { get { return embedded; } }
        internal ScreenTargetStruct PreviewTarget { get { return grabber == null ? null : grabber.PreviewTarget; } }

        #region Teacher: capture frame and whiteboard
        private void BuildCaptureFrame()
        {
            TopMost = true;
            Resizable = false;
            BackColor = StudioPalette.Surface;
            TransparencyKey = SCREEN_CONST.TRANSPARENCY_KEY;
            board = new WhiteBoard(null);
            view = new PictureBox { Name = "screenView", Dock = DockStyle.Fill, BackColor = SCREEN_CONST.TRANSPARENCY_KEY };
            view.MouseDown += ViewMouseDown;
            view.MouseMove += ViewMouseMove;
            view.MouseUp += ViewMouseUp;
            surface = new CaptureFrameSurface { Dock = DockStyle.Fill, Padding = new Padding(FrameEdge), BackColor = SCREEN_CONST.TRANSPARENCY_KEY };
            surface.Configure(this, () => target != null && !IsWindowTarget, CaptureMoved);
            surface.Controls.Add(view);
            Panel title = new Panel { Name = "captureTitleBar", Dock = DockStyle.Top, Height = TitleHeight, BackColor = StudioPalette.Surface };
            strip = new ToolStrip
            {
                Name = "captureToolStrip", Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden,
                Renderer = new ScreenToolbarRenderer(), BackColor = StudioPalette.Surface, ImageScalingSize = new Size(20, 20)
            };
            // A press on the strip's empty part moves the frame like a title bar.
            strip.MouseDown += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left && strip.GetItemAt(e.Location) == null) surface.BeginMove();
            };
            for (int i = 0; i < Tools.Length; i++)
            {
                string name = Tools[i];
                AddTool(name, ToolTips[i], StudioPalette.Text, delegate { SelectTool(name); });
            }
            strip.Items.Add(new ToolStripSeparator());
            AddTool("tsbUndo", "되돌리기", StudioPalette.Text, delegate { board.UndoWhiteBoard(); grabber.UndoMouseBoard(); RenderBoard(); });
            AddTool("tsbClear", "모두 지우기", StudioPalette.Text, delegate { ClearBoard(); });
            strip.Items.Add(new ToolStripSeparator());
            foreach (Color color in Colors)
            {
                Color picked = color;
                AddTool("tsbColor" + color.Name, color.Name, color, delegate { penColor = picked; CheckTools(); });
            }
            foreach (byte size in Sizes)
            {
                byte picked = size;
                AddTool("tsbSize" + size, size + "px", StudioPalette.Text, delegate { penSize = picked; CheckTools(); });
            }
            strip.Items.Add(new ToolStripSeparator());
            transmitButton = AddTool("tsbScreenSelect", Resource.String("start_screen_sharing"), StudioPalette.Text,
                delegate { main.myScreenOnAir = !main.myScreenOnAir; });
            microphoneButton = AddTool("captureMicrophoneOff", "마이크", StudioPalette.Text, delegate { main.ToggleStudioMicrophone(); });
            // The record button that ScreenToolbarIcons and ScreenToolbarRenderer draw: it asks the
            // server to start or stop saving the lecture, as the main window's tsbRecord does.
            recordButton = AddTool("tsbRecord", "녹화", StudioPalette.Text, delegate { main.RequestRecording(!recordButton.Checked); });
            AddTool("captureClose", Resource.String("quit_screen_sharing"), StudioPalette.Text, delegate { Close(); });
            title.Controls.Add(strip);
            Controls.Add(surface);
            Controls.Add(title);
            CheckTools();
            UpdateTransmissionButton(grabber.OnAir);
            UpdateMicrophoneButton(main.StudioMicrophoneOn);
        }

        private ToolStripButton AddTool(string name, string tip, Color color, EventHandler click)
        {
            ToolStripButton item = new ToolStripButton
            {
                Name = name, ToolTipText = tip, DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = ScreenToolbarIcons.Create(name, color)
            };
            item.Click += click;
            strip.Items.Add(item);
            return item;
        }

        private bool IsWindowTarget
        {
            get { return target.flag == SCREEN_TARGET_FLAG.WINDOW_AREA || target.flag == SCREEN_TARGET_FLAG.WINDOW_ONLY; }
        }

        /// <summary>
        /// A screen area is captured under the frame's see-through body; a colour or an image is
        /// shown in that body, whose window the grabber measures; a window is captured as it is,
        /// so the frame shrinks to its strip. A new target starts with an empty board.
        /// </summary>
        internal void SetTargetWindow(ScreenTargetStruct st)
        {
            if (target != null) ClearBoard();
            target = st;
            Image shownBefore = view.Image;
            view.Image = null;
            if (shownBefore != null) shownBefore.Dispose();
            Rectangle work = System.Windows.Forms.Screen.FromControl(main).WorkingArea;
            Size chrome = new Size(FrameEdge * 2, TitleHeight + FrameEdge * 2);
            placing = true;
            MinimumSize = Size.Empty;
            surface.Visible = !IsWindowTarget;
            foreach (ToolStripItem item in strip.Items)
                if (item.Name.StartsWith("tsbStyle") || item.Name.StartsWith("tsbColor") || item.Name.StartsWith("tsbSize")
                    || item.Name == "tsbUndo" || item.Name == "tsbClear")
                    item.Enabled = !IsWindowTarget;
            if (IsWindowTarget)
            {
                // Laid out across the working area first, the strip then gets the width its items take.
                Bounds = new Rectangle(work.Left, work.Top, work.Width, TitleHeight);
                strip.PerformLayout();
                int width = strip.Padding.Right + 8;
                foreach (ToolStripItem item in strip.Items) width = Math.Max(width, item.Bounds.Right + item.Margin.Right + strip.Padding.Right + 8);
                Bounds = new Rectangle(work.Left + (work.Width - width) / 2, work.Top, width, TitleHeight);
            }
            else if (st.flag == SCREEN_TARGET_FLAG.SCREEN_AREA)
            {
                Bounds = new Rectangle(st.region.X - FrameEdge, st.region.Y - TitleHeight - FrameEdge,
                    st.region.Width + chrome.Width, st.region.Height + chrome.Height);
            }
            else
            {
                // A picture keeps its proportions, shrunk to fit two thirds of the working area.
                Size want = st.image == null ? new Size(800, 600) : st.image.Size;
                double scale = Math.Min(1d, Math.Min(work.Width * 2 / 3d / want.Width, work.Height * 2 / 3d / want.Height));
                Size size = new Size((int)(want.Width * scale) + chrome.Width, (int)(want.Height * scale) + chrome.Height);
                Bounds = new Rectangle(work.Left + (work.Width - size.Width) / 2, work.Top + (work.Height - size.Height) / 2,
                    size.Width, size.Height);
            }
            if (!IsWindowTarget) surface.SetCaptureMinimum(chrome);
            if (!Visible) Show(main);
            placing = false;
            bool shownInFrame = st.flag == SCREEN_TARGET_FLAG.SINGLE_COLOR || st.flag == SCREEN_TARGET_FLAG.SINGLE_IMAGE;
            grabber.SetGrabbing(shownInFrame ? ScreenTargetStruct.ToWithHandle(st, view.Handle) : st);
            RenderBoard();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (grabber != null) CaptureMoved();
            else StickAfterMove();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (grabber != null) CaptureMoved();
        }

        /// <summary>Moving or sizing the frame over a screen area moves the captured region.</summary>
        private void CaptureMoved()
        {
            if (placing || target == null || IsWindowTarget || !IsHandleCreated) return;
            if (target.flag == SCREEN_TARGET_FLAG.SCREEN_AREA)
                grabber.UpdateScreenRegion(view.RectangleToScreen(view.ClientRectangle));
            RenderBoard();
        }

        private void SelectTool(string name)
        {
            CommitText();
            tool = name;
            CheckTools();
        }

        private void CheckTools()
        {
            foreach (ToolStripItem item in strip.Items)
            {
                ToolStripButton button = item as ToolStripButton;
                if (button == null) continue;
                if (Array.IndexOf(Tools, item.Name) >= 0) button.Checked = item.Name == tool;
                else if (item.Name.StartsWith("tsbColor")) button.Checked = item.Name == "tsbColor" + penColor.Name;
                else if (item.Name.StartsWith("tsbSize")) button.Checked = item.Name == "tsbSize" + penSize;
            }
            view.Cursor = tool == "screenMouse" ? Cursors.Default : tool == "tsbStyleText" ? Cursors.IBeam : Cursors.Cross;
        }

        private DrawStyleType DrawStyle
        {
            get
            {
                switch (tool)
                {
                    case "tsbStylePen":
                    case "tsbStyleEraser": return DrawStyleType.FOLLOW;
                    case "tsbStyleLine": return DrawStyleType.LINE;
                    case "tsbStyleArrow": return DrawStyleType.ARROW;
                    case "tsbStyleOval": return DrawStyleType.ELLIPSE;
                    case "tsbStyleRect": return DrawStyleType.RECT;
                    default: return DrawStyleType.NONE;
                }
            }
        }

        private void ViewMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || target == null) return;
            CommitText();
            if (tool == "tsbStyleText")
            {
                BeginText(e.Location);
                return;
            }
            if (DrawStyle == DrawStyleType.NONE) return;
            // The eraser is a freehand stroke in the transparency key, which WhiteBoard draws as
            // transparent pixels.
            bool eraser = tool == "tsbStyleEraser";
            Color color = eraser ? SCREEN_CONST.TRANSPARENCY_KEY : penColor;
            byte size = eraser ? (byte)(penSize * 4) : penSize;
            drawing = true;
            lastPoint = e.Location;
            board.MouseDown(e.Location, DrawStyle, size, color);
            grabber.MouseDown(e.Location, DrawStyle, size, color.ToArgb());
            RenderBoard();
        }

        private void ViewMouseMove(object sender, MouseEventArgs e)
        {
            if (target == null) return;
            // Moves go out without a button too: they carry the pointer the students see.
            grabber.MouseMove(e.Location);
            if (!drawing) return;
            lastPoint = e.Location;
            board.MouseMove(e.Location);
            RenderBoard();
        }

        private void ViewMouseUp(object sender, MouseEventArgs e)
        {
            if (!drawing) return;
            drawing = false;
            board.MouseUp(e.Location);
            grabber.MouseUp(e.Location);
            RenderBoard();
        }

        private byte TextSize { get { return (byte)(12 + penSize * 2); } }

        private void BeginText(Point location)
        {
            textInput = new TextBox
            {
                Location = location, Width = Math.Max(80, view.ClientSize.Width - location.X - 8),
                Font = new Font(DefaultUiFont.Regular.Name, TextSize), ForeColor = penColor, BorderStyle = BorderStyle.FixedSingle
            };
            textInput.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; CommitText(); }
                else if (e.KeyCode == Keys.Escape) { e.SuppressKeyPress = true; textInput.Text = string.Empty; CommitText(); }
            };
            textInput.LostFocus += delegate
            {
                if (IsHandleCreated && !IsDisposed) BeginInvoke((MethodInvoker)CommitText);
            };
            view.Controls.Add(textInput);
            textInput.Focus();
        }

        /// <summary>Writes the typed line on the board, for the students as for the teacher.</summary>
        private void CommitText()
        {
            TextBox input = textInput;
            textInput = null;
            if (input == null || input.IsDisposed) return;
            if (input.Text.Trim().Length > 0)
            {
                string font = input.Font.Name;
                board.AddTextLine(input.Text, font, TextSize, penColor, input.Location);
                grabber.AddTextLine(input.Text, font, TextSize, penColor.ToArgb(), input.Location);
            }
            input.Dispose();
            RenderBoard();
        }

        private void ClearBoard()
        {
            board.ClearWhiteBoard();
            grabber.ClearMouseBoard();
            RenderBoard();
        }

        /// <summary>
        /// Shows the teacher the board: over a screen area in the layered overlay, which the
        /// capture leaves out; in a colour or image frame drawn over its picture.
        /// </summary>
        private void RenderBoard()
        {
            if (target == null || IsWindowTarget || view.ClientSize.Width <= 0 || view.ClientSize.Height <= 0)
            {
                if (overlay != null) overlay.Hide();
                return;
            }
            using (PortBitmap layer = new PortBitmap(view.ClientSize.Width, view.ClientSize.Height, PortBitmap.PortPixelFormat.Format32bppArgb))
            {
                board.UpdateBitmap(layer, true);
                if (target.flag == SCREEN_TARGET_FLAG.SCREEN_AREA)
                {
                    if (board.IsEmpty)
                    {
                        if (overlay != null) overlay.Hide();
                        return;
                    }
                    if (overlay == null) overlay = new WhiteboardOverlay();
                    overlay.Present(this, layer.ToBitmap(), view.RectangleToScreen(view.ClientRectangle));
                    return;
                }
                Bitmap frame = new Bitmap(layer.Width, layer.Height);
                using (Graphics graphics = Graphics.FromImage(frame))
                {
                    graphics.Clear(target.image == null ? target.color : Color.White);
                    if (target.image != null) graphics.DrawImage(target.image, new Rectangle(Point.Empty, frame.Size));
                    graphics.DrawImageUnscaled(layer.ToBitmap(), 0, 0);
                }
                Image old = view.Image;
                view.Image = frame;
                if (old != null) old.Dispose();
            }
        }

        /// <summary>Finishes any text or stroke in progress and returns to the mouse tool.</summary>
        internal void WhiteboardEnd()
        {
            if (grabber == null) return;
            if (drawing) ViewMouseUp(view, new MouseEventArgs(MouseButtons.Left, 1, lastPoint.X, lastPoint.Y, 0));
            SelectTool("screenMouse");
        }

        internal void UpdateTransmissionButton(bool onAir)
        {
            if (transmitButton == null) return;
            transmitButton.Checked = onAir;
            transmitButton.ToolTipText = Resource.String(onAir ? "stop_screen_sharing" : "start_screen_sharing");
        }

        internal void UpdateMicrophoneButton(bool on)
        {
            if (microphoneButton == null) return;
            Image old = microphoneButton.Image;
            microphoneButton.Image = ScreenToolbarIcons.Create(on ? "captureMicrophoneOn" : "captureMicrophoneOff", StudioPalette.Text);
            microphoneButton.Checked = on;
            if (old != null) old.Dispose();
            // Called on every main timer tick, so the record button follows the lecture's state.
            bool recording = ClientVar.myClient != null && ClientVar.myClient.LectureInfo.RecorderSaving;
            if (recordButton.Checked != recording)
            {
                recordButton.Checked = recording;
                recordButton.Image = ScreenToolbarIcons.Create("tsbRecord", StudioPalette.Text, recording);
            }
        }
        #endregion

        #region Student: receiving screen
        private void BuildReceiver()
        {
            BackColor = Color.White;
            viewport = new Panel { Name = "screenViewport", Dock = DockStyle.Fill, BackColor = Color.White };
            header = new Panel { Name = "screenHeader", Dock = DockStyle.Top, Height = TitleHeight, BackColor = StudioPalette.TitleBar, Visible = false };
            header.MouseDown += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left) StudentReceiverWindowStyle.BeginTitleDrag(this);
            };
            receiverTools = new FlowLayoutPanel
            {
                Name = "screenReceiverTools", Dock = DockStyle.Right, AutoSize = true,
                WrapContents = false, Padding = new Padding(2), BackColor = StudioPalette.Surface
            };
            dockButton = new StudioReceiverDockButton { Name = "screenReceiverDock", Size = new Size(32, 28), BackColor = StudioPalette.Surface };
            dockButton.Click += delegate
            {
                if (detached) DockStudentReceiverToMain();
                else DetachStudentReceiver();
            };
            receiverTools.Controls.Add(dockButton);
            picture = new PictureBox { Name = "screenImage", Visible = false };
            placeholder = new StudentReceivePlaceholder { Dock = DockStyle.Fill };
            viewport.Controls.Add(placeholder);
            viewport.Controls.Add(picture);
            viewport.Controls.Add(header);
            scrollbars = new StudioScreenScrollbars(viewport, picture, header, () => scaled);
            new ReceiverVolumeOverlay(viewport, picture, placeholder, frmMain.ReadReceiveVolume, main.ApplyReceiveVolume, main.ToggleReceiveMute);
            vodRow = main.CreateDetachedVodControls();
            if (vodRow != null) Controls.Add(vodRow);
            SetStdScreenScaledMode(ClientUiSafety.ReadBooleanSetting("ScreenScaled", true));
        }

        /// <summary>Shows the latest frame and takes ownership of it; null shows the waiting page.</summary>
        internal void UpdateStudentScreen(PortBitmap image)
        {
            if (picture == null) return;
            PortBitmap old = shown;
            shown = image;
            picture.Image = image == null ? null : image.ToBitmap();
            picture.Visible = image != null;
            placeholder.Visible = image == null;
            if (old != null && old != image) old.Dispose();
        }

        /// <summary>Fits the frame to the window, or shows it at its own size with scrollbars.</summary>
        internal void SetStdScreenScaledMode(bool value)
        {
            if (picture == null) return;
            scaled = value;
            picture.Dock = value ? DockStyle.Fill : DockStyle.None;
            picture.SizeMode = value ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.AutoSize;
            scrollbars.Refresh();
        }

        /// <summary>
        /// The receiving screen lives in the main window's receiver pane; its tools go to the
        /// pane's tool row. The form itself stays hidden while embedded.
        /// </summary>
        internal void ShowEmbeddedStudentReceiver(Panel host, Panel tools)
        {
            embedded = true;
            detached = joined = false;
            header.Visible = false;
            Hide();
            viewport.Parent = host;
            viewport.BringToFront();
            receiverTools.Parent = tools;
            dockButton.Detached = false;
        }

        private void DetachStudentReceiver()
        {
            if (!embedded) return;
            int width = Math.Max(CaptureFrameSurface.MinimumCaptureSize.Width, viewport.Width);
            embedded = false;
            detached = true;
            main.HideStudentReceiverPane();
            main.FitStudioMainToDetachedChat();
            viewport.Parent = this;
            viewport.BringToFront();
            receiverTools.Parent = header;
            header.Visible = true;
            dockButton.Detached = true;
            if (vodRow != null)
            {
                vodRow.Visible = true;
                main.SetVodReceiverDetached(true);
            }
            Bounds = new Rectangle(main.Right, main.Top, width, main.Height);
            ModernTheme.ApplyReceiverExteriorBorder(this);
            if (!Visible) Show(main);
        }

        /// <summary>Puts a detached receiver back into the main window, on its nearer side.</summary>
        internal void DockStudentReceiverToMain()
        {
            if (!detached) return;
            if (fullScreen)
            {
                fullScreenFromMain = false;
                ToggleVodFullScreen();
            }
            bool onLeft = Left + Width / 2 < main.Left + main.Width / 2;
            if (vodRow != null)
            {
                vodRow.Visible = false;
                main.SetVodReceiverDetached(false);
            }
            main.EmbedStudentReceiver(this, onLeft);
        }

        /// <summary>
        /// A detached receiver moved to within 10 px of the main window's side joins it there and
        /// then follows it; moved further away it stands alone again.
        /// </summary>
        private void StickAfterMove()
        {
            if (placing || !detached || fullScreen || main.IsDisposed) return;
            bool right = Math.Abs(Left - main.Right) <= 10, left = Math.Abs(Right - main.Left) <= 10;
            if ((right || left) != joined || (joined && left != joinedLeft))
            {
                joined = right || left;
                joinedLeft = left;
                main.SetStudioReceiverJoined(joined, joinedLeft);
                StudentReceiverWindowStyle.Apply(this, joined);
            }
            StickToMainForm();
        }

        internal void StickToMainForm()
        {
            if (!detached || !joined || fullScreen) return;
            placing = true;
            Bounds = new Rectangle(joinedLeft ? main.Left - Width : main.Right, main.Top, Width, main.Height);
            placing = false;
        }

        /// <summary>Fills the screen with the receiver, or puts it back where it was.</summary>
        internal void ToggleVodFullScreen()
        {
            if (viewport == null) return;
            placing = true;
            if (!fullScreen)
            {
                fullScreenFromMain = embedded;
                DetachStudentReceiver();
                boundsBeforeFullScreen = Bounds;
                fullScreen = true;
                header.Visible = false;
                TopMost = true;
                Bounds = System.Windows.Forms.Screen.FromControl(this).Bounds;
            }
            else
            {
                fullScreen = false;
                TopMost = false;
                header.Visible = true;
                Bounds = boundsBeforeFullScreen;
            }
            placing = false;
            main.SetVodFullScreen(fullScreen);
            if (!fullScreen && fullScreenFromMain) DockStudentReceiverToMain();
        }
        #endregion

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return main.HandleVodPlaybackKey(ActiveControl, keyData) || base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Release();
        }

        /// <summary>
        /// Runs once, on closing or disposing: the grabber loses its target and the main window
        /// forgets this screen.
        /// </summary>
        private void Release()
        {
            if (released) return;
            released = true;
            if (grabber != null) grabber.SetGrabbing(null);
            main.ScreenClosed();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Release();
                if (overlay != null) overlay.Dispose();
                if (board != null) board.Dispose();
                if (view != null && view.Image != null) view.Image.Dispose();
                // Embedded parts live in the main window, outside this form's controls.
                if (viewport != null && viewport.Parent != this) viewport.Dispose();
                if (receiverTools != null && receiverTools.Parent != header) receiverTools.Dispose();
                Utils.SafeDispose(ref shown);
            }
            base.Dispose(disposing);
        }
    }
}
