using AntdUI;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Button = System.Windows.Forms.Button;
using Panel = System.Windows.Forms.Panel;

namespace LansaLin
{
    /// <summary>
    /// Enable sets AntdUI's global options and hooks Application.Idle, so each open form is styled
    /// once by ApplyForm and its buttons are compacted once. The static sets and dictionary below
    /// record what has already been handled, because the idle pass repeats many times.
    /// </summary>
    internal static class ModernTheme
    {
        private static readonly Color CanvasColor = StudioPalette.Canvas;
        private static readonly Color SurfaceColor = Color.FromArgb(255, 255, 255);
        private static readonly Color TextColor = Color.FromArgb(31, 41, 55);
        private static readonly Color BorderColor = Color.FromArgb(218, 224, 232);
        private static readonly Font UiFont = DefaultUiFont.Regular;
        /// <summary>
        /// Holds forms already passed to ApplyForm; each entry is removed on FormClosed.
        /// </summary>
        private static readonly HashSet<Form> ThemedForms = new HashSet<Form>();
        /// <summary>
        /// A single renderer instance is shared by every styled ToolStrip.
        /// </summary>
        private static readonly ToolStripRenderer ToolStripRenderer = new ModernToolStripRenderer();
        /// <summary>
        /// Maps each form that has exterior edges to its repaint action, so a second border request
        /// repaints the existing panels instead of adding four more. The entry is removed when the
        /// form is disposed.
        /// </summary>
        private static readonly Dictionary<Form, Action> BorderedForms = new Dictionary<Form, Action>();
        /// <summary>
        /// Ensures each button is shrunk only once, even though CompactButtons runs on every idle
        /// pass; the entry is removed on Disposed.
        /// </summary>
        private static readonly HashSet<Control> CompactedButtons = new HashSet<Control>();
        /// <summary>
        /// Controls tagged with either value keep their own font in NormalizeUiFonts, but their
        /// children are still normalized.
        /// </summary>
        internal const string ConsoleHeadingTag = "studioConsoleHeading";
        internal const string ConsoleTextTag = "studioConsoleText";

        private static Color AccentColor => StudioPalette.Accent;

        /// <summary>
        /// Logical client sizes at 96 DPI, which ApplyPopupSize scales to the form's DPI; unlisted
        /// roles get 320x310.
        /// </summary>
        internal static Size GetPopupSize(UiPopupRole role) {
            switch (role) {
            case UiPopupRole.Settings: return new Size(560, 340);
            case UiPopupRole.Account: return new Size(360, 400);
            case UiPopupRole.Participants: return new Size(360, 340);
            case UiPopupRole.Phrase: return new Size(520, 420);
            case UiPopupRole.Chat: return new Size(300, 420);
            case UiPopupRole.Whisper: return new Size(420, 480);
            case UiPopupRole.Update: return new Size(480, 360);
            default: return new Size(320, 310);
            }
        }

        /// <summary>
        /// Prefers placing the popup 6 px above the anchor and falls back to 6 px below when that
        /// would cross the top of the work area, then clamps both axes into the work area. For
        /// example, a 360x420 popup with its anchor at left 1800, top 300, on a 1920-wide area
        /// starting at 0: above is -126, so y becomes anchor.Bottom+6, and x becomes min(1800,
        /// 1560) = 1560.
        /// </summary>
        internal static Rectangle GetAnchoredPopupBounds(Rectangle anchor, Size size, Rectangle work) {
            int above = anchor.Top - size.Height - 6, x = Math.Max(work.Left,
                Math.Min(anchor.Left, work.Right - size.Width));
            int y = above >= work.Top ? above : anchor.Bottom + 6;
            return new Rectangle(x, Math.Max(work.Top, Math.Min(y, work.Bottom - size.Height)),
                size.Width, size.Height);
        }

        /// <summary>
        /// Reads popup.Size, so the popup's final size (for example from ApplyPopupSize) must be
        /// set first for the placement to fit. A Manual start position makes the Location take
        /// effect when the popup is shown.
        /// </summary>
        internal static void PositionPopupNear(Form popup, Control anchor) {
            if (anchor == null || anchor.IsDisposed) {
                return;
            }
            Rectangle screen = anchor.RectangleToScreen(anchor.ClientRectangle);
            Rectangle bounds = GetAnchoredPopupBounds(screen, popup.Size,
                System.Windows.Forms.Screen.FromControl(anchor).WorkingArea);
            popup.StartPosition = FormStartPosition.Manual;
            popup.Location = bounds.Location;
        }

        /// <summary>
        /// Scales the logical size by DeviceDpi/96 and caps the client size at the work area minus
        /// the chrome and a 24 px margin. For example, Phrase at 144 DPI asks for 780x630.
        /// MinimumSize is cleared first so that an earlier minimum cannot block a smaller client
        /// size. Whisper's minimum is set before sizing; Participants and Chat get theirs
        /// afterwards, capped at the resulting form size.
        /// </summary>
        internal static void ApplyPopupSize(Form form, UiPopupRole role) {
            Size logicalSize = GetPopupSize(role);
            float scale = form.DeviceDpi / 96f;
            Rectangle work = System.Windows.Forms.Screen.FromControl(form.Owner ?? form).WorkingArea;
            // Chrome is the border and title-bar overhead between the outer size and the client
            // size.
            Size chrome = new Size(form.Width - form.ClientSize.Width,
                form.Height - form.ClientSize.Height);
            form.MinimumSize = Size.Empty;
            if (role == UiPopupRole.Whisper) {
                form.MinimumSize = new Size(Math.Min((int)Math.Round(360 * scale) + chrome.Width,
                    Math.Max(1, work.Width - 24)), Math.Min((int)Math.Round(320 * scale) + chrome.Height,
                    Math.Max(1, work.Height - 24)));
            }
            form.ClientSize = new Size(Math.Min((int)Math.Round(logicalSize.Width * scale),
                Math.Max(1, work.Width - chrome.Width - 24)), Math.Min((int)Math.Round(logicalSize.Height * scale),
                Math.Max(1, work.Height - chrome.Height - 24)));
            if (role == UiPopupRole.Participants || role == UiPopupRole.Chat) {
                form.MinimumSize = new Size(Math.Min(form.Width, (int)Math.Round(280 * scale) + chrome.Width),
                    Math.Min(form.Height, (int)Math.Round(240 * scale) + chrome.Height));
            }
        }

        internal static Font CreateTextFont(UiTextRole role) {
            var size = 9.75f; var style = FontStyle.Regular;
            return CreateUiFont(size, style);
        }

        internal static Font CreateUiFont(float size = 9.75f, FontStyle style = FontStyle.Regular) {
            return DefaultUiFont.Create(9.75f, style);
        }

        internal static void DrawUiText(Graphics graphics, string text, Font font,
            Rectangle bounds, Color color, bool centered) {
            CssTypography.Draw(graphics, text, font, bounds, color, centered, false, true);
        }

        /// <summary>
        /// Backslashes are escaped before quotes so the backslash added for a quote is not doubled;
        /// O'Font becomes O\'Font, ready for a single-quoted CSS string.
        /// </summary>
        internal static string CssFontFamily
        {
            get
            {
                return UiFont.Name.Replace("\\", "\\\\").Replace("'", "\\'");
            }
        }

        /// <summary>
        /// Each call adds another Idle handler alongside setting AntdUI's global light mode,
        /// primary colour, DPI mode and text rendering.
        /// </summary>
        internal static void Enable()
        {
            AntdUI.Localization.Provider = new KoreanLocalization();
            AntdUI.Config.Mode = TMode.Light;
            Style.SetPrimary(StudioPalette.Accent);
            AntdUI.Config.DpiMode = DpiMode.Compatible;
            AntdUI.Config.Animation = true;
            AntdUI.Config.ShadowEnabled = true;
            AntdUI.Config.FocusBorderEnabled = true;
            AntdUI.Config.TextRenderingHighQuality = false;
            AntdUI.Config.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            // Idle fires whenever the message queue empties, so new forms are styled soon after
            // they appear without having to opt in.
            Application.Idle += ApplyOpenForms;
        }

        /// <summary>
        /// AntdUI layered forms are skipped. CompactButtons runs on every pass so that buttons
        /// added later are caught. Adding the form to ThemedForms here first makes ApplyForm's own
        /// Add return false, so FormClosed is subscribed only once.
        /// </summary>
        private static void ApplyOpenForms(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is AntdUI.ILayeredForm)
                {
                    continue;
                }

                CompactButtons(form);
                if (ThemedForms.Add(form))
                {
                    ApplyForm(form);
                    form.FormClosed += RemoveClosedForm;
                }
            }
        }

        private static void RemoveClosedForm(object sender, FormClosedEventArgs e)
        {
            Form form = sender as Form;
            if (form != null)
            {
                ThemedForms.Remove(form);
            }
        }

        /// <summary>
        /// Can also be called directly; it registers the form, so the idle pass will not style it
        /// again. Region selector, screen and whiteboard forms get scrollbars only. frmConfig gets
        /// its border and fonts, plus a header when it is top-level. frmMain gets colours and
        /// sizing only. Other AntdUI windows lose their native border and stay resizable unless
        /// they are message boxes.
        /// </summary>
        internal static void ApplyForm(Form form)
        {
            Style.SetPrimary(StudioPalette.Accent);
            if (ThemedForms.Add(form))
            {
                form.FormClosed += RemoveClosedForm;
            }
            StudioScrollbars.Attach(form);
            if (form is RegionSelectorForm || form is frmScreen || form is WhiteboardOverlay)
            {
                return;
            }
            ApplyExteriorBorder(form);
            NormalizeUiFonts(form.Controls);

            if (form is frmConfig)
            {
                if (form.TopLevel)
                {
                    AddWindowHeader(form);
                    // Index 0 is the front of the z-order, which docks last, so the menu page
                    // fills the space left below the header.
                    form.Controls.SetChildIndex(form.Controls["studioMenuPage"], 0);
                }
                return;
            }

            form.Font = UiFont;
            form.BackColor = CanvasColor;
            form.ForeColor = TextColor;
            if (form is frmMain)
            {
                ApplyMainWindowSize(form);
                return;
            }
            else if (form is AntdUI.Window antduiWindow)
            {
                antduiWindow.FormBorderStyle = FormBorderStyle.None;
                antduiWindow.BorderColor = SystemColors.ActiveBorder;
                antduiWindow.Resizable = !(form is frmMsgbox);
            }
            AddWindowHeader(form);
            if (form is frmPhrase)
            {
                ApplyPopupSize(form, UiPopupRole.Phrase);
            }
            ApplyControls(form.Controls);
        }

        /// <summary>
        /// Shrinks every ButtonBase or AntdUI.Button to 90% of its size, never below 24 px, once
        /// per control, then recurses. Console-style StudioButtons and everything inside them are
        /// skipped. For an undocked 100x40 button at (10,10), the compact size is 90x36 and the
        /// button moves to (15,12) to stay centred. Left/Right-docked buttons shrink only in width,
        /// Top/Bottom-docked buttons only in height, and Fill-docked buttons instead get 2 px more
        /// margin on each side.
        /// </summary>
        internal static void CompactButtons(Control root)
        {
            foreach (Control control in root.Controls)
            {
                if (control is StudioButton studioButton && studioButton.ConsoleStyle)
                {
                    continue;
                }
                if ((control is ButtonBase || control is AntdUI.Button) && CompactedButtons.Add(control)) {
                    control.Disposed += (a, b) => CompactedButtons.Remove(control);
                    int compactWidth = Math.Max(24, (int)Math.Round(control.Width * 0.9));
                    int compactHeight = Math.Max(24, (int)Math.Round(control.Height * 0.9));
                    if (control.Dock == DockStyle.Fill)
                    {
                        control.Margin = new Padding(control.Margin.Left + 2, control.Margin.Top + 2,
                            control.Margin.Right + 2, control.Margin.Bottom + 2);
                    }
                    else
                    {
                        if (control.Dock == DockStyle.None)
                        {
                            control.Left += (control.Width - compactWidth) / 2;
                            control.Top += (control.Height - compactHeight) / 2;
                            control.Width = compactWidth;
                        }
                        if (control.Dock == DockStyle.Left || control.Dock == DockStyle.Right)
                        {
                            control.Width = compactWidth;
                        }
                        else
                        {
                            control.Height = compactHeight;
                        }
                    }
                }

                CompactButtons(control);
            }
        }

        internal static void ApplyExteriorBorder(Form form) {
            ApplyExteriorBorderCore(form, false);
        }

        internal static void ApplyReceiverExteriorBorder(Form form) {
            ApplyExteriorBorderCore(form, true);
        }

        /// <summary>
        /// Non-top-level forms and frmMain are skipped, as is frmScreen unless the receiver variant
        /// is used. The border is drawn twice: by four 1 px panels kept in front of the client
        /// edges, and by a painted rectangle. A padding of at least 1 keeps docked children off the
        /// line.
        /// </summary>
        private static void ApplyExteriorBorderCore(Form form, bool receiver) {
            if (!form.TopLevel || form is frmMain || (form is frmScreen && !receiver)) {
                return;
            }
            StudentReceiverWindowStyle.UseSquareCorners(form);
            if (BorderedForms.TryGetValue(form, out Action existingRepaint)) {
                existingRepaint();
                return;
            }
            const int edgeThickness = 1;
            // A form's own edge lies outside ClientSize. Reserve and draw a client-edge viewport
            // so the graphite line spans every side at the top-left/bottom-right corners.
            form.Padding = new Padding(Math.Max(edgeThickness, form.Padding.Left),
                Math.Max(edgeThickness, form.Padding.Top),
                Math.Max(edgeThickness, form.Padding.Right),
                Math.Max(edgeThickness, form.Padding.Bottom));
            Panel[] edges = new Panel[4];
            for (int index = 0; index < edges.Length; index++) {
                edges[index] = new Panel {
                    Name = "modernExteriorEdge" + index, Enabled = false,
                    BackColor = SystemColors.ActiveBorder, TabStop = false
                };
                form.Controls.Add(edges[index]);
            }
            // Setting Padding or Bounds inside layoutEdges raises Layout again; this flag stops
            // that from re-entering layoutEdges.
            bool layingOut = false;
            Action layoutEdges = () => {
                if (layingOut || form.IsDisposed) {
                    return;
                }
                layingOut = true;
                try {
                    // If Padding has been lowered below the edge thickness since installation, it
                    // is raised back before the edges are placed.
                    if (form.Padding.Left < edgeThickness || form.Padding.Top < edgeThickness
                        || form.Padding.Right < edgeThickness || form.Padding.Bottom < edgeThickness) {
                        form.Padding = new Padding(Math.Max(edgeThickness, form.Padding.Left),
                            Math.Max(edgeThickness, form.Padding.Top),
                            Math.Max(edgeThickness, form.Padding.Right),
                            Math.Max(edgeThickness, form.Padding.Bottom));
                    }
                    int width = form.ClientSize.Width;
                    int height = form.ClientSize.Height;
                    // The panels are top, bottom, left and right in that order; for a 300x200
                    // client they are (0,0,300,1), (0,199,300,1), (0,0,1,200) and (299,0,1,200).
                    edges[0].Bounds = new Rectangle(0, 0, width, edgeThickness);
                    edges[1].Bounds = new Rectangle(0, Math.Max(0, height - edgeThickness),
                        width, edgeThickness);
                    edges[2].Bounds = new Rectangle(0, 0, edgeThickness, height);
                    edges[3].Bounds = new Rectangle(Math.Max(0, width - edgeThickness), 0,
                        edgeThickness, height);
                    // Brings the edges above any sibling added or reordered since the last layout.
                    foreach (Panel edge in edges) {
                        edge.BringToFront();
                    }
                } finally {
                    layingOut = false;
                }
            };
            form.HandleCreated += (sender, e) => StudentReceiverWindowStyle.UseSquareCorners(form);
            form.Shown += (sender, e) => {
                StudentReceiverWindowStyle.UseSquareCorners(form);
                layoutEdges();
            };
            form.Layout += (sender, e) => layoutEdges();
            form.ClientSizeChanged += (sender, e) => layoutEdges();
            // Re-reads the current ActiveBorder colour, re-places the edges and invalidates the
            // form. It runs when the form is activated or deactivated, and on ControlAdded, since
            // a new child could cover the edges.
            Action repaint = () => {
                if (form is AntdUI.Window modernWindow) {
                    modernWindow.BorderColor = SystemColors.ActiveBorder;
                }
                foreach (Panel edge in edges) {
                    edge.BackColor = SystemColors.ActiveBorder;
                }
                layoutEdges();
                form.Invalidate();
            };
            BorderedForms.Add(form, repaint);
            form.ControlAdded += (sender, e) => repaint();
            form.Paint += (sender, e) => {
                // Below 2 px, the width-1 or height-1 rectangle would be empty or negative, so
                // nothing is drawn.
                if (form.ClientSize.Width < 2 || form.ClientSize.Height < 2) {
                    return;
                }
                using (Pen pen = new Pen(SystemColors.ActiveBorder)) {
                    e.Graphics.DrawRectangle(pen, 0, 0, form.ClientSize.Width - 1, form.ClientSize.Height - 1);
                }
            };
            form.Activated += (sender, e) => repaint();
            form.Deactivate += (sender, e) => repaint();
            form.Disposed += (sender, e) => BorderedForms.Remove(form);
            repaint();
        }

        /// <summary>
        /// Adds a 42 px AntdUI PageHeader to AntdUI windows other than frmScreen. The name check
        /// makes repeated calls harmless, and TextChanged keeps the header title in step with the
        /// form.
        /// </summary>
        internal static void AddWindowHeader(Form form) {
            if (form.Controls["modernWindowHeader"] != null) {
                return;
            }
            if (!(form is AntdUI.Window window)) {
                return;
            }
            if (form is frmScreen) {
                return;
            }
            var header = new AntdUI.PageHeader
            {
                Name = "modernWindowHeader",
                Text = form.Text,
                Dock = DockStyle.Top,
                Height = 42,
                DragMove = true,
                ShowButton = true,
                MinimizeBox = form.MinimizeBox,
                MaximizeBox = form.MaximizeBox,
                EnableDoubleClickMaximize = form.MaximizeBox,
                EnableButtonTooltip = true,
                UseTitleFont = false,
                UseTextBold = true,
                BackColor = StudioPalette.TitleBar,
                DividerShow = true,
                DividerColor = StudioPalette.TitleBarDivider
            };
            form.TextChanged += (sender, e) => header.Text = form.Text;
            // The header is sent to the back so that it docks first and sits above other
            // top-docked controls.
            form.Controls.Add(header); header.SendToBack();
            if (form is frmMsgbox) {
                form.Controls.SetChildIndex(form.Controls["panel1"], 0);
            }
            // Undocked frmPhrase controls are moved down by the header height so the header does
            // not cover them, and tlpControl is docked to the bottom.
            if (form is frmPhrase) {
                foreach (Control control in form.Controls) {
                    if (control != header && control.Name != "tlpControl")
                        control.Top += header.Height;
                }
                form.Controls["tlpControl"].Dock = DockStyle.Bottom;
            }
        }

        /// <summary>
        /// Teachers get 1280x820 and everyone else 880x680, each capped by the working area and
        /// then centred. For example, a teacher on a 1366x728 area gets 1280x728 at an offset of
        /// (43,0). Only teachers get a maximize box.
        /// </summary>
        private static void ApplyMainWindowSize(Form form) {
            var work = System.Windows.Forms.Screen.FromControl(form).WorkingArea;
            int width = Math.Min(Config.IsTeacher ? 1280 : 880, work.Width), height = Math.Min(Config.IsTeacher ? 820 : 680, work.Height);
            form.Size = new Size(width, height);
            form.Location = new Point(work.Left + Math.Max(0, (work.Width - width) / 2),
                work.Top + Math.Max(0, (work.Height - height) / 2));
            form.MaximizeBox = Config.IsTeacher;
        }

        /// <summary>
        /// Replaces any font that is not the UI family, not exactly 9.75 pt, or not regular.
        /// ToolStrip items are not child controls, so they are normalized separately.
        /// </summary>
        private static void NormalizeUiFonts(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (control.Tag as string == ConsoleHeadingTag || control.Tag as string == ConsoleTextTag)
                {
                    NormalizeUiFonts(control.Controls);
                    continue;
                }
                Font font = control.Font;
                bool uiSize = font.SizeInPoints == 9.75f;
                if (font.Name != UiFont.Name || !uiSize || font.Style != FontStyle.Regular)
                {
                    float size = uiSize ? 9.75f : 9.75f;
                    control.Font = CreateUiFont(size, FontStyle.Regular);
                }

                if (control is ToolStrip strip)
                {
                    NormalizeMenuFonts(strip.Items);
                }
                NormalizeUiFonts(control.Controls);
            }
        }

        /// <summary>
        /// Recurses into drop-down submenus so that nested menu items get the same font.
        /// </summary>
        private static void NormalizeMenuFonts(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                if (item.Font.Name != UiFont.Name ||
                    item.Font.SizeInPoints != 9.75f || item.Font.Style != FontStyle.Regular)
                {
                    item.Font = CreateUiFont(9.75f, FontStyle.Regular);
                }
                if (item is ToolStripDropDownItem dropDownItem && dropDownItem.HasDropDownItems)
                {
                    NormalizeMenuFonts(dropDownItem.DropDownItems);
                }
            }
        }

        /// <summary>
        /// Exterior edge panels are skipped so that their border colour is not overwritten with the
        /// surface colour. TableLayoutPanel is tested before Panel because it derives from it;
        /// layout tables get the canvas colour while other panels get the surface colour. Every
        /// control's children are styled recursively.
        /// </summary>
        private static void ApplyControls(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (control.Name.StartsWith("modernExteriorEdge", StringComparison.Ordinal)) {
                    continue;
                }
                control.Font = UiFont;
                control.ForeColor = TextColor;
                if (control is ToolStrip strip)
                {
                    ApplyToolStrip(strip);
                }
                else if (control is TableLayoutPanel)
                {
                    control.BackColor = CanvasColor;
                }
                else if (control is FlowLayoutPanel || control is Panel || control is SplitContainer)
                {
                    // The chat input surface uses the same light grey as the chat text box in
                    // ApplyTextBox.
                    control.BackColor = control.Name == "chatInputSurface"
                        ? Color.FromArgb(247, 247, 247) : SurfaceColor;
                }
                else if (control is ListView listView)
                {
                    ApplyListView(listView);
                }
                else if (control is TextBoxBase textBox)
                {
                    ApplyTextBox(textBox);
                }
                else if (control is ComboBox comboBox)
                {
                    comboBox.FlatStyle = FlatStyle.Flat;
                    control.BackColor = SurfaceColor;
                }
                else if (control is Button button)
                {
                    ApplyButton(button);
                }
                else if (control is GroupBox)
                {
                    control.BackColor = SurfaceColor;
                }

                if (control.HasChildren)
                {
                    ApplyControls(control.Controls);
                }
            }
        }

        /// <summary>
        /// Margins and padding are set only on top-level items, not on drop-down children.
        /// </summary>
        private static void ApplyToolStrip(ToolStrip strip)
        {
            strip.Renderer = ToolStripRenderer;
            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.BackColor = SurfaceColor;
            strip.ForeColor = TextColor;
            strip.Padding = new Padding(6, 3, 6, 3);
            strip.ImageScalingSize = new Size(20, 20);
            foreach (ToolStripItem item in strip.Items)
            {
                item.ForeColor = TextColor;
                item.Margin = new Padding(2, 1, 2, 1);
                item.Padding = new Padding(4, 2, 4, 2);
            }
        }

        private static void ApplyListView(ListView listView)
        {
            listView.BackColor = SurfaceColor;
            listView.ForeColor = TextColor;
            listView.BorderStyle = BorderStyle.None;
            listView.FullRowSelect = true;
            listView.HideSelection = false;
        }

        /// <summary>
        /// The NativeChatInput named studioLectureTitleInput gets the raised surface, and every
        /// other NativeChatInput gets light grey; both are borderless. All other text boxes are
        /// white with a single-line border.
        /// </summary>
        private static void ApplyTextBox(TextBoxBase textBox)
        {
            bool studioInput = textBox is NativeChatInput && textBox.Name == "studioLectureTitleInput";
            bool chatInput = textBox is NativeChatInput && !studioInput;
            textBox.BackColor = studioInput
                ? StudioPalette.SurfaceRaised : chatInput ? Color.FromArgb(247, 247, 247) : SurfaceColor;
            textBox.ForeColor = TextColor;
            textBox.BorderStyle = chatInput || studioInput
                ? BorderStyle.None : BorderStyle.FixedSingle;
        }

        private static void ApplyButton(Button button)
        {
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = BorderColor;
            // Cancel buttons are white with dark text; every other button gets the accent fill
            // with white text.
            button.BackColor = button.DialogResult == DialogResult.Cancel ? SurfaceColor : AccentColor;
            button.ForeColor = button.DialogResult == DialogResult.Cancel ? TextColor : Color.White;
            button.UseVisualStyleBackColor = false;
        }

        /// <summary>
        /// Gives Korean labels for AntdUI's window-button keys; any other key is returned
        /// unchanged.
        /// </summary>
        private sealed class KoreanLocalization : ILocalization
        {
            public string GetLocalizedString(string key)
            {
                switch (key)
                {
                    case "Close": return "닫기";
                    case "Minimize": return "최소화";
                    case "Maximize": return "최대화";
                    case "Restore": return "복원";
                    case "Full": return "전체 화면";
                    default: return key;
                }
            }
        }
    }
}
