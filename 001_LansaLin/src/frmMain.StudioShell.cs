/*
 * Builds the main studio window's custom chrome on an AntdUI window and keeps it in sync with
 * client state. The result is a borderless, resizable form whose root holds a title bar, a left
 * icon rail, a chat sidebar with a splitter, the main receiver content, a status bar and VOD
 * controls. InitializeModernControls replaces the designer controls, runs the build, and wires
 * paint, resize, show and timer handlers. The build creates shared fields such as studioToolTip,
 * studioLectureTitle and studioArrangeTitleBar; the update methods null-check these, so they do
 * nothing before the build has run. Preferences, account and menu popups are tracked in fields or
 * the components container, so a repeat request reuses an open window and closing clears the
 * field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


using AntdUI;

using System.Diagnostics.Eventing.Reader;

using System.Net.WebSockets;
using System.Media;
using LansaLin;

using Panel = System.Windows.Forms.Panel;
using Label = System.Windows.Forms.Label;

namespace LansaLin
{
    internal partial class frmMain : AntdUI.Window
    {
        /// <summary>
        /// Order matters here. The tooltip must exist before BuildStudioRoot, because the header
        /// build calls SetStudioToolTip, and that call silently does nothing while studioToolTip is
        /// null. ApplyStudioToolTips then covers the StudioButtons created during the build. Layout
        /// is suspended around the build so docking is computed once, at ResumeLayout.
        /// </summary>
        private void InitializeModernControls()
        {
            FormBorderStyle = FormBorderStyle.None;
            Resizable = true;
            // Registered in components, so the resize helper is disposed together with the form's
            // container.
            components.Add(new StudioWindowResize(this));
            BorderColor = SystemColors.ActiveBorder;
            // The 1 px padding keeps docked children off the edge where the Paint handler below
            // draws its border lines.
            Padding = new Padding(1);
            Paint += delegate(object sender, PaintEventArgs e)
            {
                // Below 2 px, the Width - 1 and Height - 1 coordinates would collapse to zero or
                // go negative, so nothing is drawn.
                if (ClientSize.Width < 2 || ClientSize.Height < 2)
                {
                    return;
                }
                using (Pen pen = new Pen(BorderColor ?? SystemColors.ActiveBorder))
                {
                    e.Graphics.DrawLine(pen, 0, 0, ClientSize.Width - 1, 0);
                    // The left edge is skipped only when a receiver is joined on the left.
                    // SetStudioReceiverJoined zeroes the left padding in exactly that case.
                    if (!studioReceiverJoined || !studioReceiverOnLeft)
                    {
                        e.Graphics.DrawLine(pen, 0, 0, 0, ClientSize.Height - 1);
                    }
                    e.Graphics.DrawLine(pen, 0, ClientSize.Height - 1, ClientSize.Width - 1, ClientSize.Height - 1);
                    // The right edge is skipped only when a receiver is joined but not on the
                    // left, which mirrors the zero right padding in that state.
                    if (!studioReceiverJoined || studioReceiverOnLeft)
                    {
                        e.Graphics.DrawLine(pen, ClientSize.Width - 1, 0, ClientSize.Width - 1, ClientSize.Height - 1);
                    }
                }
            };
            // Invalidate makes the Paint handler above redraw the border each time focus changes.
            Activated += delegate(object a, EventArgs b) { BorderColor = SystemColors.ActiveBorder; Invalidate(); };
            Deactivate += delegate(object a, EventArgs b) { BorderColor = SystemColors.ActiveBorder; Invalidate(); };
            ControlBox = true;
            MinimizeBox = true;
            MaximizeBox = false;
            // Size.Empty removes any upper size limit left over from the designer.
            MaximumSize = Size.Empty;
            SuspendLayout();
            Font = ModernTheme.CreateUiFont(9.75F);
            // Drops the designer-created controls so that only the studio root remains.
            Controls.Clear();
            // Delays are in milliseconds. ShowAlways lets tips appear even while the form is
            // inactive. Passing components ties the tooltip's disposal to the form.
            studioToolTip = new ToolTip(components) { InitialDelay = 450, ReshowDelay = 100, AutoPopDelay = 5000, ShowAlways = true };
            studioRoot = BuildStudioRoot();
            Controls.Add(studioRoot);
            // Runs after the root is attached, because the build has created the VOD controls it
            // updates.
            UpdateStudioVodChrome();
            ApplyStudioToolTips(studioRoot);
            InitializeStudioChatToggleTip();
            InitializeStudentParticipationMenu();
            ResumeLayout(true);
            SetStudioChatVisible(true);
            Resize += delegate(object a, EventArgs b) { ArrangeStudioChatPanel(); Invalidate(); };
            ArrangeStudioChatPanel();
            // ApplyStudioWindowBounds guards itself with studioWindowBoundsApplied, so the initial
            // size is applied once even if this handler runs again.
            Shown += delegate(object a, EventArgs b) { ClientUiSafety.Post(this, ApplyStudioWindowBounds, "MAIN_INITIAL_BOUNDS"); };
            // Every tick of tmrMainTask refreshes the studio controls through
            // UpdateModernControlState.
            tmrMainTask.Tick += delegate(object a, EventArgs b) { UpdateModernControlState(); };
        }

        /// <summary>
        /// Sizes the window to 880×680, clamped to the working area of the screen that holds the
        /// form. For example, on an 800×600 working area the size becomes 800×600, and the minimum
        /// size is clamped so it is no larger than that.
        /// </summary>
        private void ApplyStudioWindowBounds()
        {
            if (studioWindowBoundsApplied || IsDisposed || Disposing)
            {
                return;
            }
            // The flag is set before any measuring, so a second posted call returns at the guard
            // above.
            studioWindowBoundsApplied = true;
            Rectangle work = System.Windows.Forms.Screen.FromControl(this).WorkingArea;
            // The screen can be smaller than the redesigned studio geometry;
            // never preserve lower bounds or an excessive maximum from startup.
            MaximumSize = Size.Empty;
            // The minimum is clamped before Size is assigned. A minimum larger than the screen
            // would otherwise push the new Size back above the working area.
            MinimumSize = new Size(
                Math.Min(StudioMinimumWindowSize.Width, work.Width),
                Math.Min(StudioMinimumWindowSize.Height, work.Height));
            Size = new Size(
                Math.Min(880, work.Width),
                Math.Min(680, work.Height));
        }

        /// <summary>
        /// Assigns tooltip text to one control. It skips null or disposed controls and any call
        /// made before the tooltip exists. Null text is treated as empty.
        /// </summary>
        private void SetStudioToolTip(Control control, string text)
        {
            if (studioToolTip == null || control == null || control.IsDisposed)
            {
                return;
            }
            text = text ?? string.Empty;
            // Comparing first avoids re-registering identical text, because the lecture title and
            // status updates call this repeatedly.
            if (studioToolTip.GetToolTip(control) != text)
            {
                studioToolTip.SetToolTip(control, text);
            }
        }

        /// <summary>
        /// Walks the control tree recursively and gives each StudioButton a tooltip. The text comes
        /// from AccessibleName, falling back to Text. The icon-only rail buttons have empty Text,
        /// so their tips come from AccessibleName.
        /// </summary>
        private void ApplyStudioToolTips(Control root)
        {
            foreach (Control child in root.Controls)
            {
                if (child is StudioButton)
                {
                    SetStudioToolTip(child, string.IsNullOrEmpty(child.AccessibleName) ? child.Text : child.AccessibleName);
                }
                // Recursion reaches buttons nested at any depth. Only StudioButtons get tips here;
                // other controls are left as they are.
                if (child.HasChildren)
                {
                    ApplyStudioToolTips(child);
                }
            }
        }

        /// <summary>
        /// WinForms docks the last-added control first, so each Fill control is added before its
        /// Top, Bottom and Left siblings. Inside the workspace this gives, from left to right: the
        /// sidebar, the chat pane, the splitter, and the main content filling the rest.
        /// </summary>
        private Panel BuildStudioRoot()
        {
            Panel root = new Panel { Dock = DockStyle.Fill, BackColor = StudioPalette.Surface };
            Panel workspace = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(247, 247, 247)
            };
            studioPages = new Panel { Dock = DockStyle.Fill, BackColor = StudioPalette.Canvas };
            studioPages.Controls.Add(BuildBroadcastPanel());
            // studioChatPage must be set before ShowStudioPage runs at the end of this method,
            // because that method makes it visible.
            studioChatPage = BuildChatPanel();
            studioChatPane = new StudioChatSidebar
            {
                Name = "studioChatPane",
                Dock = DockStyle.Left,
                Width = StudioChatMaximumWidth,
                Padding = new Padding(0, 0, 1, 0)
            };
            studioChatPane.Controls.Add(studioChatPage);
            studioWorkspace = workspace;
            studioMainContent = new Panel { Dock = DockStyle.Fill };
            studioMainContent.Controls.Add(BuildStudioReceiverLayout());
            workspace.Controls.Add(studioMainContent);
            // Added between the main content and the chat pane, so the splitter docks directly to
            // the right of the pane.
            workspace.Controls.Add(BuildStudioChatSplitter());
            workspace.Controls.Add(studioChatPane);
            // Created here but taken over by BuildStudioHeader, which undocks it and places it
            // inside the title bar. It must therefore exist before the header is built.
            studioLectureTitle = new StudioLabel
            {
                Name = "studioLectureTitle",
                Dock = DockStyle.Top,
                Height = 32,
                Padding = new Padding(20, 0, 12, 0),
                AutoEllipsis = true,
                Font = ModernTheme.CreateUiFont(9.75F),
                ForeColor = StudioPalette.Text,
                BackColor = StudioPalette.Surface,
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = Config.IsTeacher
            };
            // studioArrangeTitleBar is still null at this point, so this call fills in the title
            // text only and skips the layout pass.
            UpdateStudioLectureTitle();
            root.Controls.Add(workspace);
            // Added after the chat pane, so the sidebar docks first and takes the far-left edge.
            workspace.Controls.Add(BuildStudioSidebar());
            root.Controls.Add(BuildStudioHeader());
            // Re-arranges the chat panel when the workspace itself resizes, in addition to the
            // form-level Resize handler.
            workspace.Resize += delegate { ArrangeStudioChatPanel(); };
            root.Controls.Add(BuildStudioStatusBar());
            root.Controls.Add(BuildStudioVodControls());
            // Runs last, once studioChatPage and studioChatNav exist, because page selection reads
            // both.
            ShowStudioPage("방송준비");
            return root;
        }

        /// <summary>
        /// Builds the bottom bar. A Fill label carries status messages, and a right-docked counter
        /// starts hidden.
        /// </summary>
        private Control BuildStudioStatusBar()
        {
            var status = new Panel
            {
                Name = "studioStatusBar",
                Dock = DockStyle.Bottom,
                Height = 36,
                BackColor = StudioPalette.SurfaceRaised,
                Font = ModernTheme.CreateUiFont(9.75F),
                Padding = new Padding(12, 3, 12, 3),
                TabStop = false
            };
            // Draws a single 1 px line along the top edge as the bar's divider.
            status.Paint += delegate(object sender, PaintEventArgs e)
            {
                using (Pen pen = new Pen(StudioPalette.Border))
                {
                    e.Graphics.DrawLine(pen, 0, 0, status.ClientSize.Width - 1, 0);
                }
            };

            // This initial text stays until the first ShowStudioSystemStatus call.
            studioSystemStatus = new StudioLabel
            {
                Name = "studioSystemStatus",
                Dock = DockStyle.Fill,
                Text = "인터넷 연결을 기다리고 있습니다",
                ForeColor = Color.FromArgb(194, 91, 0),
                BackColor = status.BackColor,
                Font = ModernTheme.CreateUiFont(9.75F),
                TextAlign = ContentAlignment.MiddleLeft,
                AutoEllipsis = true
            };
            status.Controls.Add(studioSystemStatus);

            // The Fill label was added first, so it keeps the front z-order and fills whatever
            // width this right-docked counter leaves.
            studioConsoleFooterCount = new StudioLabel
            {
                Name = "studioConsoleFooterCount",
                Dock = DockStyle.Right,
                Width = 150,
                TextAlign = ContentAlignment.MiddleRight,
                ForeColor = StudioPalette.TextMuted,
                Visible = false
            };
            status.Controls.Add(studioConsoleFooterCount);
            return status;
        }

        /// Updates the persistent console status line. Message text is shown
        /// verbatim; newlines are collapsed so a notice cannot alter the layout.
        /// Safe to call from background threads; marshalled to the UI thread.
        internal void ShowStudioSystemStatus(string message)
        {
            // Drops the update once shutdown has started or the label is gone, so late background
            // notices are ignored.
            if (studioShutdownStarted || IsDisposed || Disposing
                || studioSystemStatus == null || studioSystemStatus.IsDisposed)
            {
                return;
            }
            // Off the UI thread, the call re-posts itself, and the re-posted call checks the
            // guards above again.
            if (InvokeRequired)
            {
                ClientUiSafety.Post(this, delegate { ShowStudioSystemStatus(message); }, "MAIN_SYSTEM_STATUS");
                return;
            }
            // The label gets the flattened text, while the tooltip keeps the original line breaks.
            // For example, "A\r\nB" is shown as "A  B".
            studioSystemStatus.Text = (message ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ');
            SetStudioToolTip(studioSystemStatus, message ?? string.Empty);
        }
        /// <summary>
        /// Builds the 52 px icon rail. Chat and preferences sit in a top-down flow, and the account
        /// button sits in its own bottom dock.
        /// </summary>
        private Control BuildStudioSidebar()
        {
            studioSidebar = new Panel
            {
                Name = "studioSidebar",
                Dock = DockStyle.Left,
                Width = 52,
                BackColor = StudioPalette.TitleBar
            };

            FlowLayoutPanel nav = new FlowLayoutPanel
            {
                Name = "studioSidebarLinks",
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(8, 8, 8, 4)
            };
            studioChatNav = CreateStudioButton("채팅", 40, "message-square");
            studioPreferencesNav = CreateStudioButton("환경설정", 40, "settings");
            studioAccountNav = CreateStudioButton("계정", 40, "user-round");
            // Moves each caption to AccessibleName and clears Text, leaving 36×36 icon-only
            // buttons. ApplyStudioToolTips later reads AccessibleName for their tips.
            foreach (StudioButton item in new[] { studioChatNav, studioPreferencesNav, studioAccountNav })
            {
                item.AccessibleName = item.Text;
                item.Text = string.Empty;
                item.Size = new Size(36, 36);
                item.Margin = new Padding(0, 0, 0, 6);
                SetStudioRailActive(item, false);
                nav.Controls.Add(item);
            }
            Panel accountDock = new Panel { Dock = DockStyle.Bottom, Height = 56 };
            // Setting Parent takes the account button out of the flow panel and pins it at (8, 8)
            // inside the bottom dock.
            studioAccountNav.Parent = accountDock;
            studioAccountNav.Location = new Point(8, 8);
            // Opens the chat pane and also selects the chat tab, so a click always lands on chat.
            studioChatNav.Click += delegate { SetStudioChatVisible(true); SelectStudioChatTab("채팅"); };
            studioPreferencesNav.Click += new EventHandler(tsbConfig_Click);
            studioAccountNav.Click += delegate { ShowStudioAccount(); };
            studioRoleLabel = CreateMutedLabel("연결 대기");
            studioRoleLabel.Visible = false;
            // The Fill flow panel is added first, so the bottom dock and the 1 px right divider
            // take their space before it fills the rest.
            studioSidebar.Controls.Add(nav);
            studioSidebar.Controls.Add(accountDock);
            studioSidebar.Controls.Add(studioRoleLabel);
            studioSidebar.Controls.Add(new Panel
            {
                Name = "studioSidebarDivider",
                Dock = DockStyle.Right,
                Width = 1,
                BackColor = StudioPalette.TitleBarDivider,
                Enabled = false,
                TabStop = false
            });
            return studioSidebar;
        }

        /// <summary>
        /// Copies the client's lecture title into the title input and the header label. It works
        /// with a null client too, showing placeholder text in that case.
        /// </summary>
        internal void UpdateStudioLectureTitle()
        {
            string title = ClientVar.myClient == null ? null : ClientVar.myClient.LectureTitle;
            // The input is overwritten only when the title has changed since the last sync and no
            // IME composition is in progress. A user's edits survive until the client title
            // changes, and composing text is never replaced mid-entry.
            if (studioLectureTitleInput != null && !studioLectureTitleInput.IsImeComposing
                && title != studioLastLectureTitle)
            {
                studioLectureTitleInput.Text = title ?? string.Empty;
                studioLastLectureTitle = title;
            }
            // The placeholder is used for the label only; the input has already received the raw,
            // possibly empty, title.
            title = string.IsNullOrWhiteSpace(title) ? "강의 연결 대기" : title;
            // This stays null until BuildStudioHeader has assigned the layout delegate.
            if (studioArrangeTitleBar != null)
            {
                studioArrangeTitleBar();
            }
            foreach (Label field in new[] { studioLectureTitle })
            {
                if (field != null)
                {
                    field.Text = title;
                    if (studioToolTip != null)
                    {
                        SetStudioToolTip(field, title);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the 42 px title bar. The AntdUI PageHeader supplies the window buttons, and a
        /// local layout delegate positions the logo, brand, chat toggle, VOD badge and lecture
        /// title around them.
        /// </summary>
        private Control BuildStudioHeader()
        {
            Panel header = new Panel
            {
                Name = "studioTitleBar",
                Dock = DockStyle.Top,
                Height = 42,
                BackColor = StudioPalette.TitleBar
            };

            // DragMove is off because dragging is handled by startDrag below, which also respects
            // resize edges and the button area.
            PageHeader windowHeader = new PageHeader
            {
                Name = "studioWindowHeader",
                Text = null,
                Dock = DockStyle.Fill,
                DragMove = false,
                ShowButton = true,
                MinimizeBox = true,
                MaximizeBox = false,
                CloseSize = 48,
                EnableDoubleClickMaximize = false,
                EnableButtonTooltip = true,
                BackColor = header.BackColor,
                ForeColor = StudioPalette.Text
            };
            // Width reserved for the window buttons: their count times CloseSize scaled by DPI.
            // With minimize on and maximize off that is 2 buttons; at Dpi 1.25, ceil(48 × 1.25) =
            // 60, giving 120.
            Func<int> windowButtonsWidth = delegate
            {
                int count = 1 + (windowHeader.MinimizeBox ? 1 : 0) + (windowHeader.MaximizeBox ? 1 : 0);
                int buttonWidth = (int)Math.Ceiling(windowHeader.CloseSize.GetValueOrDefault(48) * AntdUI.Config.Dpi);
                return buttonWidth * count;
            };
            header.Controls.Add(windowHeader);
            // Added after the Fill header, so the 1 px separator docks along the bottom beneath
            // it.
            header.Controls.Add(new Panel
            {
                Name = "studioTitleBarSeparator",
                Dock = DockStyle.Bottom,
                Height = 1,
                BackColor = StudioPalette.TitleBarDivider,
                TabStop = false
            });

            PictureBox logo = new PictureBox
            {
                Location = new Point(15, 10),
                Size = new Size(22, 22),
                SizeMode = PictureBoxSizeMode.Zoom,
                Cursor = Cursors.Hand,
                AccessibleName = "LansaLin 창 메뉴"
            };
            // ToBitmap creates a new image owned by the logo; the Disposed handler below releases
            // it.
            if (Icon != null)
            {
                logo.Image = Icon.ToBitmap();
            }
            logo.Click += delegate { ShowStudioLogoMenu(logo); };
            logo.Disposed += delegate { if (logo.Image != null) logo.Image.Dispose(); };
            windowHeader.Controls.Add(logo);
            // The location set here is provisional; studioArrangeTitleBar recomputes Left on every
            // layout pass.
            studioChatToggle = CreateStudioButton(string.Empty, 30, "panel-right");
            studioChatToggle.Name = "studioChatToggle";
            studioChatToggle.Size = new Size(30, 26);
            studioChatToggle.Location = new Point(72, 8);
            studioChatToggle.BackColor = header.BackColor;
            studioChatToggle.Click += delegate { SetStudioChatVisible(!studioChatVisible); };
            windowHeader.Controls.Add(studioChatToggle);
            StudioLabel brand = new StudioLabel
            {
                Name = "studioBrandName",
                Text = "LansaLin | 강사",
                Location = new Point(44, 8),
                Size = new Size(112, 26),
                BackColor = header.BackColor,
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = false
            };
            windowHeader.Controls.Add(brand);
            // The label from BuildStudioRoot is switched to manual bounds so the layout delegate
            // can place it after the badge.
            studioLectureTitle.Dock = DockStyle.None;
            studioLectureTitle.Padding = Padding.Empty;
            studioLectureTitle.BackColor = header.BackColor;
            studioLectureTitle.SetBounds(114, 8, 170, 26);
            studioLectureTitle.Visible = true;
            windowHeader.Controls.Add(studioLectureTitle);

            Color vodBadgeColor = Color.FromArgb(55, 65, 81);
            studioVodBadge = new StudioCard
            {
                Name = "studioVodBadge",
                Radius = 13,
                Padding = new Padding(10, 0, 10, 0),
                BackColor = vodBadgeColor,
                BorderColor = vodBadgeColor,
                TabStop = false
            };
            StudioLabel vodBadgeText = new StudioLabel
            {
                Dock = DockStyle.Fill,
                Text = "VOD PLAYER",
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.Transparent,
                ForeColor = Color.White,
                AutoEllipsis = true
            };
            studioVodBadge.Controls.Add(vodBadgeText);
            windowHeader.Controls.Add(studioVodBadge);
            SetStudioToolTip(studioVodBadge, "VOD PLAYER");
            SetStudioToolTip(vodBadgeText, "VOD PLAYER");

            // Worked example for a teacher with a 700 px header and 96 px of buttons: controls =
            // 604, and the brand is shown because 700 ≥ 560. It ends at 44 + 112 = 156, so the
            // toggle sits at 160 and text starts at 204. available = 604 - 204 - 8 = 392, which is
            // shared by the VOD badge and the title.
            studioArrangeTitleBar = delegate
            {
                bool teacher = Config.IsTeacher;
                // A teacher gets the fixed brand "LansaLin | 강사" only when the header is at least
                // 560 wide. Other users get the short brand whenever its measured width, the
                // toggle and an 8 px gap still fit.
                bool broadWindow = teacher && windowHeader.ClientSize.Width >= 560;
                int controls = Math.Max(0, windowHeader.ClientSize.Width - windowButtonsWidth());
                brand.Text = teacher ? "LansaLin | 강사" : "LansaLin";
                int brandWidth = teacher ? 112 : TextRenderer.MeasureText(brand.Text, brand.Font, Size.Empty, TextFormatFlags.NoPadding).Width + 4;
                bool showBrand = broadWindow || (!teacher && controls >= brand.Left + brandWidth + studioChatToggle.Width + 8);
                brand.Width = brandWidth;
                brand.Visible = showBrand;
                // With the brand hidden, the toggle keeps to 72 when there is room and moves left
                // as far as 40 on narrow headers. For example, controls = 100 gives min(72,
                // max(40, 62)) = 62.
                studioChatToggle.Left = showBrand
                    ? brand.Right + (broadWindow ? 4 : 8)
                    : Math.Min(
                        72,
                        Math.Max(40, controls - studioChatToggle.Width - 8));
                int textX = teacher && showBrand && broadWindow
                    ? 204
                    : studioChatToggle.Right + 12;
                int available = Math.Max(0, controls - textX - 8);
                int preferredVodWidth = TextRenderer.MeasureText("VOD PLAYER", vodBadgeText.Font).Width + 24;
                // When the badge does not fit with an 8 px gap, its width drops to at most 48. A
                // width under 40 hides the badge; so does VodMode being off.
                int vodWidth = available >= preferredVodWidth + 8
                    ? preferredVodWidth
                    : Math.Min(48, available);
                bool showVod = Config.VodMode && vodWidth >= 40;
                studioVodBadge.Visible = showVod;
                studioVodBadge.SetBounds(
                    textX,
                    8,
                    vodWidth,
                    26);
                // Below the measured preferred width, the badge shows the shorter caption so it
                // still fits.
                vodBadgeText.Text = vodWidth >= preferredVodWidth ? "VOD PLAYER" : "VOD";
                // The title starts after the badge plus an 8 px gap only while the badge is
                // visible, and takes all the width left over.
                int vodGap = showVod ? vodWidth + 8 : 0;
                studioLectureTitle.SetBounds(
                    textX + vodGap,
                    8,
                    Math.Max(0, available - vodGap),
                    26);
            };
            // Starts a window drag on a left press. Presses inside a resize zone are ignored, and
            // so are presses over the window-button strip, which only applies when the sender is
            // windowHeader since other senders report local coordinates.
            MouseEventHandler startDrag = delegate(object sender, MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left || StudioWindowResize.HitTest(this, ((Control)sender).PointToScreen(e.Location)) != 0)
                {
                    return;
                }
                if (sender == windowHeader && e.X >= windowHeader.ClientSize.Width - windowButtonsWidth())
                {
                    return;
                }
                StudentReceiverWindowStyle.BeginTitleDrag(this);
            };
            // Attached to every passive title-bar piece so the whole strip can drag the window.
            // The logo and the chat toggle are left out so their clicks still work.
            header.MouseDown += startDrag;
            windowHeader.MouseDown += startDrag;
            studioLectureTitle.MouseDown += startDrag;
            brand.MouseDown += startDrag;
            studioVodBadge.MouseDown += startDrag;
            vodBadgeText.MouseDown += startDrag;
            // The layout is recomputed on each resize and once now, so the first paint is already
            // arranged.
            header.Resize += delegate { studioArrangeTitleBar(); };
            studioArrangeTitleBar();
            UpdateStudioChatToggle();
            return header;
        }

        /// <summary>
        /// The logo's window menu offers move, minimize, an update check, an about box and close,
        /// and opens 6 px below the logo.
        /// </summary>
        private void ShowStudioLogoMenu(Control owner)
        {
            StudioMenu menu = CreateStudioMenu();
            menu.AddEntry("이동", "move", delegate { Win32Api.PostMessage(Handle, 0x0112u, 0xF010u, 0u); });
            menu.AddEntry("최소화", "minus", delegate { WindowState = FormWindowState.Minimized; });
            menu.AddEntry("업데이트 확인", "info", delegate { ClientUpdates.CheckNow(this); });
            menu.AddEntry("정보 · 버전 3.0.4", "info", delegate
            {
                StudioMessageBox.Show("LansaLin 클라이언트\r\n버전 3.0.4",
                    "정보", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
            });
            menu.Items.Add(new ToolStripSeparator());
            menu.AddEntry("종료", "x", delegate { Close(); });
            menu.Show(owner, new Point(0, owner.Height + 6));
        }

        /// <summary>
        /// Only a teacher with a ready client can open this menu; otherwise the call does nothing.
        /// </summary>
        private void ShowStudioChatPermissionMenu()
        {
            if (!Config.IsTeacher || ClientVar.myClient == null || !ClientVar.myClient.IsReady)
            {
                return;
            }

            StudioMenu menu = CreateStudioMenu();
            // labels and commands are parallel arrays. The index also matches the ChatPermission
            // value, so 0, 1 and 2 correspond to these three entries in order.
            string[] labels = { "전체 입장·채팅 허용", "보조강사 이상 입장·채팅 (그 외 퇴장)", "강사만 입장·채팅 (그 외 퇴장)" };
            CHAT_COMMAND[] commands =
            {
                CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_ON,
                CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_OFF,
                CHAT_COMMAND.CHAT_TEACHER_ONLY
            };
            for (int index = 0; index < labels.Length; index++)
            {
                // Copied into a local on each pass because the for-loop variable is shared; each
                // delegate needs its own command.
                CHAT_COMMAND command = commands[index];
                ToolStripMenuItem item = menu.AddEntry(labels[index], null,
                    delegate
                    {
                        ExecuteStudioAction(delegate { ClientVar.myClient.SendCommand(command, null); }, true);
                    });
                // The entry whose index equals the current ChatPermission is checked. For example,
                // a permission of 2 checks the third entry.
                item.Checked = ClientVar.myClient.LectureInfo.ChatPermission == index;
            }
            menu.Show(studioAllChatButton, new Point(0, studioAllChatButton.Height + 6));
        }

        /// <summary>
        /// Each menu gets its own font, which is disposed with the menu. Registering in components
        /// ensures that a menu which never closes is still disposed with the form.
        /// </summary>
        private StudioMenu CreateStudioMenu()
        {
            Font menuFont = ModernTheme.CreateUiFont(9.75F);
            StudioMenu menu = new StudioMenu
            {
                BackColor = StudioPalette.Surface,
                ForeColor = StudioPalette.Text,
                Font = menuFont
            };
            components.Add(menu);
            menu.Disposed += delegate { menuFont.Dispose(); };
            menu.Closed += delegate
            {
                // When the form is closing or has no handle, nothing is posted and the components
                // container takes care of disposal.
                if (IsDisposed || Disposing || !IsHandleCreated)
                {
                    return;
                }
                ClientUiSafety.Post(this, delegate
                {
                    // Disposes only if the menu is still hidden when the posted callback runs, so
                    // a menu shown again in the meantime survives.
                    if (!menu.IsDisposed && !menu.Visible)
                    {
                        menu.Dispose();
                    }
                }, "MAIN_MENU_DISPOSE");
            };
            return menu;
        }

        /// <summary>
        /// Routes page keys. "계정" and "환경설정" open popups without changing studioPage. "채팅" shows
        /// the chat pane, and teachers and sub-teachers stop there. Other users fall through and
        /// record the page.
        /// </summary>
        private void ShowStudioPage(string page)
        {
            if (page == "계정") { ShowStudioAccount(); return; }
            if (page == "환경설정") { ShowStudioPreferences(); return; }
            if (page == "채팅")
            {
                SetStudioChatVisible(true);
                if (Config.IsTeacher || Config.IsSubTeacher) return;
            }
            studioPage = page;
            // The broadcast panel is visible only on the "방송준비" page; the chat page is always
            // visible.
            studioBroadcastPanel.Visible = page == "방송준비";
            studioChatPage.Visible = true;
            // The chat rail highlight follows chat-pane visibility, not the page name.
            if (studioChatNav != null) SetStudioRailActive(studioChatNav, studioChatVisible);
            ArrangeStudioChatPanel();
        }

        /// <summary>
        /// Teachers never count as joined, and onLeft applies only while joined. The padding then
        /// becomes (0,1,1,1) when joined on the left, (1,1,0,1) when joined on the right, and 1 on
        /// every side otherwise, matching the edges skipped in the Paint handler.
        /// </summary>
        internal void SetStudioReceiverJoined(bool joined, bool onLeft = false)
        {
            studioReceiverJoined = joined && !Config.IsTeacher;
            studioReceiverOnLeft = studioReceiverJoined && onLeft;
            Padding = new Padding(
                studioReceiverOnLeft ? 0 : 1,
                1,
                studioReceiverJoined && !studioReceiverOnLeft ? 0 : 1,
                1);
            StudentReceiverWindowStyle.Apply(this, studioReceiverJoined);
            Invalidate();
        }

        /// <summary>
        /// Keeps a single preferences window; a second request just activates it. The rail
        /// highlight is on while the window is open and cleared when it closes.
        /// </summary>
        private void ShowStudioPreferences()
        {
            if (studioPreferences != null && !studioPreferences.IsDisposed)
            {
                studioPreferences.Activate();
                return;
            }

            frmConfig preferences = new frmConfig();
            studioPreferences = preferences;
            components.Add(preferences);
            preferences.FormClosed += delegate
            {
                studioPreferences = null;
                if (studioPreferencesNav != null && !studioPreferencesNav.IsDisposed)
                {
                    SetStudioRailActive(studioPreferencesNav, false);
                }
                // For users other than teachers, closing preferences reapplies the ScreenScaled
                // setting, which defaults to true, to an open screen form.
                if (!Config.IsTeacher && myScreenForm != null && !myScreenForm.IsDisposed)
                {
                    myScreenForm.SetStdScreenScaledMode(ClientUiSafety.ReadBooleanSetting("ScreenScaled", true));
                }
            };
            preferences.Show(this);
            SetStudioRailActive(studioPreferencesNav, true);
        }

        /// <summary>
        /// Keeps a single account dialog. A repeat request refreshes its state and activates it
        /// instead of building a new one.
        /// </summary>
        private void ShowStudioAccount()
        {
            if (studioAccountPopup != null && !studioAccountPopup.IsDisposed)
            {
                UpdateStudioAccountState();
                studioAccountPopup.Activate();
                return;
            }
            StudioWindow dialog = new StudioWindow();
            dialog.Text = "계정";
            dialog.MaximizeBox = false;
            dialog.MinimizeBox = false;
            dialog.ShowIcon = false;
            dialog.ShowInTaskbar = false;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.Font = ModernTheme.CreateUiFont(9.75F);
            studioAccountPopup = dialog;
            components.Add(dialog);
            studioAccountPage = BuildStudioAccountPage();
            dialog.Controls.Add(studioAccountPage);
            ModernTheme.ApplyForm(dialog);
            // Moves the page to index 0, the front of the z-order, after ModernTheme.ApplyForm has
            // run on the dialog.
            dialog.Controls.SetChildIndex(studioAccountPage, 0);
            ModernTheme.ApplyPopupSize(dialog, UiPopupRole.Account);
            ApplyStudioToolTips(dialog);
            dialog.FormClosed += delegate
            {
                studioAccountPopup = null;
                studioAccountPage = null;
                // Cleared so later account updates do not reach controls of the closed dialog.
                studioAccountName = studioAccountRole = studioAccountStatus = null;
                if (studioAccountNav != null && !studioAccountNav.IsDisposed)
                {
                    SetStudioRailActive(studioAccountNav, false);
                }
            };
            // The state is filled before Show, so the dialog first appears with current values.
            UpdateStudioAccountState();
            dialog.Show(this);
            SetStudioRailActive(studioAccountNav, true);
        }
    }
}
