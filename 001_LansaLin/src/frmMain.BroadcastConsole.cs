/*
 * Builds the teacher's broadcast console page and keeps it and a floating compact broadcast window
 * in step with the broadcast state. BuildBroadcastPanel creates a heading and four cards on a
 * scrolling canvas: lecture title and notice, screen source preview, audio inspector, and transmit
 * dock. A scale-aware arrange routine positions them and reruns when the canvas is resized.
 * UpdateBroadcastConsoleState writes connection, toggle, broadcast and volume state into those
 * controls. Guard flags stop the CheckedChanged and ValueChanged events this raises from
 * re-running actions. The same state then goes to SyncCompactBroadcast, whose window sends its
 * actions back through the same handlers as the console buttons.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LansaLin
{
    internal partial class frmMain : AntdUI.Window
    {
        /// <summary>
        /// Draws a 1-pixel line along the owner's bottom edge on every paint, with a pen created
        /// and disposed each time; BuildConsoleToggle uses it to separate rows.
        /// </summary>
        private static void ConsoleDivider(Control owner)
        {
            owner.Paint += (sender, e) =>
            {
                using (Pen pen = new Pen(StudioPalette.Border))
                    e.Graphics.DrawLine(pen, 0, owner.Height - 1, owner.Width - 1, owner.Height - 1);
            };
        }

        /// <summary>
        /// Returns a flat-padded StudioCard with radius 4 on the surface colour; the four console
        /// sections are built from it.
        /// </summary>
        private static Panel ConsoleCard(string name)
        {
            return new StudioCard
            {
                Name = name,
                Radius = 4,
                Padding = Padding.Empty,
                BackColor = StudioPalette.Surface,
                BorderColor = StudioPalette.Border
            };
        }

        private Control BuildBroadcastPanel()
        {
            // The page has an empty title, and its own card is flattened (radius 0,
            // canvas-coloured border and background), so the four inner cards appear to sit
            // directly on the canvas.
            studioBroadcastPanel = new StudioMenuPage(String.Empty, true);
            studioBroadcastPanel.Padding = new Padding(24, 12, 24, 8);
            studioBroadcastPanel.BackColor = studioBroadcastPanel.Card.BackColor = StudioPalette.Canvas;
            studioBroadcastPanel.Card.Padding = Padding.Empty;
            studioBroadcastPanel.Card.Radius = 0;
            studioBroadcastPanel.Card.BorderColor = StudioPalette.Canvas;
            studioBroadcastPanel.Heading.Height = 28;
            studioBroadcastPanel.Heading.Font = ConsoleHeadingFont();
            // ApplyConsoleTypography gives controls tagged with this value the heading font
            // instead of the body font.
            studioBroadcastPanel.Heading.Tag = "studioConsoleHeading";
            // Right-docked inside the heading; UpdateBroadcastConsoleState later replaces its text
            // and colour from the ready flag.
            studioConsoleConnection = new StudioLabel
            {
                Name = "studioConsoleConnection", Text = "연결 대기", Dock = DockStyle.Right,
                Width = 90, TextAlign = ContentAlignment.MiddleRight,
                Font = ModernTheme.CreateUiFont(9.75F), ForeColor = StudioPalette.TextMuted
            };
            studioBroadcastPanel.Heading.Controls.Add(studioConsoleConnection);
            studioBroadcastPanel.Heading.Controls.Add(new Panel
            {
                Name = "studioConsoleHeadingDivider", Dock = DockStyle.Bottom, Height = 1,
                BackColor = StudioPalette.Border, TabStop = false
            });
            Panel canvas = studioBroadcastPanel.Body;
            canvas.BackColor = studioBroadcastPanel.Heading.BackColor = StudioPalette.Canvas;
            // Holds all four cards; arrange places it at the canvas scroll offset so it moves with
            // scrolling.
            Panel hero = new Panel { Name = "studioBroadcastCard", BackColor = StudioPalette.Canvas };
            Panel form = ConsoleCard("studioConsoleForm"), source = ConsoleCard("studioConsoleSource"),
                inspector = ConsoleCard("studioConsoleInspector"), dock = ConsoleCard("studioConsoleDock");
            hero.Controls.AddRange(new Control[]{form,source,inspector,dock});
            canvas.Controls.Add(hero);

            // The initial locations are placeholders; arrange overwrites them with scaled bounds.
            Control title = BuildConsoleLectureTitle(), notice = cbChatBox.CreateBroadcastNoticeEditor();
            title.Location = new Point(20, 48); notice.Location = new Point(20, 100);
            Panel screenSource = new Panel { Name = "studioConsoleScreenSource", BackColor = StudioPalette.Surface };
            studioConsolePreview = new PictureBox
            {
                Name = "studioConsolePreview", BackColor = StudioPalette.SurfaceRaised,
                SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.None,
                Padding = new Padding(1), TabStop = false
            };
            // An empty overlay that fills the preview; it only forwards clicks (see below).
            Label previewText = new StudioLabel
            {
                Text = String.Empty, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = StudioPalette.TextMuted
            };
            studioConsolePreview.Paint += (sender, e) =>
            {
                using (Pen pen = new Pen(StudioPalette.Border))
                    e.Graphics.DrawRectangle(pen, 0, 0, studioConsolePreview.Width - 1, studioConsolePreview.Height - 1);
            };
            studioConsolePreview.Controls.Add(previewText);
            SetStudioToolTip(studioConsolePreview, "공유 화면 미리보기");
            // The delegate returns the screen form's PreviewTarget, or null when no screen form
            // exists or it is disposed, so the preview is never pointed at a disposed form.
            studioSourcePreview = new ScreenSourcePreview(this, studioConsolePreview, delegate
            {
                return myScreenForm != null && !myScreenForm.IsDisposed ? myScreenForm.PreviewTarget : null;
            });
            studioConsolePreview.Disposed += delegate { studioSourcePreview.Dispose(); };
            // Clears the preview source on close, but only if no handler that ran earlier has
            // cancelled the close.
            FormClosing += delegate(object sender, FormClosingEventArgs args)
            {
                if (!args.Cancel) studioSourcePreview.SetSource(null);
            };
            Disposed += delegate { studioSourcePreview.Dispose(); };
            studioScreenSelection = CreateMutedLabel("선택된 화면 없음");
            studioScreenSelection.Dock = DockStyle.None;
            studioScreenSelection.BackColor = screenSource.BackColor;
            studioScreenSelection.TextAlign = ContentAlignment.MiddleLeft;
            studioScreenSelection.AutoEllipsis = true;
            StudioButton selectScreen = CreateStudioButton("화면소스선택", 180, "vod-chevron");
            selectScreen.Outlined = true; selectScreen.TrailingIcon = true;
            selectScreen.BackColor = StudioPalette.Surface; selectScreen.ForeColor = StudioPalette.Text;
            selectScreen.Name = "studioScreenSelect";
            // Opening the menu goes through ExecuteStudioAction, like the other console actions,
            // so they share one wrapper.
            selectScreen.Click += delegate { ExecuteStudioAction(delegate { OpenScreenSourceMenu(selectScreen, false); }, true); };
            studioConsolePreview.Cursor = previewText.Cursor = Cursors.Hand;
            studioConsolePreview.AccessibleName = "공유 화면 선택";
            // The preview and its overlay label both forward clicks through PerformClick, so all
            // three controls open the same source menu.
            studioConsolePreview.Click += delegate { selectScreen.PerformClick(); };
            previewText.Click += delegate { selectScreen.PerformClick(); };
            screenSource.Controls.AddRange(new Control[]{studioConsolePreview, selectScreen, studioScreenSelection});
            screenSource.SizeChanged += delegate
            {
                // Stacks the preview, the button and the caption. The button is 50 px tall when
                // the font is 13 pt or larger, otherwise 38. The preview takes the rest less 54,
                // with a floor of 88. Example: height 300 at 9.75 pt gives buttonH 38 and previewH
                // 208. The button then sits at y 220 and the caption at y 264.
                int width = Math.Max(1, screenSource.Width), buttonH = screenSource.Font.SizeInPoints >= 13 ? 50 : 38, previewH = Math.Max(88, screenSource.Height - buttonH - 54);
                studioConsolePreview.SetBounds(0,0,width,previewH); selectScreen.SetBounds(0,previewH+12,width,buttonH); studioScreenSelection.SetBounds(0,previewH+buttonH+18,width,28);
            };

            form.Controls.AddRange(new Control[]{title,notice});
            source.Controls.AddRange(new Control[]{screenSource});

            // These fixed positions only hold until the first arrange call replaces them.
            StudioLabel audioLabel = new StudioLabel { Text = "오디오 입력 장치", TextAlign = ContentAlignment.MiddleLeft, Location = new Point(0, 56), Height = 24 };
            StudioButton selectMicrophone = CreateStudioButton("마이크 선택", 180, "vod-chevron");
            // Kept in a field so SyncCompactBroadcast can pass its Text to the compact window as
            // the current device name.
            studioMicrophoneSelector = selectMicrophone;
            selectMicrophone.Name = "studioMicrophoneSelect";
            selectMicrophone.Outlined = true; selectMicrophone.TrailingIcon = true;
            selectMicrophone.BackColor = StudioPalette.Surface;
            selectMicrophone.SetBounds(0, 88, 260, 38);
            selectMicrophone.Click += delegate { ExecuteStudioAction(delegate { OpenAudioSourceMenu(selectMicrophone); }, false); };
            // The switch built by BuildConsoleToggle clicks this button when the user flips it, so
            // both paths run ToggleStudioMicrophone.
            modernMicrophoneButton = CreateStudioButton("마이크 꺼짐", 208); modernMicrophoneButton.AccessibleName = "마이크 켜기 / 끄기";
            modernMicrophoneButton.Click += delegate { ToggleStudioMicrophone(); };
            Control microphone = BuildConsoleToggle(modernMicrophoneButton, out studioConsoleMicrophone);
            microphone.Top = 116; microphone.Height = 58;
            // The transmit slider reads its start value from AudioGain.TransmitPercent and writes
            // each change straight back to it.
            Control transmitVolume = BuildConsoleVolume("송출 음량", AudioGain.TransmitPercent, delegate(int value) { AudioGain.TransmitPercent = value; }, out studioConsoleTransmitVolume);
            transmitVolume.Top = 180; transmitVolume.Height = 56;
            // The receive volume starts from the "volume" config key and falls back to 50 when the
            // stored text is not an integer.
            int savedVolume; if (!int.TryParse(Config.Get("volume", "50"), out savedVolume)) savedVolume = 50;
            Control receiveVolume = BuildConsoleVolume("수신 음량", savedVolume, ApplyReceiveVolume, out studioConsoleReceiveVolume);
            receiveVolume.Top = 244; receiveVolume.Height = 56;

            modernScreenButton = CreateStudioButton("화면전송 꺼짐", 208); modernScreenButton.AccessibleName = "화면전송 켜기 / 끄기";
            modernScreenButton.Click += delegate { ExecuteStudioAction(delegate { ToggleModernScreenShare(modernScreenButton); UpdateModernControlState(); }, true); };
            // No divider on this row, because the dock draws its own vertical rules instead.
            Control screen = BuildConsoleToggle(modernScreenButton, out studioConsoleScreen, false);
            screen.Top = 28;
            modernTransmitButton = CreateStudioButton("전송 시작", 260, "vod-play");
            modernTransmitButton.Name = "studioTransmitButton";
            modernTransmitButton.SetActive(true, StudioPalette.Accent);
            // The heading tag keeps the heading font on this button when ApplyConsoleTypography
            // walks the tree.
            modernTransmitButton.Tag = "studioConsoleHeading";
            modernTransmitButton.Font = ConsoleHeadingFont();
            // Runs the existing on-air click handler and then refreshes the console controls from
            // the result.
            modernTransmitButton.Click += delegate { ExecuteStudioAction(delegate { tbsOnAir_Click(modernTransmitButton, EventArgs.Empty); UpdateModernControlState(); }, true); };
            studioConsoleBroadcastState = CreateMutedLabel("방송 준비 중");
            studioConsoleBroadcastState.Dock = DockStyle.None;
            studioConsoleBroadcastState.SetBounds(0, 484, 260, 28);
            studioConsoleBroadcastState.TextAlign = ContentAlignment.MiddleCenter;
            studioCaptureStatus = CreateMutedLabel(String.Empty);
            studioCaptureStatus.Dock = DockStyle.None;
            studioCaptureStatus.SetBounds(0, 516, 260, 24);

            inspector.Controls.AddRange(new Control[]{audioLabel,selectMicrophone,microphone,transmitVolume,receiveVolume});
            // Two 1-pixel vertical rules, placed by arrange at 29% and 64% of the width, split the
            // dock into three columns.
            Panel leftDockRule = new Panel { BackColor = StudioPalette.Border };
            Panel rightDockRule = new Panel { BackColor = StudioPalette.Border };
            dock.Controls.AddRange(new Control[]{leftDockRule,rightDockRule});
            dock.Controls.AddRange(new Control[]{screen, modernTransmitButton, studioConsoleBroadcastState, studioCaptureStatus});

            // Re-entrancy guard: SetBounds and AutoScrollMinSize changes can resize the canvas,
            // for example when scroll bars appear, and call arrange again. Nested calls return at
            // once, and the finally block resets the flag even if a SetBounds call throws.
            bool arranging = false;
            Action arrange = delegate
            {
                if (arranging) return;
                arranging = true;
                try
                {
                    // Width has a floor of 620, below which the canvas scrolls. Scale is client
                    // height over the 792-px design height, clamped to 0.69–1.2. Example: a height
                    // of 600 gives 592/792 ≈ 0.747, so s(404) = 302. A height of 1000 gives about
                    // 1.25, which is clamped to 1.2.
                    int workspace = Math.Max(620, canvas.ClientSize.Width - 1);
                    double scale = Math.Max(0.69, Math.Min(1.2, (canvas.ClientSize.Height - 8) / 792d));
                    Func<int, int> s = delegate(int value) { return (int)Math.Round(value * scale); };
                    // The left card takes 46% of the width after a 20-px gutter, using integer
                    // arithmetic. Example: workspace 1000 gives left 450, so the inspector starts
                    // at 470 and is 530 wide.
                    int left = ((workspace - 20) * 46) / 100;
                    // AutoScrollPosition is zero or negative, so the hero shifts by the current
                    // scroll offset and keeps the scaled 792 design height.
                    hero.SetBounds(canvas.AutoScrollPosition.X, canvas.AutoScrollPosition.Y, workspace, s(792));
                    form.SetBounds(0, 0, workspace, s(220));
                    source.SetBounds(0, s(240), left, s(404));
                    inspector.SetBounds(left + 20, s(240), workspace - left - 20, s(404));
                    dock.SetBounds(0, s(662), workspace, s(130));
                    // The Math.Max floors keep the title and notice usable when the scale drops to
                    // its minimum.
                    title.SetBounds(24, s(24), workspace - 48, Math.Max(38, s(48)));
                    notice.SetBounds(24, s(94), workspace - 48, Math.Max(56, s(68)));
                    screenSource.SetBounds(24, s(24), source.Width - 48, source.Height - s(48));
                    audioLabel.SetBounds(24, s(24), inspector.Width - 48, Math.Max(24, s(28)));
                    // Each inspector row starts at the later of the previous row's Bottom plus a
                    // gap or its scaled design position, so rows whose floors enlarge them cannot
                    // overlap.
                    selectMicrophone.SetBounds(24, Math.Max(audioLabel.Bottom + 6, s(56)), inspector.Width - 48, Math.Max(38, s(50)));
                    microphone.SetBounds(24, Math.Max(selectMicrophone.Bottom + 12, s(126)), inspector.Width - 48, Math.Max(44, s(68)));
                    transmitVolume.SetBounds(24, Math.Max(microphone.Bottom + 16, s(218)), inspector.Width - 48, Math.Max(36, s(48)));
                    receiveVolume.SetBounds(24, Math.Max(transmitVolume.Bottom + 8, s(282)), inspector.Width - 48, Math.Max(36, s(48)));
                    // Dock columns: the screen toggle sits left of 29%, the status labels sit
                    // between the rules, and the transmit button is right-aligned at 26% of the
                    // width, capped at 282. Example: workspace 1000 gives rules at 290 and 640,
                    // and a 260-wide button at x 716.
                    int screenX = (workspace * 29) / 100, transmitX = (workspace * 64) / 100;
                    leftDockRule.SetBounds(screenX, s(56), 1, Math.Max(30, s(48))); rightDockRule.SetBounds(transmitX, s(56), 1, Math.Max(30, s(48)));
                    screen.SetBounds(24, s(60), screenX - 48, Math.Max(38, s(50))); int transmitW = Math.Min(282, (workspace * 26) / 100);
                    modernTransmitButton.SetBounds(workspace - transmitW - 24, s(50), transmitW, Math.Max(44, s(60)));
                    studioConsoleBroadcastState.SetBounds(screenX + 16, s(60), transmitX - screenX - 32, Math.Max(32, s(40)));
                    studioCaptureStatus.SetBounds(screenX + 16, s(102), transmitX - screenX - 32, 18);
                    // The canvas scrolls once its client area is smaller than the workspace width
                    // or the scaled hero height.
                    canvas.AutoScrollMinSize = new Size(workspace, hero.Height);
                }
                finally { arranging = false; }
            };
            // Coalesces resize bursts. Before a handle exists, BeginInvoke cannot be used, so
            // arrange runs at once. After that, only one posted arrange and PerformLayout is
            // pending at a time, and the canvas is checked again for disposal when that call runs.
            bool layoutPending = false;
            canvas.ClientSizeChanged += delegate
            {
                if (!canvas.IsHandleCreated) { arrange(); return; }
                if (layoutPending || canvas.IsDisposed) return;
                layoutPending = true;
                canvas.BeginInvoke(new MethodInvoker(delegate
                {
                    layoutPending = false;
                    if (canvas.IsDisposed) return;
                    arrange();
                    canvas.PerformLayout();
                }));
            };
            // Runs once the whole control tree exists, because it recurses only over controls
            // already added; the first arrange follows.
            ApplyConsoleTypography(studioBroadcastPanel);
            arrange();
            return studioBroadcastPanel;
        }

        /// <summary>
        /// Points the shared-screen preview at the given screen target.
        /// </summary>
        private void UpdateConsolePreview(LansaLin.Screen.ScreenTargetStruct target)
        {
            studioSourcePreview.SetSource(target);
        }

        /// <summary>
        /// Walks the tree recursively. Controls not tagged as headings are retagged
        /// "studioConsoleText" and get the 9.75-pt body font, overwriting any previous Tag.
        /// Heading-tagged controls get the heading font. Labels switch to native text and buttons
        /// to console style, with accent-outlined buttons such as the title save button using the
        /// heading font.
        /// </summary>
        private static void ApplyConsoleTypography(Control owner)
        {
            if (owner.Tag as string != "studioConsoleHeading")
            {
                owner.Tag = "studioConsoleText";
                owner.Font = ModernTheme.CreateUiFont(9.75F);
            }
            else
                owner.Font = ConsoleHeadingFont();
            StudioLabel label = owner as StudioLabel;
            if (label != null) label.NativeText = true;
            StudioButton button = owner as StudioButton;
            if (button != null)
            {
                button.ConsoleStyle = true;
                if (button.AccentOutline) button.Font = ConsoleHeadingFont();
            }
            // Matched by text, so the two volume captions passed to BuildConsoleVolume get the
            // heading font; renaming a caption there needs the same change here.
            if (owner.Text == "송출 음량" || owner.Text == "수신 음량") owner.Font = ConsoleHeadingFont();
            foreach (Control child in owner.Controls) ApplyConsoleTypography(child);
        }

        /// <summary>
        /// Builds the lecture title row: a caption, a bordered surface holding a borderless input,
        /// and an outlined save button. Both the button and Enter call ApplyBroadcastLectureTitle.
        /// </summary>
        private Control BuildConsoleLectureTitle()
        {
            Panel card = new Panel { Name = "studioLectureTitleCard", Height = 56 };
            Label label = new StudioLabel
            {
                Text = "강의 제목", Location = new Point(0, 4), Size = new Size(120, 48),
                TextAlign = ContentAlignment.MiddleLeft
            };
            Panel surface = new Panel
            {
                Location = new Point(128, 0), Size = new Size(400, 48), Padding = new Padding(8),
                BackColor = StudioPalette.Surface
            };
            surface.Paint += delegate(object sender, PaintEventArgs e)
            {
                using (Pen pen = new Pen(StudioPalette.Border)) e.Graphics.DrawRectangle(pen, 0, 0, surface.Width - 1, surface.Height - 1);
            };
            // Titles are limited to 128 characters.
            studioLectureTitleInput = new NativeChatInput
            {
                Name = "studioLectureTitleInput", MaxLength = 128,
                PlaceholderText = "강사 이름으로 자동 설정", AccessibleName = "강의 제목",
                BorderStyle = BorderStyle.None, Font = ModernTheme.CreateUiFont(9.75F),
                BackColor = surface.BackColor, ForeColor = StudioPalette.Text
            };
            surface.Controls.Add(studioLectureTitleInput);
            // Recentres the single-line input when the surface resizes or the font changes, for
            // instance when ApplyConsoleTypography later replaces it.
            surface.SizeChanged += delegate { NativeInputLayout.CenterSingleLine(studioLectureTitleInput, surface); };
            studioLectureTitleInput.FontChanged += delegate { NativeInputLayout.CenterSingleLine(studioLectureTitleInput, surface); };
            // Clicks on the surface padding around the input move focus into it.
            surface.MouseDown += delegate { studioLectureTitleInput.Focus(); };
            StudioButton save = CreateStudioButton("저장", 64);
            save.Name = "studioApplyLectureTitle"; save.Outlined = true; save.AccentOutline = true;
            save.BackColor = StudioPalette.Surface; save.ForeColor = StudioPalette.Accent;
            save.AccessibleName = "강의 제목 저장";
            save.Click += delegate { ApplyBroadcastLectureTitle(); };
            studioLectureTitleInput.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                // Enter is ignored while an IME composition is open, so confirming a composition
                // does not save. SuppressKeyPress keeps the key from reaching the input.
                if (e.KeyCode != Keys.Return || studioLectureTitleInput.IsImeComposing) return;
                e.SuppressKeyPress = true; ApplyBroadcastLectureTitle();
            };
            card.Controls.AddRange(new Control[] { label, surface, save });
            // The save button is 88 wide, placed 184 from the right edge, leaving 96 px free
            // beside it. The input surface stretches from x 128 to 8 px before the button, with a
            // minimum width of 1.
            card.SizeChanged += delegate
            {
                label.SetBounds(0, 0, 120, card.Height);
                save.SetBounds(card.Width - 184, 0, 88, card.Height);
                surface.Height = card.Height;
                surface.Width = Math.Max(1, save.Left - surface.Left - 8);
            };
            return card;
        }

        /// <summary>
        /// Pairs an action button with a switch. Flipping the switch clicks the button unless
        /// studioUpdatingConsoleToggles is set, so programmatic updates of Checked do not run the
        /// action again.
        /// </summary>
        private Control BuildConsoleToggle(StudioButton action, out AntdUI.Switch toggle, bool divider = true)
        {
            Panel row = new Panel { Height = 64 };
            AntdUI.Switch control = new AntdUI.Switch
            {
                Size = new Size(50, 28), Fill = StudioPalette.Accent, WaveSize = 0,
                AccessibleName = action.AccessibleName
            };
            toggle = control;
            action.TextAlign = ContentAlignment.MiddleLeft;
            action.BackColor = StudioPalette.Surface;
            control.CheckedChanged += delegate { if (!studioUpdatingConsoleToggles) action.PerformClick(); };
            row.Controls.AddRange(new Control[]{action,control});
            row.SizeChanged += delegate
            {
                // The button fills all but the right 64 px of the row; the switch is vertically
                // centred 52 px from the right edge.
                action.SetBounds(0,4,Math.Max(1,row.Width-64),Math.Max(30,row.Height-8));
                control.Location = new Point(Math.Max(0,row.Width-52),(row.Height-control.Height)/2);
            };
            if (divider) ConsoleDivider(row);
            return row;
        }

        /// <summary>
        /// Builds a volume row with a caption, a 0–100 slider and a percent readout. The readout
        /// always follows the slider. The apply callback is skipped while
        /// studioUpdatingConsoleVolumes is set, so syncs from state are not written back.
        /// Out-of-range initial values are clamped.
        /// </summary>
        private Control BuildConsoleVolume(string caption, int initial, Action<int> apply, out AntdUI.Slider slider)
        {
            Panel row = new Panel { Height = 40 };
            Label label = new StudioLabel
            {
                Text = caption, Dock = DockStyle.Left, Width = StudioChatMinimumWidth,
                TextAlign = ContentAlignment.MiddleLeft
            };
            Label value = new StudioLabel
            {
                Dock = DockStyle.Right, Width = 48, TextAlign = ContentAlignment.MiddleRight
            };
            AntdUI.Slider control = new AntdUI.Slider
            {
                Name = caption.StartsWith("수신") ? "receiveVolume" : "transmitVolume",
                AccessibleName = caption, Dock = DockStyle.Fill, MinValue = 0, MaxValue = 100,
                Value = Math.Max(0, Math.Min(100, initial)), Fill = StudioPalette.Accent,
                TrackColor = StudioPalette.Border, LineSize = 4, DotSize = 14, DotSizeActive = 16
            };
            slider = control;
            value.Text = control.Value + "%";
            control.ValueChanged += delegate { value.Text = control.Value + "%"; if (!studioUpdatingConsoleVolumes) apply(control.Value); };
            // WinForms docks controls in reverse order of addition, so adding the Fill slider
            // first lets the left and right labels claim their widths before the slider takes the
            // rest.
            row.Controls.Add(control); row.Controls.Add(value); row.Controls.Add(label);
            return row;
        }

        /// <summary>
        /// Pushes broadcast state into the console. The toggle and volume updates run inside guard
        /// flags, reset in finally blocks, so they do not trigger their handlers. The same state is
        /// then forwarded to the compact window.
        /// </summary>
        private void UpdateBroadcastConsoleState(bool ready, bool microphone, bool screen, bool transmitting)
        {
            studioUpdatingConsoleToggles = true;
            try { studioConsoleMicrophone.Checked = microphone; studioConsoleScreen.Checked = screen; }
            finally { studioUpdatingConsoleToggles = false; }
            studioConsoleConnection.Text = ready ? "● 연결됨" : "연결 대기";
            studioConsoleConnection.ForeColor = ready ? StudioPalette.Danger : StudioPalette.TextMuted;
            studioConsoleBroadcastState.Text = transmitting ? "● 방송 전송 중" : "● 방송 준비 중";
            studioConsoleBroadcastState.ForeColor = transmitting ? StudioPalette.Success : StudioPalette.TextMuted;
            // The footer count, when present, copies the status-bar user count text.
            if (studioConsoleFooterCount != null) studioConsoleFooterCount.Text = "참여 인원  " + tslUserCount.Text;
            studioUpdatingConsoleVolumes = true;
            try
            {
                studioConsoleTransmitVolume.Value = Math.Max(0, Math.Min(100, AudioGain.TransmitPercent));
                int savedVolume;
                // The receive slider is only updated when the stored volume parses; otherwise it
                // keeps its current value.
                if (int.TryParse(Config.Get("volume", "50"), out savedVolume))
                    studioConsoleReceiveVolume.Value = Math.Max(0, Math.Min(100, savedVolume));
            }
            finally { studioUpdatingConsoleVolumes = false; }
            SyncCompactBroadcast(ready, microphone, screen, transmitting);
        }

        /// <summary>
        /// Caches the four flags for UpdateCompactBroadcastVisibility, lets that method show, hide
        /// or create the window, then pushes the current values to it if it exists.
        /// </summary>
        private void SyncCompactBroadcast(bool ready, bool microphone, bool screen, bool transmitting)
        {
            compactReady = ready;
            compactMicrophone = microphone;
            compactScreen = screen;
            compactTransmitting = transmitting;
            UpdateCompactBroadcastVisibility();
            if (compactBroadcast == null || compactBroadcast.IsDisposed) return;
            compactBroadcast.Sync(ready, microphone, screen, transmitting, AudioGain.TransmitPercent,
                ReadReceiveVolume(), studioMicrophoneSelector.Text, studioScreenSelection.Text,
                studioCaptureStatus.Text);
        }

        /// <summary>
        /// The compact window is wanted only while ready, in teacher mode, not in VOD mode, not
        /// shutting down, and with the form alive and visible. On top of that, the main console
        /// must be unable to show the broadcast controls: minimized, main content hidden, canvas
        /// narrower than 620, or a scroll bar visible.
        /// </summary>
        private void UpdateCompactBroadcastVisibility()
        {
            if (studioBroadcastPanel == null || studioMainContent == null) return;
            Panel canvas = studioBroadcastPanel.Body;
            bool mainHidesBroadcast = WindowState == FormWindowState.Minimized ||
                !studioMainContent.Visible || canvas.ClientSize.Width < 620 ||
                    canvas.VerticalScroll.Visible || canvas.HorizontalScroll.Visible;
            bool visible = (compactReady && Config.IsTeacher &&
                !Config.VodMode && !studioShutdownStarted && !IsDisposed && !Disposing &&
                Visible) && mainHidesBroadcast;
            if (!visible)
            {
                // Leaving the visible state clears the dismissal, so a window the user closed
                // appears again the next time the conditions hold.
                compactDismissed = false;
                if (compactBroadcast != null && !compactBroadcast.IsDisposed)
                    compactBroadcast.Hide();
                return;
            }
            if (compactDismissed) return;
            // Created lazily. Its callbacks mirror the console buttons through the same handlers
            // and wrappers, and the last callback restores and activates the main window.
            if (compactBroadcast == null || compactBroadcast.IsDisposed)
            {
                compactBroadcast = new CompactBroadcastWindow(
                    delegate(Control owner) { ExecuteStudioAction(delegate { OpenScreenSourceMenu(owner, false); }, true); },
                    delegate(Control owner) { ExecuteStudioAction(delegate { OpenAudioSourceMenu(owner); }, false); },
                    ToggleStudioMicrophone,
                    delegate(Control owner)
                    {
                        ExecuteStudioAction(delegate
                        {
                            ToggleModernScreenShare(owner);
                            UpdateModernControlState();
                        }, true);
                    },
                    delegate
                    {
                        ExecuteStudioAction(delegate
                        {
                            tbsOnAir_Click(this, EventArgs.Empty);
                            UpdateModernControlState();
                        }, true);
                    },
                    delegate(int value) { AudioGain.TransmitPercent = value; },
                    ApplyReceiveVolume,
                    delegate
                    {
                        WindowState = FormWindowState.Normal;
                        Show();
                        Activate();
                    });
                compactBroadcast.Dismissed += delegate { compactDismissed = true; };
                // Centres the window on the restore bounds when minimized, on the canvas when the
                // main content is shown, or else on the form client area. It is then clamped into
                // that screen's working area. Example: a 1200×800 source at the origin and a
                // 400×300 window give x 400 and y 250.
                Rectangle source = WindowState == FormWindowState.Minimized
                    ? RestoreBounds
                    : studioMainContent.Visible
                    ? canvas.RectangleToScreen(canvas.ClientRectangle)
                    : RectangleToScreen(ClientRectangle);
                Rectangle work = System.Windows.Forms.Screen.FromRectangle(source).WorkingArea;
                int x = source.Left + Math.Max(0, (source.Width - compactBroadcast.Width) / 2);
                int y = source.Top + Math.Max(0, (source.Height - compactBroadcast.Height) / 2);
                compactBroadcast.Location = new Point(Math.Max(work.Left, Math.Min(x, work.Right - compactBroadcast.Width)),
                    Math.Max(work.Top, Math.Min(y, work.Bottom - compactBroadcast.Height)));
                // Matches the main form's opacity at creation time.
                compactBroadcast.Opacity = Opacity;
                Disposed += delegate { DisposeCompactBroadcast(); };
            }
            compactBroadcast.Sync(compactReady, compactMicrophone, compactScreen, compactTransmitting,
                AudioGain.TransmitPercent, ReadReceiveVolume(), studioMicrophoneSelector.Text,
                studioScreenSelection.Text, studioCaptureStatus.Text);
            // Syncs the values before showing the window, so it never appears with stale state.
            if (!compactBroadcast.Visible) compactBroadcast.Show();
        }

        /// <summary>
        /// Nulls the field after disposal so the next visibility check creates a fresh window.
        /// </summary>
        private void DisposeCompactBroadcast()
        {
            if (compactBroadcast != null && !compactBroadcast.IsDisposed)
                compactBroadcast.Dispose();
            compactBroadcast = null;
        }

        /// <summary>
        /// Stores the flag, then re-arranges the chat panel, updates its toggle, and highlights the
        /// chat rail item when one exists.
        /// </summary>
        private void SetStudioChatVisible(bool visible)
        {
            studioChatVisible = visible;
            ArrangeStudioChatPanel();
            UpdateStudioChatToggle();
            if (studioChatNav != null) SetStudioRailActive(studioChatNav, visible);
        }
    }
}
