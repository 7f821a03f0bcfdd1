/*
 * Lays out the studio window's chat pane next to the main content and any shared receiver, and
 * adds a volume overlay for a receiver viewport. Dragging the splitter is clamped to the free
 * width; SetStudioChatWidth stores a clamped width, and ArrangeStudioChatPanel turns it into
 * docking, widths and visibility, refreshing the chat toggle on the way. The toggle's delayed
 * tooltip runs on a timer and tooltip that InitializeStudioChatToggleTip must create before
 * ShowStudioChatToggleTip or HideStudioChatToggleTip are called. ReceiverVolumeOverlay appears
 * over its viewport while the cursor is inside it, and reloads its slider from a read callback
 * without feeding that value back into apply.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    internal partial class frmMain : AntdUI.Window
    {
        private enum ALL_ONAIR_FLAG
        {
            NONE,
            ALL,
            SOME,
        }

        /// <summary>
        /// The toggle is hidden only for a student whose receiver form exists, is not disposed and
        /// is detached; that is the case where ArrangeStudioChatPanel makes the chat fill the
        /// window. Its accessible name doubles as the tooltip text.
        /// </summary>
        private void UpdateStudioChatToggle()
        {
            if (studioChatToggle == null)
            {
                return;
            }

            bool teacher = Config.IsTeacher;
            studioChatToggle.Visible = teacher || myScreenForm == null
                                       || myScreenForm.IsDisposed
                                       || !myScreenForm.StudentReceiverDetached;
            // A tooltip already on screen is hidden with the button so it does not stay floating
            // over the layout.
            if (!studioChatToggle.Visible && studioChatToggleTip != null)
            {
                HideStudioChatToggleTip();
            }
            studioChatToggle.AccessibleName = studioChatVisible ? "채팅 패널 닫기" : "채팅 패널 열기";
            // The shared studioToolTip is used only until the custom delayed tip has been created.
            if (studioChatToggleTip == null)
            {
                SetStudioToolTip(studioChatToggle, studioChatToggle.AccessibleName);
            }
        }

        private void InitializeStudioChatToggleTip()
        {
            studioChatToggleTip = new ToolTip(components) { ShowAlways = true };
            studioChatToggleTipDelay = new Timer(components) { Interval = 450 };
            // Clears the shared tooltip's text for the button so that it and the custom tip never
            // both appear.
            studioToolTip.SetToolTip(studioChatToggle, string.Empty);
            studioChatToggle.MouseEnter += delegate { studioChatToggleTipDelay.Start(); };
            studioChatToggle.MouseLeave += delegate { HideStudioChatToggleTip(); };
            studioChatToggle.MouseDown += delegate { HideStudioChatToggleTip(); };
            Deactivate += delegate { HideStudioChatToggleTip(); };
            // The 450 ms timer fires once per hover. The cursor and visibility are checked again
            // at the tick, so no tip appears if the button was hidden or the cursor moved off
            // during the delay.
            studioChatToggleTipDelay.Tick += delegate
            {
                studioChatToggleTipDelay.Stop();
                if (studioChatToggle.Visible && studioChatToggle.ClientRectangle.Contains(
                        studioChatToggle.PointToClient(Cursor.Position)))
                {
                    ShowStudioChatToggleTip();
                }
            };
        }

        private void ShowStudioChatToggleTip()
        {
            // Centers the tip horizontally under the button with a 4 px gap and hides it after
            // 5000 ms.
            studioChatToggleTip.Show(studioChatToggle.AccessibleName, studioChatToggle,
                                     studioChatToggle.Width / 2, studioChatToggle.Height + 4, 5000);
        }

        private void HideStudioChatToggleTip()
        {
            studioChatToggleTipDelay.Stop();
            studioChatToggleTip.Hide(studioChatToggle);
        }

        private Control BuildStudioChatSplitter()
        {
            studioChatSplitter = new StudioChatSplitter
            {
                Name = "studioChatSplitter",
                Dock = DockStyle.Left,
                Width = 6,
                MinSize = StudioChatMinimumWidth,
                MinExtra = 0,
                Cursor = Cursors.SizeWE,
                BackColor = StudioPalette.Surface,
                TabStop = false,
                AccessibleName = "채팅 가로폭 조절"
            };
            studioChatSplitter.SplitterMoving += delegate(object sender, SplitterEventArgs e)
            {
                // Free width is the workspace minus the sidebar (not counted in VOD mode) minus
                // the splitter, capped at the maximum. For example, a 1000 px workspace with a 200
                // px sidebar and a 6 px splitter gives 794.
                int available = Math.Min(StudioChatMaximumWidth,
                    Math.Max(0, studioWorkspace.ClientSize.Width
                                - (Config.VodMode ? 0 : studioSidebar.Width)
                                - studioChatSplitter.Width));
                // The minimum is lowered to the free width when space is short, so the clamp range
                // below never inverts.
                int minimum = Math.Min(StudioChatMinimumWidth, available);
                // Docked right, the pane spans from SplitX plus the splitter to Right; docked
                // left, it spans from Left to SplitX. If the minimum were 300, then with Right
                // 1000 and 794 free, a right-docked SplitX would be kept in 200..694.
                e.SplitX = studioChatPane.Dock == DockStyle.Right
                    ? Math.Max(studioChatPane.Right - available - studioChatSplitter.Width,
                        Math.Min(studioChatPane.Right - minimum - studioChatSplitter.Width, e.SplitX))
                    : Math.Max(studioChatPane.Left + minimum,
                        Math.Min(studioChatPane.Left + available, e.SplitX));
            };
            // The pane has already been resized by the drag, so its width is read back and stored
            // with clamping.
            studioChatSplitter.SplitterMoved += delegate
            {
                SetStudioChatWidth(studioChatPane.Width);
            };
            return studioChatSplitter;
        }

        private void SetStudioChatWidth(int width)
        {
            // Limits only to the configured range; ArrangeStudioChatPanel then caps the width
            // again by the space that is actually available.
            studioChatWidth = Math.Max(StudioChatMinimumWidth, Math.Min(StudioChatMaximumWidth, width));
            ArrangeStudioChatPanel();
        }

        private void ArrangeStudioChatPanel()
        {
            // Returns early when called before the workspace, chat pane and sidebar exist.
            if (studioWorkspace == null || studioChatPane == null || studioSidebar == null)
            {
                return;
            }

            UpdateStudioChatToggle();

            int mainWidth = Math.Max(0, studioWorkspace.ClientSize.Width
                                        - (Config.VodMode ? 0 : studioSidebar.Width));
            bool sharedReceiver = studioReceiverEmbedded;
            // With a detached student receiver, the chat fills the whole area and the main content
            // and splitter are hidden. The docking and width logic below is skipped.
            if (!Config.IsTeacher && myScreenForm != null && myScreenForm.StudentReceiverDetached)
            {
                studioChatPane.Dock = DockStyle.Fill;
                studioMainContent.Visible = false;
                studioChatPane.Visible = studioChatVisible;
                studioChatSplitter.Visible = false;
                return;
            }
            studioChatSplitter.BackColor = sharedReceiver ? StudioPalette.TitleBarDivider : StudioPalette.Surface;
            // Docks left only when the receiver is embedded and on the left; in every other case
            // it docks right. The splitter follows the same edge.
            DockStyle chatDock = sharedReceiver && studioReceiverPaneOnLeft ? DockStyle.Left : DockStyle.Right;
            studioChatPane.Dock = chatDock;
            if (studioChatSplitter != null)
            {
                studioChatSplitter.Dock = chatDock;
            }
            if (sharedReceiver)
            {
                // On the "채팅" page with a shared receiver, one side of studioReceiverSplit is
                // collapsed: Panel1 when the receiver pane is not on the left, Panel2 when it is.
                // On other pages neither side is collapsed.
                bool collapseReceiverForChat = studioPage == "채팅";
                studioReceiverSplit.Panel1Collapsed = collapseReceiverForChat && !studioReceiverPaneOnLeft;
                studioReceiverSplit.Panel2Collapsed = collapseReceiverForChat && studioReceiverPaneOnLeft;
            }
            // This is false only on the "채팅" page when no receiver is shared.
            bool hideReceiverForChat = studioPage != "채팅" || sharedReceiver;
            int splitterWidth = studioChatSplitter == null ? 0 : studioChatSplitter.Width;
            // The stored width is capped by the room left after the splitter, so the pane can
            // shrink without losing the stored preference.
            studioChatPane.Width = Math.Min(studioChatWidth, Math.Max(0, mainWidth - splitterWidth));
            // The && binds tighter than ||. The content stays visible when chat is closed;
            // otherwise it needs at least 220 px left and hideReceiverForChat true. With 800 main,
            // a 500 pane and a 6 splitter, 294 remains and it stays visible; with a 600 pane, 194
            // remains and it hides.
            studioMainContent.Visible = !studioChatVisible
                                        || mainWidth - studioChatPane.Width - splitterWidth >= 220
                                        && hideReceiverForChat;
            studioChatPane.Visible = studioChatVisible;
            if (studioChatSplitter != null)
            {
                studioChatSplitter.Visible = studioChatVisible;
            }
            UpdateCompactBroadcastVisibility();
        }

        /// <summary>
        /// The rail never uses the button's highlight. SetActive(false) clears it, and only the
        /// text color (with the icon recolored to match) marks the active entry.
        /// </summary>
        private static void SetStudioRailActive(StudioButton button, bool active)
        {
            button.SetActive(false, StudioPalette.Accent);
            button.NoBackground = true;
            button.ForeColor = active ? StudioPalette.Accent : StudioPalette.Text;
            if (button.Image != null)
            {
                button.RefreshIconColor();
            }
        }

        private void AddStudioChatHeaderActions(StudioMenuPage page)
        {
            BuildChatOptions();
            studioParticipantsAction = CreateStudioButton(string.Empty, 32, "users-round");
            studioParticipantsAction.Name = "studioParticipantsAction";
            studioParticipantsAction.AccessibleName = "참여자";
            studioParticipantsAction.Click += delegate { ShowStudioParticipants(); };

            FlowLayoutPanel actions = new FlowLayoutPanel
            {
                Name = "studioChatHeaderActions",
                Dock = DockStyle.Bottom,
                Height = 36,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Padding = new Padding(0, 4, 4, 4),
                BackColor = StudioPalette.Surface
            };
            // Null entries are skipped, so options that were never created are simply left out of
            // the header.
            Control[] chatOptionActions = { studioAllChatButton, studioChatFontOptions,
                                            studioParticipantsAction, studioForceReceiverDock };
            foreach (Control action in chatOptionActions)
            {
                if (action == null) continue;
                action.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                action.Margin = new Padding(4, 0, 0, 0);
                ((StudioButton)action).SetChatToolIcon();
                actions.Controls.Add(action);
                // Hides the shared tooltip when the pointer leaves or presses the button, so a
                // stale tip does not linger.
                action.MouseLeave += delegate { studioToolTip.Hide(action); };
                action.MouseDown += delegate { studioToolTip.Hide(action); };
            }
            cbChatBox.SetChatOptions(actions);
            // The flag is captured by the closure and blocks re-entry, because resizing the
            // buttons inside can raise Resize on the panel again.
            bool arrangingHeader = false;
            studioArrangeChatHeaderActions = () =>
            {
                if (arrangingHeader) return;
                arrangingHeader = true;
                actions.SuspendLayout();
                try
                {
                    // A detached receiver counts only for students and only while the form is
                    // alive. It reveals the force-dock button.
                    bool receiverDetached = !Config.IsTeacher && myScreenForm != null
                                          && !myScreenForm.IsDisposed
                                          && myScreenForm.StudentReceiverDetached;
                    bool teacher = Config.IsTeacher;
                    studioAllChatButton.Visible = studioChatFontOptions.Visible = teacher;
                    if (studioForceReceiverDock != null)
                    {
                        studioForceReceiverDock.Visible = receiverDetached;
                    }
                    // Visible button count: 3 for teachers, 2 for a detached student, otherwise 1,
                    // minus one in VOD mode, and never below 1.
                    int count = Math.Max(1, (teacher ? 3 : receiverDetached ? 2 : 1)
                                              - (Config.VodMode ? 1 : 0));
                    // The gap splits the width left after 20 px per button into count+1 parts,
                    // capped at 4. For example, at 120 px with 3 buttons, (120-60)/4 = 15 gives a
                    // gap of 4, and (120-16)/3 = 34 gives a width of 28.
                    int gap = Math.Min(4, Math.Max(0, (actions.ClientSize.Width - count * 20) / (count + 1)));
                    int buttonWidth = Math.Min(28, Math.Max(1, (actions.ClientSize.Width - (count + 1) * gap) / count));
                    // The first gap is the panel's left padding, and every later gap is a button's
                    // right margin. Hidden buttons get the same size.
                    actions.Padding = new Padding(gap, 4, 0, 4);
                    foreach (Control action in actions.Controls)
                    {
                        action.Margin = new Padding(0, 0, gap, 0);
                        action.Size = new Size(buttonWidth, 28);
                    }
                }
                finally
                {
                    // Runs in finally so layout resumes and the guard clears even if sizing
                    // throws.
                    actions.ResumeLayout(true);
                    arrangingHeader = false;
                }
            };
            actions.Resize += delegate { studioArrangeChatHeaderActions(); };
            studioArrangeChatHeaderActions();
        }

        protected override void WndProc(ref Message message)
        {
            // Preserve the custom chrome's paint and button behavior; delegate only edge/corner hits.
            if (message.Msg == 0x0084 && WindowState == FormWindowState.Normal)
            {
                // WM_NCHITTEST packs screen coordinates into the low and high words of lParam.
                // Casting to short sign-extends, which keeps negative coordinates on monitors left
                // of or above the primary.
                long lParam = message.LParam.ToInt64();
                int resizeHit = StudioWindowResize.HitTest(this,
                    new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF)));
                // Zero means no resize edge, and the message falls through to the base handler.
                // The check is made only in the Normal state, so a maximized window is not offered
                // resize hits.
                if (resizeHit != 0)
                {
                    message.Result = new IntPtr(resizeHit);
                    return;
                }
            }

            base.WndProc(ref message);
        }

        private static readonly Size StudioMinimumWindowSize = new Size(240, 360);

        private void PaintStudioFrame(object sender, PaintEventArgs e)
        {
            Size size = ClientSize;
            // Below 2 px the edge coordinates would overlap or go negative, so nothing is drawn.
            if (size.Width < 2 || size.Height < 2) return;
            using (Pen pen = new Pen(BorderColor ?? SystemColors.ActiveBorder))
            {
                e.Graphics.DrawLine(pen, 0, 0, size.Width - 1, 0);
                // The left edge is omitted only when the receiver is joined on the left. The right
                // edge is omitted only when it is joined and not on the left.
                if (!studioReceiverJoined || !studioReceiverOnLeft)
                {
                    e.Graphics.DrawLine(pen, 0, 0, 0, size.Height - 1);
                }
                e.Graphics.DrawLine(pen, 0, size.Height - 1, size.Width - 1, size.Height - 1);
                if (!studioReceiverJoined || studioReceiverOnLeft)
                {
                    e.Graphics.DrawLine(pen, size.Width - 1, 0,
                                        size.Width - 1, size.Height - 1);
                }
            }
        }

        private void ResetStudioBorder(object sender, EventArgs e)
        {
            BorderColor = SystemColors.ActiveBorder;
            Invalidate();
        }

        private void RestoreStudioBorder(object sender, EventArgs e)
        {
            BorderColor = SystemColors.ActiveBorder;
            Invalidate();
        }

        /// <summary>
        /// Repaints after rearranging so the frame edges follow the new receiver and chat layout.
        /// </summary>
        private void RearrangeStudioChat(object sender, EventArgs e)
        {
            ArrangeStudioChatPanel();
            Invalidate();
        }

        private void PostInitialStudioBounds(object sender, EventArgs e)
        {
            // Hands ApplyStudioWindowBounds to ClientUiSafety.Post under the tag
            // "MAIN_INITIAL_BOUNDS" instead of calling it inline.
            ClientUiSafety.Post(this, ApplyStudioWindowBounds, "MAIN_INITIAL_BOUNDS");
        }

        private void RefreshModernControlState(object sender, EventArgs e)
        {
            UpdateModernControlState();
        }
    }

    /// <summary>
    /// A black panel laid over the bottom of a receiver viewport with a mute button and a 0–100
    /// slider. The level always comes from read, so what it shows matches the receiver after every
    /// change.
    /// </summary>
    sealed class ReceiverVolumeOverlay : Panel
    {
        readonly Control viewport;
        readonly PictureBox picture;
        readonly Control placeholder;
        readonly Func<int> read;
        readonly VodButton mute;
        readonly VodPlayerControls.VodVolumeSlider slider;
        readonly ToolTip tips = new ToolTip();
        /// <summary>
        /// Set while code writes the slider, so ValueChanged does not call apply with a value that
        /// was only read back.
        /// </summary>
        bool synchronizing;
        /// <summary>
        /// Guards ArrangeOverlay against re-entry, because SetBounds can raise the viewport's
        /// Layout again.
        /// </summary>
        bool arranging;

        internal ReceiverVolumeOverlay(Control viewport, PictureBox picture, Control placeholder,
                                       Func<int> read, Action<int> apply, Action toggleMute)
        {
            this.viewport = viewport;
            this.picture = picture;
            this.placeholder = placeholder;
            this.read = read;
            Name = "studentVolumeOverlay";
            Visible = false;
            BackColor = Color.Black;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);

            mute = new VodButton { Name = "studentReceiveMute", Glyph = "volume-2",
                                   DarkSurface = true, BackColor = Color.Transparent };
            slider = new VodPlayerControls.VodVolumeSlider
            {
                Name = "studentReceiveVolume",
                AccessibleName = "수신 음량",
                AccessibleRole = AccessibleRole.Slider,
                MinValue = 0, MaxValue = 100, Value = 50,
                BackColor = Color.Transparent,
                Fill = VodPlayerControls.Blue,
                FillHover = VodPlayerControls.Blue,
                FillActive = VodPlayerControls.Blue,
                TrackColor = Color.FromArgb(160, 160, 160),
                LineSize = 3, DotSize = 10, DotSizeActive = 12,
                Cursor = Cursors.Hand,
                TabStop = true
            };
            // The glyph and tooltip come from the level read back after toggleMute, not from a
            // local state.
            mute.Click += delegate { toggleMute(); RefreshVolume(); };
            slider.ValueChanged += delegate
            {
                if (!synchronizing)
                {
                    apply(slider.Value);
                    RefreshVolume();
                }
            };
            Controls.Add(mute);
            Controls.Add(slider);
            viewport.Controls.Add(this);
            viewport.Layout += ArrangeOverlay;
            // Hover is tracked on every surface because moving from the viewport onto a child
            // control raises MouseLeave on the viewport.
            foreach (Control surface in new Control[] { viewport, picture, placeholder,
                                                        this, mute, slider })
            {
                surface.MouseEnter += SurfaceEnter;
                surface.MouseLeave += SurfaceLeave;
            }
            // When a drag or press ends, capture is lost, and the overlay rechecks whether the
            // cursor is still inside.
            slider.MouseCaptureChanged += SurfaceLeave;
            mute.MouseCaptureChanged += SurfaceLeave;
            RefreshVolume();
        }

        void SurfaceEnter(object sender, EventArgs args) { UpdateHover(true); }
        void SurfaceLeave(object sender, EventArgs args)
        {
            // A leave counts only when the cursor is really outside the viewport's client area, so
            // crossing between child controls does not hide the overlay.
            UpdateHover(viewport.Visible && viewport.ClientRectangle.Contains(
                viewport.PointToClient(Cursor.Position)));
        }

        internal void UpdateHover(bool inside)
        {
            // The overlay stays up while the slider or mute button holds capture, even if the
            // cursor has left the viewport.
            bool show = inside || slider.Capture || mute.Capture;
            if (show != Visible)
            {
                Visible = show;
                if (show)
                {
                    // Positions itself before coming to the front so it appears at the current
                    // bottom edge.
                    ArrangeOverlay(this, null);
                    BringToFront();
                }
            }
            if (show)
            {
                RefreshVolume();
                Invalidate(true);
            }
        }

        void RefreshVolume()
        {
            // Clamps read() to 0..100 before use; a level of 0 shows the muted glyph and name.
            int level = Math.Max(0, Math.Min(100, read()));
            synchronizing = true;
            try
            {
                slider.Value = level;
            }
            finally
            {
                synchronizing = false;
            }
            mute.Glyph = level == 0 ? "volume-x" : "volume-2";
            mute.AccessibleName = level == 0 ? "음소거 해제" : "음소거";
            tips.SetToolTip(mute, mute.AccessibleName + " · " + level + "%");
            slider.AccessibleDescription = "수신 음량 " + level + "% · 방향키 1%, PageUp/PageDown 10%";
        }

        void ArrangeOverlay(object sender, LayoutEventArgs args)
        {
            if (arranging) return;
            arranging = true;
            try
            {
                Control hScroll = viewport.Controls["screenHorizontalScroll"];
                Control vScroll = viewport.Controls["screenVerticalScroll"];
                // The width leaves out a visible vertical scrollbar, and the floor sits above a
                // visible horizontal one. Scrollbars are found by control name.
                int width = Math.Max(1, viewport.ClientSize.Width
                    - (vScroll != null && vScroll.Visible ? vScroll.Width : 0));
                int floor = viewport.ClientSize.Height
                    - (hScroll != null && hScroll.Visible ? hScroll.Height : 0);
                // The height is 48 px at 96 DPI, scaled by DeviceDpi (72 px at 144 DPI), and never
                // taller than the space above the floor.
                int height = Math.Min(Math.Max(1, floor),
                    (int)Math.Round(48 * DeviceDpi / 96f));
                SetBounds(0, Math.Max(0, floor - height), width, height);

                int pad = (int)Math.Round(8 * DeviceDpi / 96f);
                // The button is 36 px scaled, no taller than the overlay, and centered vertically.
                // The slider sits to its right, capped at 160 px scaled, and shrinks to fit with a
                // minimum of 1.
                int button = Math.Min(height, (int)Math.Round(36 * DeviceDpi / 96f));
                mute.SetBounds(pad, (height - button) / 2, button, button);
                slider.SetBounds(mute.Right + pad, (height - button) / 2,
                    Math.Max(1, Math.Min((int)Math.Round(160 * DeviceDpi / 96f),
                        width - mute.Right - pad * 2)), button);
            }
            finally
            {
                arranging = false;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Fakes transparency by drawing the part of the picture under the overlay, then dims
            // it with black at alpha 170.
            e.Graphics.Clear(viewport.BackColor);
            Image image = picture.Image;
            if (picture.Visible && image != null)
            {
                // Shifts the picture's position into overlay coordinates. Outside Zoom mode, the
                // image is drawn at its native size from the picture's top-left.
                Rectangle target = new Rectangle(picture.Left - Left, picture.Top - Top,
                                                 image.Width, image.Height);
                if (picture.SizeMode == PictureBoxSizeMode.Zoom)
                {
                    // Zoom fits the image while keeping its aspect and centers it. For example, a
                    // 1600x1200 image in an 800x450 box gives a ratio of min(0.5, 0.375) = 0.375,
                    // so it draws at 600x450 offset 100 px right.
                    float ratio = Math.Min(
                        (float)picture.ClientSize.Width / image.Width,
                        (float)picture.ClientSize.Height / image.Height);
                    target.Size = new Size((int)(image.Width * ratio),
                                           (int)(image.Height * ratio));
                    target.Offset((picture.ClientSize.Width - target.Width) / 2,
                                  (picture.ClientSize.Height - target.Height) / 2);
                }
                e.Graphics.DrawImage(image, target, new Rectangle(Point.Empty, image.Size),
                                     GraphicsUnit.Pixel);
            }
            using (SolidBrush shade = new SolidBrush(Color.FromArgb(170, Color.Black)))
            {
                e.Graphics.FillRectangle(shade, ClientRectangle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the handlers from the viewport, picture and placeholder, which hold
                // references to this overlay's methods, and disposes the tooltip it owns.
                viewport.Layout -= ArrangeOverlay;
                foreach (Control surface in new Control[] { viewport, picture, placeholder,
                                                            this, mute, slider })
                {
                    surface.MouseEnter -= SurfaceEnter;
                    surface.MouseLeave -= SurfaceLeave;
                }
                slider.MouseCaptureChanged -= SurfaceLeave;
                mute.MouseCaptureChanged -= SurfaceLeave;
                tips.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
