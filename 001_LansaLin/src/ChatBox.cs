/*
 * A WinForms user control for a lecture chat pane. It covers the message lists, the notice strip,
 * the input row, teacher text formatting, quoted replies, the emoji picker and one-to-one whisper
 * windows. The constructor builds the designer layout and then ApplySimpleModernStyle rebuilds
 * much of it: it swaps the WebBrowser views for NativeChatList controls, replaces the context
 * menu, wraps the input in a new surface and adds the formatting, reply and latest-message bars.
 * Outgoing text goes from an Enter key or the send button through ChatInput and SendChat to
 * SendChatEvent. Init must supply the ChatView before any menu or toolbar action, because most
 * handlers call it without a null check. Font bold, colour and family are shared fields;
 * ChatFontSetting persists them and UpdateChatFormatting applies them.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LansaLin;

/// <summary>
/// Hosts the whole chat pane. It talks to the server through ClientVar.myClient.SendCommand and
/// reads role flags from Config, such as IsTeacher and IsSubTeacher.
/// </summary>
internal class ChatBox : UserControl
{
    /// <summary>
    /// Signature of the pop-out callback. ChatPop invokes it with no arguments.
    /// </summary>
    public delegate void ChatPopupDelegate();

    /// <summary>
    /// Signature of the send callback. It receives the final text, after any reply quote has been
    /// prepended and any teacher font markup has been applied.
    /// </summary>
    public delegate void SendChatDelegate(string msg);

    /// <summary>
    /// A plain delegate field rather than an event, so an owner assigns it directly. ChatPop checks
    /// it for null, so a click with no listener does nothing.
    /// </summary>
    public ChatPopupDelegate ChatPopupEvent;

    /// <summary>
    /// SendChat invokes this after all rewriting. When it is null, the composed message is
    /// discarded without any notice to the user.
    /// </summary>
    public SendChatDelegate SendChatEvent;

    /// <summary>
    /// Backing field for SplitView. UpdateLatestChatButton also reads it to decide whether the
    /// second list's pending count is added to the total.
    /// </summary>
    private bool splitView;

    /// <summary>
    /// Set only by Init. NativeMessageClick and OnFontChanged guard against null, but the toolbar
    /// and menu handlers dereference it directly.
    /// </summary>
    private ChatView myChatView;

    /// <summary>
    /// Every keystroke, send, reply start and emoji insertion sets this flag back to false.
    /// </summary>
    private bool myChatReset;

    /// <summary>
    /// Loaded from the chatFontBold setting in Init. The font menu, the picker's bold button and
    /// the formatting bar toggle it, and ChatFontSetting writes it back.
    /// </summary>
    private bool chatFontBold;

    /// <summary>
    /// Created in ReplaceChatInputIcons. SetChatInputLock and ChatMutallUI keep it enabled or
    /// disabled in step with txtChatInput.
    /// </summary>
    private StudioButton modernSendButton;

    /// <summary>
    /// Paints a one-pixel border in the system ActiveBorder colour around the drop-downs made by
    /// CreateChatPickerPopup. That popup also gets a one-pixel padding, so the hosted panel sits
    /// inside the line.
    /// </summary>
    private sealed class ChatPickerBorderRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            using (Pen pen = new(SystemColors.ActiveBorder))
            {
                // Subtracting one from the width and height keeps the right and bottom edges of
                // the rectangle inside the strip's client area.
                e.Graphics.DrawRectangle(pen, 0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
            }
        }
    }

    /// <summary>
    /// Raised after a whisper window is shown and again after one closes, so listeners can re-query
    /// IsWhisperOpen.
    /// </summary>
    internal event Action WhisperStateChanged;

    /// <summary>
    /// A null recipient returns false before ContainsKey, which would otherwise throw for a null
    /// key.
    /// </summary>
    internal bool IsWhisperOpen(string recipient)
    {
        return recipient != null && this.whisperWindows.ContainsKey(recipient);
    }

    /// <summary>
    /// Toggles the window for the recipient: it closes an open one, or otherwise goes through the
    /// permission check in ChatWhisperOn. The recipient must not be null, because
    /// Dictionary.TryGetValue throws on a null key.
    /// </summary>
    internal void ToggleWhisperChat(string recipient)
    {
        if (this.whisperWindows.TryGetValue(recipient, out WhisperChatWindow window))
        {
            // The window's FormClosed handler removes the dictionary entry and raises
            // WhisperStateChanged, so nothing else is needed here.
            window.Close();
            return;
        }

        this.ChatWhisperOn(recipient);
    }

    /// <summary>
    /// Checks whether a whisper may be sent. The result is false in VOD mode, with no ready client,
    /// for an empty name, or for one's own alias. Teachers may whisper anyone. Other users need
    /// AllowWhisper, plus either AllowWhisperStudent2Student or the teacher's alias as recipient.
    /// For example, with AllowWhisper on and student-to-student off, a student may whisper
    /// TeacherAlias but not a classmate.
    /// </summary>
    private bool CanWhisperTo(string recipient)
    {
        if (Config.VodMode || ClientVar.myClient == null || !ClientVar.myClient.IsReady ||
            string.IsNullOrEmpty(recipient) || recipient == ClientVar.myClient.MyUserAlias)
        {
            return false;
        }

        if (Config.IsTeacher)
        {
            return true;
        }

        return ClientVar.myClient.LectureInfo.AllowWhisper &&
            (ClientVar.myClient.LectureInfo.AllowWhisperStudent2Student ||
            recipient == ClientVar.myClient.TeacherAlias);
    }

    /// <summary>
    /// A null or empty recipient closes every open whisper window. The values are copied with
    /// ToArray first, because each Close removes its own entry while the loop would otherwise still
    /// be enumerating the dictionary.
    /// </summary>
    public void ChatWhisperOn(string recipient)
    {
        if (string.IsNullOrEmpty(recipient))
        {
            foreach (WhisperChatWindow window in this.whisperWindows.Values.ToArray())
            {
                window.Close();
            }

            return;
        }

        // Refusal is silent: no window opens and no message is shown.
        if (!this.CanWhisperTo(recipient))
        {
            return;
        }
        this.OpenWhisperWindow(recipient, true);
    }

    /// <summary>
    /// Returns the window for the recipient, creating and showing one if needed. When focus is
    /// true, an existing window is activated and its input focused; when focus is false, an
    /// existing window is left as it is.
    /// </summary>
    private WhisperChatWindow OpenWhisperWindow(string recipient, bool focus)
    {
        if (this.whisperWindows.TryGetValue(recipient, out WhisperChatWindow existingWindow))
        {
            if (focus)
            {
                existingWindow.Activate();
                existingWindow.Input.Focus();
            }

            return existingWindow;
        }

        // The send callback checks CanWhisperTo again on every send, so a permission revoked while
        // the window is open blocks later sends. Students' text passes through DisableTags and
        // teachers' text gets font markup. Text that is empty or whitespace after that step, or a
        // SendCommand that throws, returns false to the window.
        WhisperChatWindow window = new(recipient, text =>
        {
            if (!this.CanWhisperTo(recipient))
            {
                return false;
            }
            if (!Config.IsTeacher && !Config.IsSubTeacher)
            {
                text = ChatView.DisableTags(text);
            }
            else
            {
                text = this.FormatOutgoingChatMessage(text);
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            try
            {
                // The payload is the recipient, one space, then the text. For recipient "kim" and
                // text "hi" this sends "kim hi".
                ClientVar.myClient.SendCommand(CHAT_COMMAND.WHISPER,
                    recipient + " " + text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }, focus);

        // The dictionary key is the exact recipient string, which uses the ordinal comparer
        // declared below.
        this.whisperWindows.Add(recipient, window);
        // Added to components so that disposing this control also disposes any whisper window
        // still open.
        this.components.Add(window);
        // On close, the handler wipes the input text, its undo buffer and the message list, and
        // then removes the entry and the component. Because of this cleanup, a later whisper to
        // the same recipient starts with a fresh window.
        window.FormClosed += (_, __) =>
        {
            window.Input.Clear();
            window.Input.ClearUndo();
            window.Messages.ClearMessages();
            this.whisperWindows.Remove(recipient);
            this.components.Remove(window);
            this.WhisperStateChanged?.Invoke();
        };
        // The window is shown with this control's form as owner.
        window.Show(this.FindForm());
        this.WhisperStateChanged?.Invoke();
        if (focus)
        {
            window.Input.Focus();
        }

        return window;
    }

    /// <summary>
    /// Routes an incoming whisper to the right window. When the message's UserKey is this client's
    /// own key, the partner is RecvUserLoginId; otherwise it is the sender's UserLoginId. The
    /// window opens without focus, so incoming traffic does not take the caret, and no CanWhisperTo
    /// check applies on this path.
    /// </summary>
    internal void ReceiveWhisper(ChatOutputStruct message)
    {
        string partner = message.UserKey == ClientVar.myClient.MyUserKey
            ? message.RecvUserLoginId
            : message.UserLoginId;
        this.OpenWhisperWindow(partner, false).AddMessage(message);
    }

    /// <summary>
    /// Empties the history of every open window but leaves the windows open.
    /// </summary>
    internal void ClearWhisperHistory()
    {
        foreach (WhisperChatWindow window in this.whisperWindows.Values)
        {
            window.Messages.ClearMessages();
        }
    }

    /// <summary>
    /// Closes the windows whose recipient no longer passes CanWhisperTo. The keys are snapshotted
    /// first, because each Close removes its entry.
    /// </summary>
    internal void RefreshWhisperPermissions()
    {
        foreach (string recipient in this.whisperWindows.Keys.ToArray())
        {
            if (!this.CanWhisperTo(recipient))
            {
                this.whisperWindows[recipient].Close();
            }
        }
    }

    /// <summary>
    /// Exposes the notice row so the hosting layout can place or measure it.
    /// </summary>
    internal Control NoticeDisplayRow => this.panelChatNotice;

    /// <summary>
    /// The setter does nothing when the value is unchanged. Otherwise it shows or collapses the
    /// second split panel and swaps the toolbar icon. The split button does not set this property
    /// itself; tsbChatSplit_Click passes the request to the ChatView.
    /// </summary>
    public bool SplitView
    {
        get
        {
            return this.splitView;
        }
        set
        {
            if (this.splitView == value)
            {
                return;
            }
            this.splitView = value;
            if (this.splitView)
            {
                this.spcChatBox.Panel2Collapsed = false;
                this.tsbChatSplit.Image = LansaLinRes.icon_wb_chatmode_lecturer;
                return;
            }
            this.spcChatBox.Panel2Collapsed = true;
            this.tsbChatSplit.Image = LansaLinRes.icon_wb_chatmode_vertical;
        }
    }

    /// <summary>
    /// An ordinal comparer makes the recipient keys case-sensitive and culture-independent.
    /// </summary>
    private readonly Dictionary<string, WhisperChatWindow> whisperWindows = new(StringComparer.Ordinal);

    /// <summary>
    /// A default that stands only until Init reads the saved colour.
    /// </summary>
    private Color chatFontColor = StudioPalette.TeacherChatText;

    /// <summary>
    /// Init resets this to the same default UI font name, and UpdateChatFormatting may replace it
    /// with the first family in the list.
    /// </summary>
    private string chatFamilyName = DefaultUiFont.Regular.Name;

    /// <summary>
    /// Order matters here. InitializeComponent creates the designer controls that
    /// ApplySimpleModernStyle then restyles, removes or replaces. The loops add quick-answer
    /// buttons "1" to "7", then "Y" and "N". Each one sends its own text through
    /// tsbChatPhraseItem_Click, which the phrase strip hides after restyling.
    /// </summary>
    public ChatBox()
    {
        InitializeComponent();
        this.ApplySimpleModernStyle();
        for (int i = 1; i < 8; i++)
        {
            ToolStripButton chatButton = new ToolStripButton(
                i.ToString(), null, this.tsbChatPhraseItem_Click);
            chatButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            chatButton.ForeColor = Color.Black;
            chatButton.ToolTipText = Resource.String("quick_answer");
            this.tsrChatPhrase.Items.Add(chatButton);
        }
        // Two more quick answers follow the seven numbered ones, giving nine buttons in all.
        string[] keys = [
            "Y",
        "N"
        ];
        foreach (string k in keys)
        {
            ToolStripButton chatButton = new ToolStripButton(
                k, null, this.tsbChatPhraseItem_Click);
            chatButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            chatButton.ForeColor = Color.Black;
            chatButton.ToolTipText = Resource.String("quick_answer");
            this.tsrChatPhrase.Items.Add(chatButton);
        }
    }

    /// <summary>
    /// Refreshes the ChatView's fonts and rebuilds the context menu's font. The new font is
    /// assigned before the old one is disposed, so the menu never refers to a disposed Font.
    /// </summary>
    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        if (this.myChatView != null)
        {
            this.myChatView.RefreshUiFont();
        }
        // The pattern test skips the font swap if cmsChatView is not a StudioMenu.
        if (this.cmsChatView is StudioMenu menu)
        {
            Font oldFont = menu.Font;
            menu.Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
            oldFont.Dispose();
        }
    }

    /// <summary>
    /// Restyles the control after InitializeComponent. Order matters. InitializeNativeMessages has
    /// to run before InitializeChatConvenience, which subscribes to NativeMessages events.
    /// InitializeUserContextMenu has to run before it too, because InitializeChatConvenience
    /// inserts the reply item into the replacement menu. ReplaceChatInputIcons builds the
    /// inputSurface that UpdateChatInputRowHeight looks up by name. It also builds the send button
    /// that the emoji button is placed next to.
    /// </summary>
    private void ApplySimpleModernStyle()
    {
        this.tsrChat.Renderer = new ModernToolStripRenderer();
        this.tsrChatPhrase.Renderer = new ModernToolStripRenderer();
        this.tsrChat.BackColor = StudioPalette.Surface;
        this.tsrChatPhrase.BackColor = StudioPalette.Surface;
        // Both tool strips are hidden, so their buttons stay reachable only through code, such as
        // the quick answers and ChatPop.
        this.tsrChat.Visible = false;
        this.tsrChatPhrase.Visible = false;
        this.pnlChat.BackColor = StudioPalette.Canvas;
        this.pnlChatInput.BackColor = StudioPalette.Surface;
        this.Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
        txtChatInput.Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
        pnlChatInput.Height = 46;
        pnlChatInput.Padding = new Padding(8, 7, 8, 7);
        pnlChatInputText.BackColor = StudioPalette.Surface;
        this.webChatView.BackColor = StudioPalette.Canvas;
        this.webChatView2.BackColor = StudioPalette.Canvas;
        // Scroll bars are turned off on both browsers just before InitializeNativeMessages removes
        // and disposes them.
        this.webChatView.ScrollBarsEnabled = false;
        this.webChatView2.ScrollBarsEnabled = false;
        this.ApplyNoticeStyle();
        this.InitializeUserContextMenu();
        this.InitializeNativeMessages();
        this.txtChatInput.BackColor = Color.FromArgb(247, 247, 247);
        this.txtChatInput.ForeColor = StudioPalette.Text;
        this.txtChatInput.PlaceholderText = "채팅 입력";
        this.txtChatInput.BorderStyle = BorderStyle.None;
        this.txtChatInput.AutoSize = false;
        this.txtChatInput.HideSelection = false;
        // The input's context menu is added to components, so it is disposed with this control.
        StudioMenu inputMenu = new()
        {
            Font = this.Font
        };
        this.components.Add(inputMenu);
        inputMenu.AddEntry("실행 취소", null, (sender, e) => txtChatInput.Undo());
        inputMenu.Items.Add(new ToolStripSeparator());
        inputMenu.AddEntry("잘라내기", null, (sender, e) => txtChatInput.Cut());
        inputMenu.AddEntry("복사", null, (sender, e) => txtChatInput.Copy());
        inputMenu.AddEntry("붙여넣기", null, (sender, e) => txtChatInput.Paste());
        inputMenu.AddEntry("모두 선택", null, (sender, e) => txtChatInput.SelectAll());
        this.txtChatInput.ContextMenuStrip = inputMenu;
        // SetTextMenu turns these image buttons into text-only items.
        SetTextMenu(this.tsdChatTheme, "보기");
        SetTextMenu(this.tsbChatSplit, "분할");
        SetTextMenu(this.tsbChatAllSilent, "전체 음소거");
        SetTextMenu(this.tsbChatFilter, "필터");
        SetTextMenu(this.tsbWhisperBlock, "귓속말 차단");
        SetTextMenu(this.tsbChatEraser, "지우기");
        SetTextMenu(this.tsbChatTrash, "삭제");
        // The find controls are taken out and disposed. ProcessCmdKey also consumes Ctrl+F, so no
        // search UI can be reached.
        this.tsrChat.Items.Remove(this.tsbChatFind);
        this.tsrChat.Items.Remove(this.tstChatFind);
        this.tsbChatFind.Dispose();
        this.tstChatFind.Dispose();
        SetTextMenu(this.tsbChatPopOut, "새 창");
        this.tdbChatFont.Image = null;
        this.tdbChatFont.DisplayStyle = ToolStripItemDisplayStyle.Text;
        this.tdbChatPhrase.Image = null;
        this.tdbChatPhrase.DisplayStyle = ToolStripItemDisplayStyle.Text;
        ReplaceChatInputIcons();
        InitializeChatFormatting();
        InitializeChatEmoticons();
        InitializeChatConvenience();
    }

    /// <summary>
    /// Replaces the designer ContextMenuStrip with a StudioMenu that carries the same items. The
    /// all-mute item is removed and disposed first. The remaining items are copied to an array
    /// before Clear, so they can be re-added to the new menu. The old menu is removed from
    /// components before it is disposed, so the container does not dispose it a second time.
    /// </summary>
    private void InitializeUserContextMenu()
    {
        ContextMenuStrip oldMenu = this.cmsChatView;
        this.cmsChatView.Items.Remove(this.tsmChatAllMute);
        this.tsmChatAllMute.Dispose();
        ToolStripItem[] items = this.cmsChatView.Items.Cast<ToolStripItem>().ToArray();
        this.cmsChatView.Items.Clear();
        this.components.Remove(oldMenu);
        oldMenu.Dispose();

        StudioMenu replacement = new() { Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular) };
        this.components.Add(replacement);
        replacement.Items.AddRange(items);
        this.cmsChatView = replacement;
        // Inserted at index 1, just after the selected-user header, and kept hidden.
        // InitializeChatConvenience later inserts the reply item at index 1 too, which moves this
        // item to index 2.
        replacement.Items.Insert(1, new ToolStripMenuItem("참여자 작업")
        {
            Name = "tsmParticipantActions",
            DropDown = new StudioMenu(),
            Available = false
        });
        // The replacement menu created its own font, so it disposes that font when the menu itself
        // is disposed.
        replacement.Disposed += (_, _) => replacement.Font.Dispose();

        // Disabled so that the header shows the user's name as a label rather than as a clickable
        // command.
        this.tsmUserInChat.Enabled = false;
        this.tsmUserInChat.Text = "선택한 사용자";
        this.tsmChatFilter.Text = "이 사용자 채팅만 보기";
        this.tsmChatSecret.Text = "1:1 비밀채팅";
        this.tsmUserMute.Text = "이 사용자 채팅 금지";
        this.tsmUserOut.Text = "강의실에서 내보내기";
        this.tsmUserOnAir.Text = "강의 권한 부여";
        this.tsmChatCopy.Text = "선택한 메시지 복사";
        this.tsmChatCopyAll.Text = "전체 채팅 복사";
        this.tsmChatSaveAll.Text = "채팅 기록 저장";

    }

    /// <summary>
    /// Swaps each WebBrowser view for a NativeChatList in the same split panel. BringToFront puts
    /// the first list last in the docking order, so its fill docking takes the space left by
    /// panelChatNotice in Panel1. Item clicks and icon clicks from both lists go to the same
    /// handler.
    /// </summary>
    private void InitializeNativeMessages()
    {
        spcChatBox.Panel1.Controls.Remove(webChatView);
        spcChatBox.Panel2.Controls.Remove(webChatView2);
        webChatView.Dispose();
        webChatView2.Dispose();
        NativeMessages = new NativeChatList();
        NativeMessages2 = new NativeChatList();
        spcChatBox.Panel1.Controls.Add(NativeMessages);
        spcChatBox.Panel2.Controls.Add(NativeMessages2);
        NativeMessages.BringToFront();
        NativeMessages.ItemClick += NativeMessageClick;
        NativeMessages.ItemIconClick += NativeMessageClick;
        NativeMessages2.ItemClick += NativeMessageClick;
        NativeMessages2.ItemIconClick += NativeMessageClick;
    }

    /// <summary>
    /// Passes the clicked list, so the ChatView knows which pane was used, along with the current
    /// context menu, which may be the replacement StudioMenu.
    /// </summary>
    private void NativeMessageClick(object sender, AntdUI.ChatItemEventArgs e)
    {
        if (myChatView != null)
        {
            myChatView.NativeClick((NativeChatList)sender, e, cmsChatView);
        }
    }

    /// <summary>
    /// Docks an external options control at the bottom of pnlChat. SendToBack makes it dock first,
    /// so it sits below the input row. The input row's left padding follows the options' left
    /// padding, and the other sides are kept; for example, options with Padding.Left 12 give
    /// pnlChatInput a left padding of 12.
    /// </summary>
    internal void SetChatOptions(Control options)
    {
        options.Dock = DockStyle.Bottom;
        this.pnlChat.Controls.Add(options);
        options.SendToBack();
        Action alignInput = () =>
        {
            if (this.pnlChatInput.Padding.Left == options.Padding.Left)
            {
                return;
            }
            Padding padding = this.pnlChatInput.Padding;
            padding.Left = options.Padding.Left;
            this.pnlChatInput.Padding = padding;
        };
        options.PaddingChanged += (_, __) => alignInput();
        alignInput();
    }

    /// <summary>
    /// Rebuilds the notice strip as a header holding a megaphone glyph and a viewport. The viewport
    /// holds both lblNotice and a read-only single-line NativeNoticeTextBox. lblNotice stays the
    /// source of the text: UpdateNoticeLayout copies its text into noticeDisplay and shows one of
    /// the two controls. pictureBox2, the designer's notice icon, is hidden.
    /// </summary>
    private void ApplyNoticeStyle()
    {
        panelChatNotice.Height = 28;
        panelChatNotice.Padding = new Padding(8, 8, 8, 2);
        panelChatNotice.BackColor = StudioPalette.Surface;
        panelChatNotice.BorderStyle = BorderStyle.None;
        pictureBox2.Visible = false;
        Panel header = new()
        {
            Name = "noticeHeader",
            Dock = DockStyle.Fill,
            Height = 32,
            BackColor = Color.Transparent
        };
        panelChatNotice.Controls.Add(header);
        PictureBox alert = new()
        {
            Name = "noticeAlert",
            Dock = DockStyle.Left,
            Width = 24,
            Image = ModernIcons.CreateGlyph("megaphone", StudioPalette.TextMuted, 20, 1.5f, false),
            SizeMode = PictureBoxSizeMode.CenterImage,
            AccessibleName = "공지사항",
            TabStop = false,
            Padding = Padding.Empty
        };
        // The glyph image was created here, so the PictureBox disposes it when the PictureBox
        // itself is disposed.
        alert.Disposed += (_, _) =>
        {
            if (alert.Image != null)
            {
                alert.Image.Dispose();
            }
        };
        header.Controls.Add(alert);
        header.Controls.Add(lblNotice);
        lblNotice.Dock = DockStyle.Fill;
        lblNotice.Padding = new Padding(4, 0, 4, 0);
        lblNotice.Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
        lblNotice.ForeColor = StudioPalette.NoticeText;
        lblNotice.BackColor = panelChatNotice.BackColor;
        lblNotice.UseCompatibleTextRendering = true;
        lblNotice.TextAlign = ContentAlignment.MiddleLeft;
        lblNotice.AutoEllipsis = false;
        lblNotice.AutoSize = false;
        lblNotice.Text = string.Empty;
        lblNotice.BringToFront();
        // Starts hidden. UpdateNoticeLayout shows it only when there is notice text.
        noticeDisplay = new NativeNoticeTextBox
        {
            Name = "noticeDisplay",
            Dock = DockStyle.Fill,
            Multiline = true,
            WordWrap = false,
            ReadOnly = true,
            BorderStyle = BorderStyle.None,
            ScrollBars = ScrollBars.None,
            Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular),
            BackColor = panelChatNotice.BackColor,
            ForeColor = StudioPalette.NoticeText,
            Visible = false,
            TabStop = false
        };
        Panel noticeViewport = new()
        {
            Name = "noticeTextViewport",
            Dock = DockStyle.Fill,
            BackColor = panelChatNotice.BackColor
        };
        header.Controls.Add(noticeViewport);
        // Docking is turned off after creation because FitNoticeViewport positions and sizes the
        // box by hand inside the viewport.
        noticeDisplay.Dock = DockStyle.None;
        noticeViewport.Controls.Add(noticeDisplay);
        noticeViewport.Controls.Add(lblNotice);
        // Runs again whenever the viewport resizes or the shown text changes, so the box keeps
        // fitting the visible area.
        Action arrangeNotice = () =>
        {
            noticeDisplay.FitNoticeViewport(noticeViewport.ClientSize);
        };
        noticeViewport.SizeChanged += (_, __) => arrangeNotice();
        noticeDisplay.TextChanged += (_, __) => arrangeNotice();
        noticeViewport.BringToFront();
        arrangeNotice();
        // A change to the label text or the panel size re-runs the visibility and height logic.
        lblNotice.TextChanged += (_, __) => this.UpdateNoticeLayout();
        panelChatNotice.SizeChanged += (_, __) => this.UpdateNoticeLayout();
        this.UpdateNoticeLayout();
    }

    /// <summary>
    /// Guards against re-entry. Setting Visible or Height inside UpdateNoticeLayout raises
    /// SizeChanged, which would otherwise call UpdateNoticeLayout again.
    /// </summary>
    private bool arrangingNotice;
    /// <summary>
    /// Null until CreateBroadcastNoticeEditor runs. Notice checks for null before syncing the
    /// draft.
    /// </summary>
    private NativeChatInput noticeInput;
    /// <summary>
    /// Created in ApplyNoticeStyle. UpdateNoticeLayout returns early while it is null.
    /// </summary>
    private NativeNoticeTextBox noticeDisplay;

    /// <summary>
    /// Hides the whole notice row when lblNotice is empty or whitespace. It also flattens line
    /// breaks into spaces for the one-line box and sets the panel height. For example, a font
    /// height of 17 gives a content height of max(20, 19) = 20, and with the 8+2 vertical padding
    /// the panel becomes 20 + 4 + 10 = 34 pixels.
    /// </summary>
    private void UpdateNoticeLayout()
    {
        if (this.arrangingNotice || noticeDisplay == null || this.IsDisposed || this.Disposing)
        {
            return;
        }
        this.arrangingNotice = true;
        try
        {
            bool hasNotice = !string.IsNullOrWhiteSpace(lblNotice.Text);
            panelChatNotice.Visible = hasNotice;
            noticeDisplay.Visible = hasNotice;
            lblNotice.Visible = !hasNotice;
            string displayText = lblNotice.Text
                .Replace("\r\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ");
            // Assigning only on a real change avoids an extra TextChanged and an extra
            // arrangeNotice on every call.
            if (noticeDisplay.Text != displayText)
            {
                noticeDisplay.Text = displayText;
            }
            int contentHeight = Math.Max(20, noticeDisplay.Font.Height + 2);
            panelChatNotice.Height = contentHeight + 4 + panelChatNotice.Padding.Vertical;
        }
        finally
        {
            this.arrangingNotice = false;
        }
    }

    /// <summary>
    /// Builds the teacher's notice editor card. It holds a label, a bordered surface with a
    /// horizontally scrolling single-line input of up to 200 characters, a save button and a
    /// character counter. The input starts from the current notice, normalized. Each call replaces
    /// the noticeInput field, so Notice and PublishNotice work on the most recent editor.
    /// </summary>
    internal Control CreateBroadcastNoticeEditor()
    {
        Panel card = new() { Name = "studioBroadcastNotice", Location = new Point(16, 128), Size = new Size(528, 66), BackColor = StudioPalette.Surface };
        StudioLabel label = new() { Text = "공지사항", Location = new Point(0, 0), Size = new Size(120, 38), TextAlign = ContentAlignment.MiddleLeft, Font = ModernTheme.CreateTextFont(UiTextRole.Emphasis) };

        Panel surface = new() { Location = new Point(128, 0), Size = new Size(424, 38), Padding = new Padding(8), BackColor = StudioPalette.Surface };
        surface.Paint += (_, e) =>
        {
            using Pen border = new(StudioPalette.Border);
            e.Graphics.DrawRectangle(border, 0, 0, surface.Width - 1, surface.Height - 1);
        };
        this.noticeInput = new NativeChatInput
        {
            Name = "studioNoticeInput",
            AccessibleName = "공지사항 입력",
            Multiline = false,
            AcceptsReturn = false,
            MaxLength = 200,
            BorderStyle = BorderStyle.None,
            Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular),
            BackColor = surface.BackColor,
            ForeColor = StudioPalette.Text,
            Text = NormalizeBroadcastNotice(lblNotice.Text)
        };
        // The viewport clips the input. The input can be wider than the viewport and is moved left
        // by the scroll value.
        Panel viewport = new() { Location = new Point(8, 1), Height = 36, BackColor = surface.BackColor };
        HScrollBar scroll = new() { Name = "studioNoticeHorizontalScroll", Visible = false };
        viewport.Controls.Add(noticeInput);
        surface.Controls.AddRange(new Control[] { viewport, scroll });
        // Guards arrangeInput against re-entry, because setting scroll.Value and the bounds raises
        // events that call it again.
        bool arrangingInput = false;
        // Lays out the input and the scroll bar. The field is 48 pixels high when the card font is
        // 13pt or larger, otherwise 38. contentWidth is the measured text plus a trailing space
        // plus 8 pixels of slack. The scroll range is contentWidth minus the viewport width; for
        // content 500 and viewport 392, that range is 108.
        Action<bool> arrangeInput = followCaret =>
        {
            if (arrangingInput)
            {
                return;
            }
            arrangingInput = true;
            try
            {
                int fieldHeight = card.Font.SizeInPoints >= 13 ? 48 : 38;
                viewport.Height = fieldHeight - 2;
                viewport.Width = Math.Max(1, surface.ClientSize.Width - 16);
                int contentWidth =
                    TextRenderer.MeasureText(noticeInput.Text + " ", noticeInput.Font,
                        Size.Empty,
                        TextFormatFlags.NoPadding | TextFormatFlags.SingleLine).Width + 8;
                int maximumScroll = Math.Max(0, contentWidth - viewport.Width);
                scroll.Visible = maximumScroll > 0;
                scroll.LargeChange = viewport.Width;
                // WinForms scroll bars can reach only Maximum - LargeChange + 1. Adding
                // LargeChange - 1 makes the reachable top value equal maximumScroll: with 108 and
                // a LargeChange of 392, Maximum is 499 and the top value is 108.
                scroll.Maximum = maximumScroll + scroll.LargeChange - 1;
                scroll.SmallChange = Math.Max(1, noticeInput.Font.Height);
                scroll.SetBounds(8, fieldHeight - 1, viewport.Width, SystemInformation.HorizontalScrollBarHeight);
                // When the bar shows, the surface grows by the bar's height plus one pixel, so the
                // bar sits under the field.
                surface.Height = maximumScroll > 0 ? fieldHeight + 1 + scroll.Height : fieldHeight;
                int requestedScroll = Math.Min(scroll.Value, maximumScroll);
                // When following the caret, the view scrolls just enough to keep the text before
                // the caret visible. For example, with a viewport of 392, scroll 0 and a caret 420
                // pixels in, the request becomes 420 + 8 - 392 = 36. A caret left of the current
                // scroll position scrolls back to the caret.
                if (followCaret)
                {
                    int caretWidth =
                        TextRenderer.MeasureText(noticeInput.Text.Substring(0, noticeInput.SelectionStart),
                            noticeInput.Font, Size.Empty,
                            TextFormatFlags.NoPadding | TextFormatFlags.SingleLine).Width;
                    if (caretWidth < requestedScroll)
                    {
                        requestedScroll = caretWidth;
                    }
                    else if (caretWidth + 8 > requestedScroll + viewport.Width)
                    {
                        requestedScroll = caretWidth + 8 - viewport.Width;
                    }
                }
                // The value is clamped to 0..maximumScroll before assignment, so a stale Value
                // cannot go out of range after the text shrinks.
                scroll.Value = Math.Max(0, Math.Min(maximumScroll, requestedScroll));
                // The input sits at minus the scroll offset, is centred vertically in the
                // viewport, and is at least as wide as the viewport, so short text still fills the
                // field.
                noticeInput.SetBounds(-scroll.Value,
                    Math.Max(0, (viewport.Height - noticeInput.PreferredHeight) / 2),
                    Math.Max(viewport.Width, contentWidth), noticeInput.PreferredHeight);
            }
            finally
            {
                arrangingInput = false;
            }
        };
        // Normalization is skipped during IME composition, since replacing Text mid-composition
        // would break the composed character. When the text changes, the caret is restored,
        // clamped to the new length. For example, pasting a line break turns it into a space and
        // the caret stays where it was.
        noticeInput.TextChanged += (_, __) =>
        {
            if (!noticeInput.IsImeComposing)
            {
                string normalized = NormalizeBroadcastNotice(noticeInput.Text);
                if (normalized != noticeInput.Text)
                {
                    int caret = noticeInput.SelectionStart;
                    noticeInput.Text = normalized;
                    noticeInput.SelectionStart = Math.Min(caret, normalized.Length);
                }
            }
            arrangeInput(true);
        };
        // Key and mouse releases can move the caret without changing the text, so these also
        // re-run the layout and follow the caret.
        noticeInput.KeyUp += (_, __) => arrangeInput(true);
        noticeInput.MouseUp += (_, __) => arrangeInput(true);
        noticeInput.FontChanged += (_, __) => arrangeInput(false);
        surface.SizeChanged += (_, __) => arrangeInput(false);
        // Dragging the bar moves the input directly. This is skipped while arrangeInput is setting
        // the value itself.
        scroll.ValueChanged += (_, __) =>
        {
            if (!arrangingInput)
            {
                noticeInput.Left = -scroll.Value;
            }
        };
        arrangeInput(false);
        StudioButton save = new()
        {
            Name = "studioSaveNotice",
            Text = "저장",
            AccessibleName = "공지사항 저장",
            Location = new Point(448, 0),
            Size = new Size(64, 38),
            Outlined = true,
            AccentOutline = true,
            BackColor = StudioPalette.Surface,
            ForeColor = StudioPalette.Accent
        };
        // Saving goes to the server through PublishNotice. The local label is not changed here.
        save.Click += this.PublishNotice;
        Label count = new StudioLabel
        {
            Name = "studioNoticeCount",
            Text = noticeInput.Text.Length + " / 200",
            TextAlign = ContentAlignment.MiddleRight,
            ForeColor = StudioPalette.TextMuted,
            Height = 38,
            Width = 88
        };
        // The counter counts UTF-16 units, the same measure as MaxLength and
        // NormalizeBroadcastNotice's cut.
        noticeInput.TextChanged += (_, __) => count.Text = noticeInput.Text.Length + " / 200";
        card.Controls.AddRange(new Control[] { label, surface, save, count });
        // Lays the card out from the right. The save button starts 184 pixels from the right edge
        // and is 88 wide, and the counter takes the last 88. The surface stretches to 8 pixels
        // before the save button. For a 560-pixel card: save at 376, counter at 472, surface width
        // 376 - 128 - 8 = 240.
        card.SizeChanged += (_, __) =>
        {
            save.SetBounds(card.Width - 184, 0, 88,
                card.Font.SizeInPoints >= 13 ? 48 : 38);
            label.Height = count.Height = save.Height;
            count.Left = card.Width - 88;
            surface.Width = Math.Max(1, save.Left - surface.Left - 8);
        };
        return card;
    }

    /// <summary>
    /// Maps null to empty and turns CRLF, CR and LF into single spaces, replacing CRLF first so
    /// that it yields one space, not two. It then cuts to 200 UTF-16 units. When unit 199 is a high
    /// surrogate, it cuts to 199 so a surrogate pair is never split; a 201-unit text whose pair
    /// starts at index 199 becomes 199 units.
    /// </summary>
    private static string NormalizeBroadcastNotice(string text)
    {
        text = (text ?? string.Empty).Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
        if (text.Length <= 200)
        {
            return text;
        }
        int length = char.IsHighSurrogate(text[199]) ? 199 : 200;
        return text.Substring(0, length);
    }

    /// <summary>
    /// Does nothing during IME composition, for users who are neither teacher nor sub-teacher, or
    /// when the client is missing or not ready. The text sent is normalized and trimmed, so a
    /// whitespace-only draft publishes an empty notice.
    /// </summary>
    private void PublishNotice(object sender, EventArgs e)
    {
        if (this.noticeInput.IsImeComposing || !(Config.IsTeacher || Config.IsSubTeacher) ||
            ClientVar.myClient is not { IsReady: true })
        {
            return;
        }
        ClientVar.myClient.SendCommand(CHAT_COMMAND.NOTICE,
            NormalizeBroadcastNotice(this.noticeInput.Text).Trim());
    }

    /// <summary>
    /// Builds the modern input row. picEnter is hidden and replaced by a StudioButton with the same
    /// click handler. txtChatInput moves into a padded inputSurface panel, and a fixed spacing
    /// panel and a send host are docked at the right. Sizes are in 96-dpi units scaled by DeviceDpi
    /// / 96, so at 144 dpi the 32-pixel button height becomes 48.
    /// </summary>
    private void ReplaceChatInputIcons()
    {
        picEnter.Visible = false;
        modernSendButton = new StudioButton
        {
            Name = "modernSendButton",
            Text = "확인",
            AccessibleName = "메시지 보내기",
            Dock = DockStyle.None,
            Size = new Size(56, 32),
            ConsoleStyle = true,
            Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular)

        };
        modernSendButton.SetJoinedEdge(true, true);
        modernSendButton.SetActive(true, StudioPalette.Accent);
        // The tooltip is created with components, so it is disposed with this control.
        new ToolTip(this.components) { ShowAlways = true }
            .SetToolTip(modernSendButton, modernSendButton.AccessibleName);
        modernSendButton.Click += this.picEnter_Click;
        txtChatInput.Margin = new Padding(10, 0, 8, 0);
        Panel inputSurface = new()
        {
            Name = "chatInputSurface",
            Dock = DockStyle.Fill,
            Padding = new Padding(10, 4, 8, 4),
            BackColor = Color.FromArgb(247, 247, 247)
        };
        // Under 220 pixels of client width, the surface's side padding shrinks, to 2 pixels under
        // 120 pixels of width and 4 otherwise. The row height is recalculated at once and again on
        // a later message-loop turn, after the pending layout has settled.
        this.pnlChatInputText.Resize += (_, __) =>
        {
            bool narrow = this.pnlChatInputText.ClientSize.Width < 220;
            int pad = this.pnlChatInputText.Width < 120 ? 2 : 4;
            inputSurface.Padding = narrow
                ? new Padding(pad, 4, pad, 4)
                : new Padding(10, 4, 8, 4);
            this.UpdateChatInputRowHeight();
            if (this.IsHandleCreated)
            {
                ClientUiSafety.Post(this,
                    new System.Action(this.UpdateChatInputRowHeight),
                    "CHAT_INPUT_ROW_LAYOUT");
            }
        };

        // Adding the input to inputSurface moves it out of pnlChatInputText, because a control has
        // only one parent.
        inputSurface.Controls.Add(this.txtChatInput);
        // Re-centres the single-line input whenever the surface size, its padding or the input
        // font changes.
        Action arrangeInput = () =>
        {
            NativeInputLayout.CenterSingleLine(
                this.txtChatInput, inputSurface);
        };
        inputSurface.SizeChanged += (_, __) => arrangeInput();
        inputSurface.PaddingChanged += (_, __) => arrangeInput();
        txtChatInput.FontChanged += (_, __) => arrangeInput();
        arrangeInput();
        this.pnlChatInputText.BackColor = StudioPalette.Surface;
        this.pnlChatInputText.Controls.Add(inputSurface);

        // Fixed gap between the input surface and the send button. arrangeSend rescales it for
        // DPI.
        Panel sendSpacing = new()
        {
            Name = "chatSendSpacing",
            Dock = DockStyle.Right,
            Width = 8,
            BackColor = this.pnlChatInputText.BackColor
        };
        this.pnlChatInputText.Controls.Add(sendSpacing);
        Panel sendHost = new()
        {
            Name = "chatSendHost",
            Dock = DockStyle.Right,
            Width = 56,
            BackColor = StudioPalette.Surface
        };
        sendHost.Controls.Add(modernSendButton);
        // The send host is wide enough for the label: max(56 scaled, text width + 24 scaled). At
        // 96 dpi, a 28-pixel label gives max(56, 52) = 56, and a 40-pixel label gives 64. The
        // button is centred vertically at the scaled 32-pixel height.
        Action arrangeSend = () =>
        {
            int h = (int)Math.Round(32f * sendHost.DeviceDpi / 96f);
            int textWidth = TextRenderer.MeasureText(modernSendButton.Text,
                modernSendButton.Font, Size.Empty,
                TextFormatFlags.NoPadding | TextFormatFlags.SingleLine |
                TextFormatFlags.NoPrefix).Width;
            int width = Math.Max((int)Math.Round(56f * sendHost.DeviceDpi / 96f),
                textWidth + (int)Math.Round(24f * sendHost.DeviceDpi / 96f));
            sendHost.Width = width;
            modernSendButton.SetBounds(0,
                Math.Max(0, (sendHost.ClientSize.Height - h) / 2), width, h);
            sendSpacing.Width = (int)Math.Round(8f * sendHost.DeviceDpi / 96f);
        };
        sendHost.SizeChanged += (_, __) => arrangeSend();
        modernSendButton.FontChanged += (_, __) => arrangeSend();
        this.pnlChatInputText.Controls.Add(sendHost);
        arrangeSend();
        // Docking runs from the highest child index to the lowest. Moving sendSpacing to
        // sendHost's index pushes sendHost one place later. The send host then docks at the far
        // right, the spacing docks to its left, and inputSurface, at the front, fills what
        // remains.
        sendHost.BringToFront();
        inputSurface.BringToFront();
        this.pnlChatInputText.Controls.SetChildIndex(sendSpacing,
            this.pnlChatInputText.Controls.GetChildIndex(sendHost));
        this.UpdateChatInputRowHeight();
        // The first layout after the handle exists is posted to a later message-loop turn, when
        // the real sizes are known.
        this.HandleCreated += (_, __) =>
        {
            ClientUiSafety.Post(this,
                new System.Action(this.UpdateChatInputRowHeight),
                "CHAT_INPUT_INITIAL_LAYOUT");
        };
    }

    /// <summary>
    /// Guards against re-entry. Changing Dock, the child index and Height inside
    /// UpdateChatInputRowHeight raises resize events that call it again.
    /// </summary>
    private bool arrangingChatInputRow;

    /// <summary>
    /// Switches between two layouts. Below 160 pixels of control width, the input docks at the top
    /// at the highest index, so it docks first and the send button wraps beneath it. Otherwise the
    /// input fills at index 0. Compact height at 96 dpi, with a preferred height of 20 and vertical
    /// padding of 14: 32 + 32 + 14 = 78. Wide height is max(46, preferred + 22), so 46 for 20 and
    /// 52 for 30. The method returns early until inputSurface exists.
    /// </summary>
    private void UpdateChatInputRowHeight()
    {
        if (this.pnlChatInputText.Controls["chatInputSurface"] is not Control inputSurface ||
            this.arrangingChatInputRow)
        {
            return;
        }
        this.arrangingChatInputRow = true;
        try
        {
            bool compact = this.Width < 160;
            DockStyle dock = compact ? DockStyle.Top : DockStyle.Fill;
            if (inputSurface.Dock != dock)
            {
                inputSurface.Dock = dock;
            }
            int index = compact ? this.pnlChatInputText.Controls.Count - 1 : 0;
            if (this.pnlChatInputText.Controls.GetChildIndex(inputSurface) != index)
            {
                this.pnlChatInputText.Controls.SetChildIndex(inputSurface, index);
            }
            int inputHeight = this.txtChatInput.PreferredHeight + 12;
            if (compact && inputSurface.Height != inputHeight)
            {
                inputSurface.Height = inputHeight;
            }
            int preferred = compact
                ? inputHeight +
                  (int)Math.Round(32f * this.DeviceDpi / 96f) +
                  this.pnlChatInput.Padding.Vertical
                : Math.Max(46, this.txtChatInput.PreferredHeight + 22);
            // After a height change, the parent's layout is posted to a later turn so the docked
            // bars above the input row shift once the new height has applied.
            if (this.pnlChatInput.Height != preferred)
            {
                this.pnlChatInput.Height = preferred;
                ClientUiSafety.Post(this,
                    new System.Action(() => this.pnlChat.PerformLayout()),
                    "CHAT_INPUT_BOTTOM_LAYOUT");
            }
            this.pnlChatInput.PerformLayout();
        }
        finally
        {
            this.arrangingChatInputRow = false;
        }
    }

    /// <summary>
    /// Removes the image so the item shows only the given text.
    /// </summary>
    private static void SetTextMenu(ToolStripItem item, string text)
    {
        item.Image = null;
        item.Text = text;
        item.DisplayStyle = ToolStripItemDisplayStyle.Text;
    }

    /// <summary>
    /// Must be called before the menu and toolbar actions, because they use myChatView. Teachers
    /// and sub-teachers read teacherChatFontColor, defaulting to the TeacherChatText name. Others
    /// read chatFontColor, defaulting to Black. The family is always reset to the default UI font.
    /// ChatFontInit then applies and saves these values.
    /// </summary>
    public void Init(ChatView chatView)
    {
        this.myChatView = chatView;
        this.tsbChatAllSilent.Visible = Config.IsTeacher;
        this.chatFontBold = ClientUiSafety.ReadBooleanSetting("chatFontBold", false);
        bool usesTeacherPalette = Config.IsTeacher || Config.IsSubTeacher;
        this.chatFontColor = Color.FromName(
            Config.Get(usesTeacherPalette ? "teacherChatFontColor" : "chatFontColor",
                usesTeacherPalette ? StudioPalette.TeacherChatText.Name : "Black"));
        this.chatFamilyName = DefaultUiFont.Regular.Name;
        this.ChatFontInit();
    }

    /// <summary>
    /// Re-spreads the toolbar items after the input row's visibility changes.
    /// </summary>
    public void SetChatInputVisible(bool visible)
    {
        this.pnlChatInput.Visible = visible;
        Helper.ToolStripJustity(this.tsrChat, this.tslChatSpace);
    }

    /// <summary>
    /// Locking disables the input and the send button and drops any pending reply quote. A
    /// non-empty message replaces the input text, such as a reason for the lock. An empty string
    /// leaves the text untouched. The message must not be null, because Equals is called on it.
    /// </summary>
    public void SetChatInputLock(bool isLock, string message)
    {
        this.txtChatInput.Enabled = !isLock;
        if (isLock)
        {
            this.CancelChatReply();
        }
        if (this.modernSendButton != null)
        {
            this.modernSendButton.Enabled = !isLock;
        }
        if (!(message.Equals(string.Empty)))
        {
            this.txtChatInput.Text = message;
        }
    }

    /// <summary>
    /// Shows or hides the clear-all button and re-spreads the toolbar.
    /// </summary>
    public void SetChatTrashVisible(bool visible)
    {
        this.tsbChatTrash.Visible = visible;
        Helper.ToolStripJustity(this.tsrChat, this.tslChatSpace);
    }

    /// <summary>
    /// An entry point that simply re-applies and persists the font state.
    /// </summary>
    public void ChatFontInit()
    {
        this.ChatFontSetting();
    }

    /// <summary>
    /// Only teachers and sub-teachers get the picker. An anchor that is null or disposed is
    /// ignored. ChatFontSetting runs first so the picker opens with the current state.
    /// </summary>
    internal void ShowChatFontOptions(Control anchor)
    {
        if (anchor == null || anchor.IsDisposed || !Config.IsTeacher && !Config.IsSubTeacher)
        {
            return;
        }
        this.ChatFontSetting();
        this.ShowModernChatFontOptions(anchor);
    }

    /// <summary>
    /// Swaps the pop-out button's icon and tooltip between the popped-out and docked states.
    /// </summary>
    public void SetPopOut(bool popOut)
    {
        if (popOut)
        {
            this.tsbChatPopOut.Image = LansaLinRes.icon_popin;
            this.tsbChatPopOut.ToolTipText = Resource.String("close_popup");
            return;
        }
        this.tsbChatPopOut.Image = LansaLinRes.icon_popout;
        this.tsbChatPopOut.ToolTipText = Resource.String("chatting_popup");
    }

    public void GetChat(string msg)
    {
    }

    private void txtChatInput_KeyPress(object sender, KeyPressEventArgs e)
    {
        this.ChatInput(sender, e);
    }

    /// <summary>
    /// Handles only Enter. Enter is swallowed with the text kept when the client is not ready, and
    /// during IME composition, so the key finishes the composition. Otherwise the input is cleared
    /// first. A student's text then passes through DisableTags, and a non-empty result is sent and
    /// the reply quote cleared. If the stripped text is empty, nothing is sent and e.Handled stays
    /// false. The sender must be a NativeChatInput because of the cast.
    /// </summary>
    public void ChatInput(object sender, KeyPressEventArgs e)
    {
        if (e.KeyChar == '\r')
        {
            if (ClientVar.myClient == null || !ClientVar.myClient.IsReady)
            {
                e.Handled = true;
                return;
            }
            NativeChatInput input = (NativeChatInput)sender;
            if (input.IsImeComposing)
            {
                e.Handled = true;
                return;
            }
            string msg = input.Text;
            input.Text = "";
            if (!Config.IsTeacher && !Config.IsSubTeacher)
            {
                msg = ChatView.DisableTags(msg);
            }
            if (msg.Length > 0)
            {
                this.SendChat(msg);
                this.CancelChatReply();
                this.myChatReset = false;
                e.Handled = true;
                return;
            }
        }
        else
        {
            this.myChatReset = false;
        }
    }

    /// <summary>
    /// When everyone or this user is muted, the local view shows a notice and nothing is sent.
    /// ChatInput still cancels the reply afterwards, and the typed text is already cleared.
    /// Otherwise the reply header is prepended and teacher markup applied before SendChatEvent. For
    /// a teacher replying with "ok", the markup wraps the header, the quote and "ok" together.
    /// </summary>
    private void SendChat(string msg)
    {
        if (ClientVar.myClient != null && (ClientVar.myClient.MutedAll ||
            ClientVar.myClient.GetUserMuted(ClientVar.myClient.MyUserKey)))
        {
            this.myChatView.AddCommandMessage(Resource.String("chatting_is_porbidden"), 0);
            return;
        }
        msg = this.ComposeChatReply(msg);
        // Like the quote header, the teacher's font markup leaves "//" commands (//bitmap) as typed.
        if ((Config.IsTeacher || Config.IsSubTeacher) && !msg.StartsWith("//", StringComparison.Ordinal))
        {
            msg = this.FormatOutgoingChatMessage(msg);
        }
        if (this.SendChatEvent != null)
        {
            this.SendChatEvent(msg);
        }
    }

    /// <summary>
    /// Updates the notice text. The editor draft is replaced only when it still equals the
    /// normalized old notice and no IME composition is running. Setting lblNotice.Text then
    /// triggers UpdateNoticeLayout through its TextChanged handler.
    /// </summary>
    public void Notice(string notice)
    {
        // A remote echo must not overwrite an unsent publish draft.
        if (this.noticeInput != null && !this.noticeInput.IsImeComposing &&
            this.noticeInput.Text == NormalizeBroadcastNotice(lblNotice.Text))
        {
            this.noticeInput.Text = NormalizeBroadcastNotice(notice);
        }
        this.lblNotice.Text = notice;
    }

    /// <summary>
    /// Clears only the local view through the ChatView. ClearAllChat is the method that asks the
    /// server to clear the chat.
    /// </summary>
    public void Clear()
    {
        this.myChatView.Clear();
    }

    private void tsbChatEraser_Click(object sender, EventArgs e)
    {
        this.Clear();
    }

    /// <summary>
    /// Flips the local flag first, because ChatMuteAll reads it to choose the command.
    /// </summary>
    private void tsbChatAllSilent_Click(object sender, EventArgs e)
    {
        Config.chatMuteAll = !Config.chatMuteAll;
        this.ChatMuteAll();
    }

    /// <summary>
    /// When chatMuteAll is set, it sends the command that turns student chat off; otherwise, the
    /// one that turns it on. It then refreshes the button and input state. A client must exist,
    /// because SendCommand is called without a null check.
    /// </summary>
    public void ChatMuteAll()
    {
        if (Config.chatMuteAll)
        {
            ClientVar.myClient.SendCommand(CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_OFF, null);
        }
        else
        {
            ClientVar.myClient.SendCommand(CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_ON, null);
        }
        this.ChatMutallUI();
    }

    /// <summary>
    /// The icon follows the local flag. The input's enabled state follows the client's MutedAll
    /// flag and this user's own mute, and only when the client is ready. When muted, an individual
    /// mute shows its own placeholder text; a room-wide mute shows the lecture's
    /// ChatPermissionLabel.
    /// </summary>
    public void ChatMutallUI()
    {
        if (Config.chatMuteAll)
        {
            this.tsbChatAllSilent.Image = LansaLinRes.icon_allSilentS;
        }
        else
        {
            this.tsbChatAllSilent.Image = LansaLinRes.icon_allSilent;
        }
        if (ClientVar.myClient is not null && ClientVar.myClient.IsReady)
        {
            bool muted = ClientVar.myClient.MutedAll ||
                ClientVar.myClient.GetUserMuted(ClientVar.myClient.MyUserKey);
            this.txtChatInput.Enabled = !muted;
            if (this.modernSendButton != null)
            {
                this.modernSendButton.Enabled = !muted;
            }
            this.txtChatInput.PlaceholderText = muted
                ? (ClientVar.myClient.GetUserMuted(ClientVar.myClient.MyUserKey)
                    ? "채팅 전송이 제한되었습니다."
                    : ClientVar.myClient.LectureInfo.ChatPermissionLabel)
                : "채팅 입력";
        }
    }

    /// <summary>
    /// The filter button is enabled only while a per-user filter is active. Clicking it clears the
    /// filter.
    /// </summary>
    public void SetFilterOn(bool on)
    {
        if (on)
        {
            this.tsbChatFilter.Enabled = true;
            return;
        }
        this.tsbChatFilter.Enabled = false;
    }

    /// <summary>
    /// uint.MaxValue is passed to SetFilter to clear the filter. The button then disables itself
    /// until SetFilterOn(true) is called.
    /// </summary>
    private void tsbChatFilter_Click(object sender, EventArgs e)
    {
        if (this.tsbChatFilter.Enabled)
        {
            this.myChatView.SetFilter(uint.MaxValue);
            this.SetFilterOn(false);
        }
    }

    /// <summary>
    /// Only the local flag and the icon change here. No command is sent.
    /// </summary>
    private void tsbWhisperBlock_Click(object sender, EventArgs e)
    {
        Config.chatWhisperBlock = !Config.chatWhisperBlock;
        this.WhisperBlock();
    }

    public void WhisperBlock()
    {
        this.WhisperBlockUI();
    }

    public void WhisperBlockUI()
    {
        if (Config.chatWhisperBlock)
        {
            this.tsbWhisperBlock.Image = LansaLinRes.icon_whisper_blockS;
            return;
        }
        this.tsbWhisperBlock.Image = LansaLinRes.icon_whisper_block;
    }

    private void tsbChatTrash_Click(object sender, EventArgs e)
    {
        this.ClearAllChat();
    }

    /// <summary>
    /// Sends CLEAR_CHAT to the server. The local view is not cleared directly.
    /// </summary>
    public void ClearAllChat()
    {
        ClientVar.myClient.SendCommand(CHAT_COMMAND.CLEAR_CHAT, null);
    }

    /// <summary>
    /// Each theme item's Tag holds its index, "0" to "3" in the designer. The ChatView applies the
    /// theme.
    /// </summary>
    private void tsmChatTheme_Click(object sender, EventArgs e)
    {
        ToolStripMenuItem item = (ToolStripMenuItem)sender;
        this.myChatView.SetTheme(int.Parse(item.Tag.ToString()));
    }

    /// <summary>
    /// Shows the matching item's image on the theme button and saves the index. Any exception, such
    /// as a Tag that is not numeric, is caught and dropped, and the save is skipped.
    /// </summary>
    public void Theme(int themeIndex)
    {
        try
        {
            foreach (ToolStripMenuItem item in this.tsdChatTheme.DropDownItems)
            {
                if (int.Parse(item.Tag.ToString()) != themeIndex)
                {
                    continue;
                }
                this.tsdChatTheme.Image = item.Image;
                break;
            }
            Config.Set("ChatThemeIndex", themeIndex.ToString());
        }
        catch
        {
        }
    }

    private void tsbChatPopOut_Click(object sender, EventArgs e)
    {
        this.ChatPop();
    }

    /// <summary>
    /// Asks the owner to pop the chat out or back in. SetPopOut updates the icon.
    /// </summary>
    public void ChatPop()
    {
        if (this.ChatPopupEvent != null)
        {
            this.ChatPopupEvent();
        }
    }

    private void cmsChatView_Opening(object sender, CancelEventArgs e)
    {
    }

    /// <summary>
    /// The call with no arguments asks the ChatView to filter on the user it currently has
    /// selected.
    /// </summary>
    private void tsmChatFilter_Click(object sender, EventArgs e)
    {
        this.myChatView.SetFilter();
    }

    /// <summary>
    /// Sends the command that reverses the current room-wide state without changing
    /// Config.chatMuteAll.
    /// </summary>
    private void tsmChatAllMute_Click(object sender, EventArgs e)
    {
        if (Config.chatMuteAll)
        {
            ClientVar.myClient.SendCommand(CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_ON, null);
            return;
        }
        ClientVar.myClient.SendCommand(CHAT_COMMAND.ALL_STUDENT_SEND_CHAT_ALLOWED_OFF, null);
    }

    /// <summary>
    /// The item's Tag must already hold the recipient, because ToString is called on it. The
    /// request still goes through the CanWhisperTo check.
    /// </summary>
    private void tsmChatSecret_Click(object sender, EventArgs e)
    {
        this.ChatWhisperOn(this.tsmChatSecret.Tag.ToString());
    }

    private void tsmUserMute_Click(object sender, EventArgs e)
    {
        this.myChatView.UserMute();
    }

    private void tsmUserOut_Click(object sender, EventArgs e)
    {
        this.myChatView.UserOut();
    }

    private void tsmUserOnAir_Click(object sender, EventArgs e)
    {
        this.myChatView.UserOnAir();
    }

    /// <summary>
    /// When the selected text starts with the user's login id, a ": " is inserted after the id. For
    /// example, "alicehello" with id "alice" becomes "alice: hello". An empty id matches at
    /// position 0, so ": " is put in front of the whole text.
    /// </summary>
    private void tsmChatCopy_Click(object sender, EventArgs e)
    {
        string selectedMessage = this.myChatView.SelectedMessage;
        string loginId = this.myChatView.UserLoginId;
        if (selectedMessage.IndexOf(loginId) == 0)
        {
            selectedMessage = selectedMessage.Substring(0,
                this.myChatView.UserLoginId.Length) + ": " +
                selectedMessage.Substring(loginId.Length);
        }
        Clipboard.SetText(selectedMessage);
    }

    private void tsmChatCopyAll_Click(object sender, EventArgs e)
    {
        Clipboard.SetText(this.myChatView.ExportMessages(false));
    }

    /// <summary>
    /// The extension is everything after the last dot, lower-cased. ".txt" exports plain text and
    /// ".html" exports HTML. Any other extension, or an empty export, writes nothing. Failures
    /// while exporting or writing are caught and dropped.
    /// </summary>
    private void tsmChatSaveAll_Click(object sender, EventArgs e)
    {
        using SaveFileDialog saveFileDialog = new();
        saveFileDialog.Title = Resource.String("save_chat_to_file");
        saveFileDialog.Filter = "Text Files|*.txt|HTML files (*.HTML)|*.html";
        saveFileDialog.FilterIndex = 0;
        saveFileDialog.RestoreDirectory = true;
        if (saveFileDialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }
        string filename = saveFileDialog.FileName;
        string ext = filename.Substring(filename.LastIndexOf(".")).ToLower();
        string content = string.Empty;
        try
        {
            if (ext == ".txt")
            {
                content = this.myChatView.ExportMessages(false);
            }
            else if (ext == ".html")
            {
                content = this.myChatView.ExportMessages(true);
            }
            if (content.Length > 0)
            {
                File.WriteAllText(filename, content);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Removes every tag using a lazy &lt;.*?&gt; match, then unescapes &amp;lt; and &amp;gt;. Tags
    /// go first so the unescaped angle brackets are not stripped as tags. For example, "&lt;b&gt;a
    /// &amp;lt; b&lt;/b&gt;" becomes "a &lt; b".
    /// </summary>
    private string StripHTML(string inputString)
    {
        string pattern = "<.*?>";
        string convStr = Regex.Replace(inputString, pattern, string.Empty);
        convStr = convStr.Replace("&lt;", "<").Replace("&gt;", ">");
        return convStr;
    }

    /// <summary>
    /// Keeps tslChatSpace sized so the toolbar items stay spread across the new width.
    /// </summary>
    public void tsrChat_Resize(object sender, EventArgs e)
    {
        Helper.ToolStripJustity(this.tsrChat, this.tslChatSpace);
    }

    /// <summary>
    /// The new split state is passed to the ChatView. This handler does not set the property
    /// itself.
    /// </summary>
    private void tsbChatSplit_Click(object sender, EventArgs e)
    {
        this.myChatView.SplitView(!this.splitView);
    }

    private void tsmChatFontBold_Click(object sender, EventArgs e)
    {
        this.chatFontBold = !this.chatFontBold;
        this.ChatFontSetting();
    }

    /// <summary>
    /// ToString on a ToolStripItem returns its Text, so the clicked button's text must be a colour
    /// name that Color.FromName can resolve.
    /// </summary>
    private void tsbChatFontColor_Click(object sender, EventArgs e)
    {
        this.chatFontColor = Color.FromName(sender.ToString());
        this.ChatFontSetting();
    }

    /// <summary>
    /// Re-applies formatting and the notice height. It then shows the font drop-down and phrase
    /// separator only for teachers and sub-teachers. For them, it checks the colour item whose text
    /// matches the current colour name and persists every font setting. Both colour keys are
    /// written with the same value, chatFontLarge is always saved as "False", and the point size is
    /// saved in invariant culture.
    /// </summary>
    public void ChatFontSetting()
    {
        this.UpdateChatFormatting();
        this.UpdateNoticeLayout();
        this.tdbChatFont.Visible = Config.IsTeacher || Config.IsSubTeacher;
        this.tsstsrChatPhrase1.Visible = Config.IsTeacher || Config.IsSubTeacher;
        if (!Config.IsTeacher && !Config.IsSubTeacher)
        {
            return;
        }
        this.tsmChatFontBold.Checked = this.chatFontBold;
        foreach (ToolStripItem fontItem in this.tdbChatFont.DropDownItems)
        {
            // Items whose name lacks "FontColor", or starts with it at index 0, are skipped, so
            // only the colour buttons are cast and checked.
            if (fontItem.Name.IndexOf("FontColor") <= 0)
            {
                continue;
            }
            ((ToolStripButton)fontItem).Checked = fontItem.Text.ToString() == this.chatFontColor.Name;
        }
        this.tdbChatFont.Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
        this.tdbChatFont.ForeColor = this.chatFontColor;
        Config.Set("chatFontLarge", "False");
        Config.Set("chatFontBold", this.chatFontBold.ToString());
        Config.Set("chatFontColor", this.chatFontColor.Name);
        Config.Set("teacherChatFontColor", this.chatFontColor.Name);
        Config.Set("chatFamilyName", this.chatFamilyName);
        Config.Set("chatPointSize", chatPointSize.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Rebuilds the list each time it opens. The first two items, the edit command and its
    /// separator, are kept. The non-empty saved phrases 1 to 10 are then appended from Config.
    /// </summary>
    private void tdbChatPhrase_DropDownOpening(object sender, EventArgs e)
    {
        while (this.tdbChatPhrase.DropDownItems.Count > 2)
        {
            this.tdbChatPhrase.DropDownItems.RemoveAt(2);
        }
        for (int i = 1; i < 11; i++)
        {
            string phrase = Config.Get(frmPhrase.controlName + i, string.Empty);
            if (!string.IsNullOrEmpty(phrase))
            {
                this.tdbChatPhrase.DropDownItems.Add(phrase, null, this.tsbChatPhraseItem_Click);
            }
        }
    }

    private void tsmChatPhraseEdit_Click(object sender, EventArgs e)
    {
        frmPhrase frmPhrase = new();
        frmPhrase.Show();
    }

    /// <summary>
    /// Ignored while the input is disabled. Otherwise the clicked item's text, which is what
    /// ToString returns, replaces any draft. A simulated Enter then sends it through the normal
    /// path.
    /// </summary>
    private void tsbChatPhraseItem_Click(object sender, EventArgs e)
    {
        if (!this.txtChatInput.Enabled)
        {
            return;
        }
        string phrase = sender.ToString();
        this.txtChatInput.Text = phrase;
        this.txtChatInput_KeyPress(this.txtChatInput,
            new KeyPressEventArgs('\r'));
    }

    /// <summary>
    /// The send button simulates Enter, so it follows the same readiness, IME and stripping rules
    /// as the keyboard.
    /// </summary>
    private void picEnter_Click(object sender, EventArgs e)
    {
        KeyPressEventArgs ke = new('\r');
        this.ChatInput(this.txtChatInput, ke);
    }

    /// <summary>
    /// The components container holds the menus, tooltips, picker popups and open whisper windows
    /// added by this class, so they are disposed with it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the original layout. Much of it is replaced afterwards by ApplySimpleModernStyle: the
    /// browsers, the context menu, the find controls and the input row's icon.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new(typeof(ChatBox));
        this.spcChatBox = new System.Windows.Forms.SplitContainer();
        this.webChatView = new System.Windows.Forms.WebBrowser();
        this.panelChatNotice = new System.Windows.Forms.Panel();
        this.lblNotice = new System.Windows.Forms.Label();
        this.pictureBox2 = new System.Windows.Forms.PictureBox();
        this.webChatView2 = new System.Windows.Forms.WebBrowser();
        this.pnlChat = new System.Windows.Forms.Panel();
        this.pnlChatInput = new System.Windows.Forms.Panel();
        this.pnlChatInputText = new System.Windows.Forms.Panel();
        this.txtChatInput = new LansaLin.NativeChatInput();
        this.picEnter = new System.Windows.Forms.PictureBox();
        this.tsrChatPhrase = new ToolStripEx();
        tdbChatFont = new System.Windows.Forms.ToolStripDropDownButton();
        tsmChatFontBold = new System.Windows.Forms.ToolStripMenuItem();
        tssChatFont = new System.Windows.Forms.ToolStripSeparator();
        tsbChatFontColorBlack = new System.Windows.Forms.ToolStripButton();
        tsbChatFontColorRed = new System.Windows.Forms.ToolStripButton();
        tsbChatFontColorGreen = new System.Windows.Forms.ToolStripButton();
        tsbChatFontColorBlue = new System.Windows.Forms.ToolStripButton();
        tsbChatFontColorYellow = new System.Windows.Forms.ToolStripButton();
        tsbChatFontColorPink = new System.Windows.Forms.ToolStripButton();
        tsstsrChatPhrase1 = new System.Windows.Forms.ToolStripSeparator();
        tdbChatPhrase = new System.Windows.Forms.ToolStripDropDownButton();
        tsmChatPhraseEdit = new System.Windows.Forms.ToolStripMenuItem();
        toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
        tsstsrChatPhrase2 = new System.Windows.Forms.ToolStripSeparator();
        this.tsrChat = new ToolStripEx();
        this.tsdChatTheme = new System.Windows.Forms.ToolStripDropDownButton();
        this.tsmChatThemeDefault = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatThemeDark = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatThemeBig = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatThemeBigDark = new System.Windows.Forms.ToolStripMenuItem();
        this.tsbChatSplit = new System.Windows.Forms.ToolStripButton();
        this.tsbChatAllSilent = new System.Windows.Forms.ToolStripButton();
        this.tsbChatFilter = new System.Windows.Forms.ToolStripButton();
        this.tsbWhisperBlock = new System.Windows.Forms.ToolStripButton();
        this.tsbChatEraser = new System.Windows.Forms.ToolStripButton();
        this.tsbChatTrash = new System.Windows.Forms.ToolStripButton();
        this.tslChatSpace = new System.Windows.Forms.ToolStripLabel();
        this.tstChatFind = new System.Windows.Forms.ToolStripTextBox();
        this.tsbChatFind = new System.Windows.Forms.ToolStripButton();
        this.tsbChatPopOut = new System.Windows.Forms.ToolStripButton();
        this.cmsChatView = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.tsmUserInChat = new System.Windows.Forms.ToolStripMenuItem();
        this.tssChatView = new System.Windows.Forms.ToolStripSeparator();
        this.tsmChatAllMute = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatFilter = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatSecret = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmUserMute = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmUserOut = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmUserOnAir = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatEditSep = new System.Windows.Forms.ToolStripSeparator();
        this.tsmChatCopy = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatCopyAll = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatSaveAll = new System.Windows.Forms.ToolStripMenuItem();
        this.tsmChatFontColor = new System.Windows.Forms.ToolStripMenuItem();
        toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
        toolStripButton7 = new System.Windows.Forms.ToolStripButton();
        toolStripButton8 = new System.Windows.Forms.ToolStripButton();
        toolStripButton9 = new System.Windows.Forms.ToolStripButton();
        toolStripButton10 = new System.Windows.Forms.ToolStripButton();
        toolStripButton11 = new System.Windows.Forms.ToolStripButton();
        toolStripButton12 = new System.Windows.Forms.ToolStripButton();
        ((System.ComponentModel.ISupportInitialize)this.spcChatBox).BeginInit();
        this.spcChatBox.Panel1.SuspendLayout();
        this.spcChatBox.Panel2.SuspendLayout();
        this.spcChatBox.SuspendLayout();
        this.panelChatNotice.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.pictureBox2).BeginInit();
        this.pnlChat.SuspendLayout();
        this.pnlChatInput.SuspendLayout();
        this.pnlChatInputText.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.picEnter).BeginInit();
        this.tsrChatPhrase.SuspendLayout();
        this.tsrChat.SuspendLayout();
        this.cmsChatView.SuspendLayout();
        this.SuspendLayout();
        resources.ApplyResources(this.spcChatBox, "spcChatBox");
        this.spcChatBox.Name = "spcChatBox";
        // 
        // spcChatBox.Panel1
        // 
        this.spcChatBox.Panel1.Controls.Add(this.webChatView);
        this.spcChatBox.Panel1.Controls.Add(this.panelChatNotice);
        // 
        // spcChatBox.Panel2
        // 
        this.spcChatBox.Panel2.Controls.Add(this.webChatView2);
        this.spcChatBox.Panel2Collapsed = true;
        // 
        // webChatView
        // 
        this.webChatView.AllowNavigation = false;
        this.webChatView.AllowWebBrowserDrop = false;
        resources.ApplyResources(this.webChatView, "webChatView");
        this.webChatView.IsWebBrowserContextMenuEnabled = false;
        this.webChatView.Name = "webChatView";
        this.webChatView.ScriptErrorsSuppressed = true;
        this.webChatView.WebBrowserShortcutsEnabled = false;
        // 
        // panelChatNotice
        // 
        this.panelChatNotice.Controls.Add(this.lblNotice);
        this.panelChatNotice.Controls.Add(this.pictureBox2);
        resources.ApplyResources(this.panelChatNotice, "panelChatNotice");
        this.panelChatNotice.Name = "panelChatNotice";
        // 
        // lblNotice
        // 
        resources.ApplyResources(this.lblNotice, "lblNotice");
        this.lblNotice.ForeColor = Color.Gray;
        this.lblNotice.Name = "lblNotice";
        // 
        // pictureBox2
        // 
        this.pictureBox2.BackgroundImage = LansaLinRes.icon_notice;
        resources.ApplyResources(this.pictureBox2, "pictureBox2");
        this.pictureBox2.Name = "pictureBox2";
        this.pictureBox2.TabStop = false;
        // 
        // webChatView2
        // 
        this.webChatView2.AllowNavigation = false;
        this.webChatView2.AllowWebBrowserDrop = false;
        resources.ApplyResources(this.webChatView2, "webChatView2");
        this.webChatView2.IsWebBrowserContextMenuEnabled = false;
        this.webChatView2.Name = "webChatView2";
        this.webChatView2.WebBrowserShortcutsEnabled = false;
        // 
        // pnlChat
        // 
        this.pnlChat.BackColor = Color.WhiteSmoke;
        this.pnlChat.Controls.Add(this.spcChatBox);
        this.pnlChat.Controls.Add(this.pnlChatInput);
        this.pnlChat.Controls.Add(this.tsrChat);
        resources.ApplyResources(this.pnlChat, "pnlChat");
        this.pnlChat.Name = "pnlChat";
        // 
        // pnlChatInput
        // 
        this.pnlChatInput.BackColor = Color.WhiteSmoke;
        this.pnlChatInput.Controls.Add(this.pnlChatInputText);
        this.pnlChatInput.Controls.Add(this.tsrChatPhrase);
        resources.ApplyResources(this.pnlChatInput, "pnlChatInput");
        this.pnlChatInput.Name = "pnlChatInput";
        // 
        // pnlChatInputText
        // 
        this.pnlChatInputText.Controls.Add(this.txtChatInput);
        this.pnlChatInputText.Controls.Add(this.picEnter);
        resources.ApplyResources(this.pnlChatInputText, "pnlChatInputText");
        this.pnlChatInputText.Name = "pnlChatInputText";
        // 
        // txtChatInput
        // 
        this.txtChatInput.BackColor = Color.FromArgb(247, 247, 247);
        resources.ApplyResources(this.txtChatInput, "txtChatInput");
        this.txtChatInput.ForeColor = Color.Black;
        this.txtChatInput.Name = "txtChatInput";
        this.txtChatInput.KeyPress += this.txtChatInput_KeyPress;
        // 
        // picEnter
        // 
        this.picEnter.BackgroundImage = LansaLinRes.ico_auto_text;
        resources.ApplyResources(this.picEnter, "picEnter");
        this.picEnter.Name = "picEnter";
        this.picEnter.TabStop = false;
        this.picEnter.Click += this.picEnter_Click;
        // 
        // tsrChatPhrase
        // 
        this.tsrChatPhrase.BackColor = Color.FromArgb(252, 252, 252);
        this.tsrChatPhrase.ClickThrough = true;
        resources.ApplyResources(this.tsrChatPhrase, "tsrChatPhrase");
        this.tsrChatPhrase.GripMargin = new System.Windows.Forms.Padding(0);
        this.tsrChatPhrase.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.tsrChatPhrase.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tdbChatFont,
            tsstsrChatPhrase1,
            tdbChatPhrase,
            tsstsrChatPhrase2});
        this.tsrChatPhrase.Name = "tsrChatPhrase";
        this.tsrChatPhrase.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
        // 
        // tdbChatFont
        // 
        this.tdbChatFont.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tdbChatFont.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tsmChatFontBold,
            tssChatFont,
            tsbChatFontColorBlack,
            tsbChatFontColorRed,
            tsbChatFontColorGreen,
            tsbChatFontColorBlue,
            tsbChatFontColorYellow,
            tsbChatFontColorPink});
        resources.ApplyResources(this.tdbChatFont, "tdbChatFont");
        this.tdbChatFont.ForeColor = Color.Black;
        this.tdbChatFont.Image = LansaLinRes.icon_wb_text;
        this.tdbChatFont.Name = "tdbChatFont";
        // 
        // tsmChatFontBold
        // 
        this.tsmChatFontBold.Name = "tsmChatFontBold";
        resources.ApplyResources(this.tsmChatFontBold, "tsmChatFontBold");
        this.tsmChatFontBold.Click += this.tsmChatFontBold_Click;
        // 
        // tssChatFont
        // 
        this.tssChatFont.Name = "tssChatFont";
        resources.ApplyResources(this.tssChatFont, "tssChatFont");
        // 
        // tsbChatFontColorBlack
        // 
        this.tsbChatFontColorBlack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbChatFontColorBlack.Image = LansaLinRes.icon_wb_black;
        resources.ApplyResources(this.tsbChatFontColorBlack, "tsbChatFontColorBlack");
        this.tsbChatFontColorBlack.Name = "tsbChatFontColorBlack";
        this.tsbChatFontColorBlack.Tag = "0";
        this.tsbChatFontColorBlack.Click += this.tsbChatFontColor_Click;
        // 
        // tsbChatFontColorRed
        // 
        this.tsbChatFontColorRed.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(this.tsbChatFontColorRed, "tsbChatFontColorRed");
        this.tsbChatFontColorRed.Name = "tsbChatFontColorRed";
        this.tsbChatFontColorRed.Tag = "1";
        this.tsbChatFontColorRed.Click += this.tsbChatFontColor_Click;
        // 
        // tsbChatFontColorGreen
        // 
        this.tsbChatFontColorGreen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(this.tsbChatFontColorGreen, "tsbChatFontColorGreen");
        this.tsbChatFontColorGreen.Name = "tsbChatFontColorGreen";
        this.tsbChatFontColorGreen.Tag = "2";
        this.tsbChatFontColorGreen.Click += this.tsbChatFontColor_Click;
        // 
        // tsbChatFontColorBlue
        // 
        this.tsbChatFontColorBlue.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(this.tsbChatFontColorBlue, "tsbChatFontColorBlue");
        this.tsbChatFontColorBlue.Name = "tsbChatFontColorBlue";
        this.tsbChatFontColorBlue.Tag = "3";
        this.tsbChatFontColorBlue.Click += this.tsbChatFontColor_Click;
        // 
        // tsbChatFontColorYellow
        // 
        this.tsbChatFontColorYellow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(this.tsbChatFontColorYellow, "tsbChatFontColorYellow");
        this.tsbChatFontColorYellow.Name = "tsbChatFontColorYellow";
        this.tsbChatFontColorYellow.Tag = "4";
        this.tsbChatFontColorYellow.Click += this.tsbChatFontColor_Click;
        // 
        // tsbChatFontColorPink
        // 
        this.tsbChatFontColorPink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(this.tsbChatFontColorPink, "tsbChatFontColorPink");
        this.tsbChatFontColorPink.Name = "tsbChatFontColorPink";
        this.tsbChatFontColorPink.Tag = "5";
        this.tsbChatFontColorPink.Click += this.tsbChatFontColor_Click;
        // 
        // tsstsrChatPhrase1
        // 
        tsstsrChatPhrase1.Name = "tsstsrChatPhrase1";
        resources.ApplyResources(tsstsrChatPhrase1, "tsstsrChatPhrase1");
        // 
        // tdbChatPhrase
        // 
        this.tdbChatPhrase.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tdbChatPhrase.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tsmChatPhraseEdit,
            toolStripMenuItem1});
        this.tdbChatPhrase.Image = LansaLinRes.icon_wb_style1;
        resources.ApplyResources(this.tdbChatPhrase, "tdbChatPhrase");
        this.tdbChatPhrase.Name = "tdbChatPhrase";
        this.tdbChatPhrase.DropDownOpening += this.tdbChatPhrase_DropDownOpening;
        // 
        // tsmChatPhraseEdit
        // 
        resources.ApplyResources(this.tsmChatPhraseEdit, "tsmChatPhraseEdit");
        this.tsmChatPhraseEdit.Name = "tsmChatPhraseEdit";
        this.tsmChatPhraseEdit.Click += this.tsmChatPhraseEdit_Click;
        // 
        // toolStripMenuItem1
        // 
        toolStripMenuItem1.Name = "toolStripMenuItem1";
        resources.ApplyResources(toolStripMenuItem1, "toolStripMenuItem1");
        // 
        // tsstsrChatPhrase2
        // 
        tsstsrChatPhrase2.Name = "tsstsrChatPhrase2";
        resources.ApplyResources(tsstsrChatPhrase2, "tsstsrChatPhrase2");
        // 
        // tsrChat
        // 
        this.tsrChat.BackColor = Color.FromArgb(252, 252, 252);
        this.tsrChat.CanOverflow = false;
        this.tsrChat.ClickThrough = true;
        this.tsrChat.GripMargin = new System.Windows.Forms.Padding(0);
        this.tsrChat.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.tsrChat.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsdChatTheme,
            this.tsbChatSplit,
            this.tsbChatAllSilent,
            this.tsbChatFilter,
            this.tsbWhisperBlock,
            this.tsbChatEraser,
            this.tsbChatTrash,
            this.tslChatSpace,
            this.tstChatFind,
            this.tsbChatFind,
            this.tsbChatPopOut});
        resources.ApplyResources(this.tsrChat, "tsrChat");
        this.tsrChat.Name = "tsrChat";
        this.tsrChat.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
        this.tsrChat.Resize += this.tsrChat_Resize;
        // 
        // tsdChatTheme
        // 
        this.tsdChatTheme.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsdChatTheme.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmChatThemeDefault,
            this.tsmChatThemeDark,
            this.tsmChatThemeBig,
            this.tsmChatThemeBigDark});
        this.tsdChatTheme.Image = LansaLinRes.icon_chatTheme;
        resources.ApplyResources(this.tsdChatTheme, "tsdChatTheme");
        this.tsdChatTheme.Name = "tsdChatTheme";
        // 
        // tsmChatThemeDefault
        // 
        this.tsmChatThemeDefault.Image = LansaLinRes.icon_chatTheme_basic;
        this.tsmChatThemeDefault.Name = "tsmChatThemeDefault";
        resources.ApplyResources(this.tsmChatThemeDefault, "tsmChatThemeDefault");
        this.tsmChatThemeDefault.Tag = "0";
        this.tsmChatThemeDefault.Click += this.tsmChatTheme_Click;
        // 
        // tsmChatThemeDark
        // 
        this.tsmChatThemeDark.Image = LansaLinRes.icon_chatTheme_dark;
        this.tsmChatThemeDark.Name = "tsmChatThemeDark";
        resources.ApplyResources(this.tsmChatThemeDark, "tsmChatThemeDark");
        this.tsmChatThemeDark.Tag = "1";
        this.tsmChatThemeDark.Click += this.tsmChatTheme_Click;
        // 
        // tsmChatThemeBig
        // 
        this.tsmChatThemeBig.Image = LansaLinRes.icon_chatTheme_basic_big;
        this.tsmChatThemeBig.Name = "tsmChatThemeBig";
        resources.ApplyResources(this.tsmChatThemeBig, "tsmChatThemeBig");
        this.tsmChatThemeBig.Tag = "2";
        this.tsmChatThemeBig.Click += this.tsmChatTheme_Click;
        // 
        // tsmChatThemeBigDark
        // 
        this.tsmChatThemeBigDark.Image = LansaLinRes.icon_chatTheme_dark_big;
        this.tsmChatThemeBigDark.Name = "tsmChatThemeBigDark";
        resources.ApplyResources(this.tsmChatThemeBigDark, "tsmChatThemeBigDark");
        this.tsmChatThemeBigDark.Tag = "3";
        this.tsmChatThemeBigDark.Click += this.tsmChatTheme_Click;
        // 
        // tsbChatSplit
        // 
        this.tsbChatSplit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbChatSplit.Image = LansaLinRes.icon_wb_chatmode_vertical;
        resources.ApplyResources(this.tsbChatSplit, "tsbChatSplit");
        this.tsbChatSplit.Name = "tsbChatSplit";
        this.tsbChatSplit.Click += this.tsbChatSplit_Click;
        // 
        // tsbChatAllSilent
        // 
        this.tsbChatAllSilent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbChatAllSilent.Image = LansaLinRes.icon_allSilent;
        resources.ApplyResources(this.tsbChatAllSilent, "tsbChatAllSilent");
        this.tsbChatAllSilent.Name = "tsbChatAllSilent";
        this.tsbChatAllSilent.Click += this.tsbChatAllSilent_Click;
        // 
        // tsbChatFilter
        // 
        this.tsbChatFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(this.tsbChatFilter, "tsbChatFilter");
        this.tsbChatFilter.Image = LansaLinRes.icon_filter_releaseS;
        this.tsbChatFilter.Name = "tsbChatFilter";
        this.tsbChatFilter.Click += this.tsbChatFilter_Click;
        // 
        // tsbWhisperBlock
        // 
        this.tsbWhisperBlock.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbWhisperBlock.Image = LansaLinRes.icon_whisper_block;
        resources.ApplyResources(this.tsbWhisperBlock, "tsbWhisperBlock");
        this.tsbWhisperBlock.Name = "tsbWhisperBlock";
        this.tsbWhisperBlock.Click += this.tsbWhisperBlock_Click;
        // 
        // tsbChatEraser
        // 
        this.tsbChatEraser.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbChatEraser.Image = LansaLinRes.icon_eraser;
        resources.ApplyResources(this.tsbChatEraser, "tsbChatEraser");
        this.tsbChatEraser.Name = "tsbChatEraser";
        this.tsbChatEraser.Click += this.tsbChatEraser_Click;
        // 
        // tsbChatTrash
        // 
        this.tsbChatTrash.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbChatTrash.Image = LansaLinRes.icon_trash;
        resources.ApplyResources(this.tsbChatTrash, "tsbChatTrash");
        this.tsbChatTrash.Name = "tsbChatTrash";
        this.tsbChatTrash.Click += this.tsbChatTrash_Click;
        // 
        // tslChatSpace
        // 
        resources.ApplyResources(this.tslChatSpace, "tslChatSpace");
        this.tslChatSpace.Name = "tslChatSpace";
        // 
        // tstChatFind
        // 
        resources.ApplyResources(this.tstChatFind, "tstChatFind");
        this.tstChatFind.BackColor = Color.White;
        this.tstChatFind.ForeColor = Color.Black;
        this.tstChatFind.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
        this.tstChatFind.Name = "tstChatFind";
        // 
        // tsbChatFind
        // 
        this.tsbChatFind.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbChatFind.Image = LansaLinRes.bt_search;
        resources.ApplyResources(this.tsbChatFind, "tsbChatFind");
        this.tsbChatFind.Name = "tsbChatFind";
        // 
        // tsbChatPopOut
        // 
        this.tsbChatPopOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbChatPopOut.Image = LansaLinRes.icon_popout;
        resources.ApplyResources(this.tsbChatPopOut, "tsbChatPopOut");
        this.tsbChatPopOut.Name = "tsbChatPopOut";
        this.tsbChatPopOut.Click += this.tsbChatPopOut_Click;
        // 
        // cmsChatView
        // 
        this.cmsChatView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmUserInChat,
            this.tssChatView,
            this.tsmChatAllMute,
            this.tsmChatFilter,
            this.tsmChatSecret,
            this.tsmUserMute,
            this.tsmUserOut,
            this.tsmUserOnAir,
            this.tsmChatEditSep,
            this.tsmChatCopy,
            this.tsmChatCopyAll,
            this.tsmChatSaveAll});
        this.cmsChatView.Name = "cmsChatView";
        resources.ApplyResources(this.cmsChatView, "cmsChatView");
        this.cmsChatView.Opening += this.cmsChatView_Opening;
        // 
        // tsmUserInChat
        // 
        resources.ApplyResources(this.tsmUserInChat, "tsmUserInChat");
        this.tsmUserInChat.ForeColor = SystemColors.ActiveCaption;
        this.tsmUserInChat.Name = "tsmUserInChat";
        // 
        // tssChatView
        // 
        this.tssChatView.Name = "tssChatView";
        resources.ApplyResources(this.tssChatView, "tssChatView");
        // 
        // tsmChatAllMute
        // 
        this.tsmChatAllMute.Name = "tsmChatAllMute";
        resources.ApplyResources(this.tsmChatAllMute, "tsmChatAllMute");
        this.tsmChatAllMute.Click += this.tsmChatAllMute_Click;
        // 
        // tsmChatFilter
        // 
        this.tsmChatFilter.Name = "tsmChatFilter";
        resources.ApplyResources(this.tsmChatFilter, "tsmChatFilter");
        this.tsmChatFilter.Click += this.tsmChatFilter_Click;
        // 
        // tsmChatSecret
        // 
        this.tsmChatSecret.Name = "tsmChatSecret";
        resources.ApplyResources(this.tsmChatSecret, "tsmChatSecret");
        this.tsmChatSecret.Click += this.tsmChatSecret_Click;
        // 
        // tsmUserMute
        // 
        this.tsmUserMute.Name = "tsmUserMute";
        resources.ApplyResources(this.tsmUserMute, "tsmUserMute");
        this.tsmUserMute.Click += this.tsmUserMute_Click;
        // 
        // tsmUserOut
        // 
        this.tsmUserOut.Image = LansaLinRes.icon_elimination;
        this.tsmUserOut.Name = "tsmUserOut";
        resources.ApplyResources(this.tsmUserOut, "tsmUserOut");
        this.tsmUserOut.Click += this.tsmUserOut_Click;
        // 
        // tsmUserOnAir
        // 
        this.tsmUserOnAir.Image = LansaLinRes.icon_selectcam;
        this.tsmUserOnAir.Name = "tsmUserOnAir";
        resources.ApplyResources(this.tsmUserOnAir, "tsmUserOnAir");
        this.tsmUserOnAir.Click += this.tsmUserOnAir_Click;
        // 
        // tsmChatEditSep
        // 
        this.tsmChatEditSep.Name = "tsmChatEditSep";
        resources.ApplyResources(this.tsmChatEditSep, "tsmChatEditSep");
        // 
        // tsmChatCopy
        // 
        this.tsmChatCopy.Name = "tsmChatCopy";
        resources.ApplyResources(this.tsmChatCopy, "tsmChatCopy");
        this.tsmChatCopy.Click += this.tsmChatCopy_Click;
        // 
        // tsmChatCopyAll
        // 
        this.tsmChatCopyAll.Name = "tsmChatCopyAll";
        resources.ApplyResources(this.tsmChatCopyAll, "tsmChatCopyAll");
        this.tsmChatCopyAll.Click += this.tsmChatCopyAll_Click;
        // 
        // tsmChatSaveAll
        // 
        this.tsmChatSaveAll.Name = "tsmChatSaveAll";
        resources.ApplyResources(this.tsmChatSaveAll, "tsmChatSaveAll");
        this.tsmChatSaveAll.Click += this.tsmChatSaveAll_Click;
        // 
        // tsmChatFontColor
        // 
        this.tsmChatFontColor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItem3,
            toolStripButton7,
            toolStripButton8,
            toolStripButton9,
            toolStripButton10,
            toolStripButton11,
            toolStripButton12});
        this.tsmChatFontColor.Name = "tsmChatFontColor";
        resources.ApplyResources(this.tsmChatFontColor, "tsmChatFontColor");
        // 
        // toolStripMenuItem3
        // 
        toolStripMenuItem3.Name = "toolStripMenuItem3";
        resources.ApplyResources(toolStripMenuItem3, "toolStripMenuItem3");
        // 
        // toolStripButton7
        // 
        toolStripButton7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        toolStripButton7.Image = LansaLinRes.icon_wb_black;
        resources.ApplyResources(toolStripButton7, "toolStripButton7");
        toolStripButton7.Name = "toolStripButton7";
        toolStripButton7.Tag = "0";
        // 
        // toolStripButton8
        // 
        toolStripButton8.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(toolStripButton8, "toolStripButton8");
        toolStripButton8.Name = "toolStripButton8";
        toolStripButton8.Tag = "1";
        // 
        // toolStripButton9
        // 
        toolStripButton9.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(toolStripButton9, "toolStripButton9");
        toolStripButton9.Name = "toolStripButton9";
        toolStripButton9.Tag = "2";
        // 
        // toolStripButton10
        // 
        toolStripButton10.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(toolStripButton10, "toolStripButton10");
        toolStripButton10.Name = "toolStripButton10";
        toolStripButton10.Tag = "3";
        // 
        // toolStripButton11
        // 
        toolStripButton11.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(toolStripButton11, "toolStripButton11");
        toolStripButton11.Name = "toolStripButton11";
        toolStripButton11.Tag = "4";
        // 
        // toolStripButton12
        // 
        toolStripButton12.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        resources.ApplyResources(toolStripButton12, "toolStripButton12");
        toolStripButton12.Name = "toolStripButton12";
        toolStripButton12.Tag = "5";
        // 
        // ChatBox
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.pnlChat);
        this.Name = "ChatBox";
        this.spcChatBox.Panel1.ResumeLayout(false);
        this.spcChatBox.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)this.spcChatBox).EndInit();
        this.spcChatBox.ResumeLayout(false);
        this.panelChatNotice.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)this.pictureBox2).EndInit();
        this.pnlChat.ResumeLayout(false);
        this.pnlChat.PerformLayout();
        this.pnlChatInput.ResumeLayout(false);
        this.pnlChatInput.PerformLayout();
        this.pnlChatInputText.ResumeLayout(false);
        this.pnlChatInputText.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this.picEnter).EndInit();
        this.tsrChatPhrase.ResumeLayout(false);
        this.tsrChatPhrase.PerformLayout();
        this.tsrChat.ResumeLayout(false);
        this.tsrChat.PerformLayout();
        this.cmsChatView.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Created in InitializeNativeMessages. The second list lives in the split view's second panel.
    /// </summary>
    internal NativeChatList NativeMessages;
    internal NativeChatList NativeMessages2;
    private System.ComponentModel.IContainer components;
    private Panel pnlChat;
    private Panel pnlChatInput;
    private ToolStripEx tsrChat;
    private ToolStripTextBox tstChatFind;
    private ToolStripButton tsbChatFind;
    private ToolStripLabel tslChatSpace;
    private ToolStripButton tsbChatAllSilent;
    private ToolStripButton tsbChatFilter;
    private ToolStripDropDownButton tsdChatTheme;
    private ToolStripMenuItem tsmChatThemeDefault;
    private ToolStripMenuItem tsmChatThemeDark;
    private ToolStripMenuItem tsmChatThemeBig;
    private ToolStripMenuItem tsmChatThemeBigDark;
    private ToolStripButton tsbChatPopOut;
    private ContextMenuStrip cmsChatView;
    private ToolStripSeparator tssChatView;
    private ToolStripMenuItem tsmChatFilter;
    private ToolStripMenuItem tsmChatSecret;
    private ToolStripMenuItem tsmUserMute;
    private ToolStripMenuItem tsmUserOut;
    private ToolStripMenuItem tsmUserInChat;
    private ToolStripMenuItem tsmChatAllMute;
    private ToolStripMenuItem tsmUserOnAir;
    private ToolStripSeparator tsmChatEditSep;
    private ToolStripMenuItem tsmChatCopy;
    private ToolStripMenuItem tsmChatCopyAll;
    private SplitContainer spcChatBox;
    public WebBrowser webChatView2;
    private ToolStripButton tsbChatSplit;
    private ToolStripButton tsbChatEraser;
    private ToolStripButton tsbWhisperBlock;
    private ToolStripButton tsbChatTrash;
    private ToolStripEx tsrChatPhrase;
    private ToolStripDropDownButton tdbChatPhrase;
    private ToolStripSeparator tsstsrChatPhrase1;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem tsmChatPhraseEdit;
    private Panel pnlChatInputText;
    private ToolStripDropDownButton tdbChatFont;
    private ToolStripSeparator tsstsrChatPhrase2;
    private ToolStripMenuItem tsmChatFontBold;
    private ToolStripSeparator tssChatFont;
    private ToolStripMenuItem tsmChatFontColor;
    private ToolStripMenuItem toolStripMenuItem3;
    private ToolStripButton toolStripButton7;
    private ToolStripButton toolStripButton8;
    private ToolStripButton toolStripButton9;
    private ToolStripButton toolStripButton10;
    private ToolStripButton toolStripButton11;
    private ToolStripButton toolStripButton12;
    private ToolStripButton tsbChatFontColorBlack;
    private ToolStripButton tsbChatFontColorRed;
    private ToolStripButton tsbChatFontColorGreen;
    private ToolStripButton tsbChatFontColorBlue;
    private ToolStripButton tsbChatFontColorYellow;
    private ToolStripButton tsbChatFontColorPink;
    private ToolStripMenuItem tsmChatSaveAll;
    private PictureBox picEnter;
    private NativeChatInput txtChatInput;
    public WebBrowser webChatView;
    private Panel panelChatNotice;
    private Label lblNotice;
    private PictureBox pictureBox2;

    /// <summary>
    /// Gates the richer formatting. When false, the formatting bar stays hidden and outgoing
    /// teacher markup uses only a named colour and bold.
    /// </summary>
    private static readonly bool ChatMessageFormattingReady;
    private FlowLayoutPanel chatFormattingBar;
    private ComboBox chatFamilySelector;
    private ComboBox chatSizeSelector;
    private StudioButton chatColorSelector;
    /// <summary>
    /// A single fixed point size. The size selector offers only this value.
    /// </summary>
    private const float chatPointSize = 9.75f;
    /// <summary>
    /// The input font owned by this control. UpdateChatFormatting replaces it and disposes the old
    /// one, and the Disposed handler releases the last one.
    /// </summary>
    private Font chatInputFormatFont;
    /// <summary>
    /// Set while the selectors are synced in code, so their SelectedIndexChanged handlers do not
    /// write back or persist.
    /// </summary>
    private bool updatingChatFormat;
    private Panel chatReplyPreview;
    private Panel chatLatestBar;
    private AntdUI.Input chatReplyLabel;
    private StudioButton chatLatestButton;
    /// <summary>
    /// A non-empty value means a quoted reply is pending. ComposeChatReply checks it.
    /// </summary>
    private string chatReplyUser;
    private string chatReplyText;
    private StudioButton chatEmoticonButton;
    /// <summary>
    /// Disposed and rebuilt on every open, so at most one emoji picker exists at a time. The font
    /// popup is handled the same way.
    /// </summary>
    private ToolStripDropDown chatEmojiPopup;
    private ToolStripDropDown chatFontPopup;
    /// <summary>
    /// Process-wide, so the emoji resources are loaded into SvgDb only once, however many ChatBox
    /// instances exist.
    /// </summary>
    private static bool chatEmojiAssetsReady;

    /// <summary>
    /// Builds the teacher formatting bar with family, size and colour controls. It is inserted at
    /// pnlChatInput's child index, which docks it just above the input row. spcChatBox is then
    /// brought to the front so its fill docking takes the remaining space. The bar's visibility is
    /// recalculated by UpdateChatFormatting.
    /// </summary>
    private void InitializeChatFormatting()
    {
        this.chatFormattingBar = new FlowLayoutPanel
        {
            Name = "chatFormattingBar",
            Dock = DockStyle.Bottom,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true,
            Padding = new Padding(8, 4, 8, 4),
            BackColor = StudioPalette.Surface,
            Visible = Config.IsTeacher || Config.IsSubTeacher
        };

        this.chatFamilySelector = new ComboBox
        {
            Name = "chatFamilySelector",
            Width = 122,
            DropDownWidth = 230,
            DropDownStyle = ComboBoxStyle.DropDownList,
            MaxDropDownItems = 12,
            IntegralHeight = false,
            DropDownHeight = 240,
            Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular),
            AccessibleName = "채팅 글꼴",
            Margin = new Padding(0, 0, 6, 0)
        };

        using System.Drawing.Text.InstalledFontCollection installedFonts = new();
        // Lists families that have a Regular style. Names containing characters in U+4E00–U+9FFF
        // are dropped. Names containing Hangul syllables (U+AC00–U+D7A3) sort first, because true
        // sorts before false in descending order; the rest follow case-insensitively.
        string[] availableFamilies = installedFonts.Families
            .Where(f => f.IsStyleAvailable(FontStyle.Regular))
            .Select(f => f.Name)
            .Where(n => !n.Any(c => c >= '\u4E00' && c <= '\u9FFF')) // no CJK ideographs
            .Distinct()
            .OrderByDescending(n => n.Any(c => c >= '\uAC00' && c <= '\uD7A3'))
            .ThenBy(n => n, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();
        this.chatFamilySelector.Items.AddRange(availableFamilies);
        // The default UI font is put at the top if it is not installed under that name, so
        // UpdateChatFormatting can always select it.
        if (!this.chatFamilySelector.Items.Contains(DefaultUiFont.Regular.Name))
        {
            this.chatFamilySelector.Items.Insert(0, DefaultUiFont.Regular.Name);
        }

        this.chatSizeSelector = new ComboBox
        {
            Name = "chatSizeSelector",
            Width = 54,
            DropDownStyle = ComboBoxStyle.DropDownList,
            Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular),
            AccessibleName = "채팅 글자 크기",
            Margin = new Padding(0, 0, 6, 0)
        };
        this.chatSizeSelector.Items.AddRange(["9.75"]);

        this.chatColorSelector = new StudioButton
        {
            Name = "chatColorSelector",
            Text = "색상",
            Width = 48,
            Height = 24,
            AccessibleName = "채팅 글자색",
            Margin = Padding.Empty
        };

        ToolTip tips = new(this.components);
        tips.SetToolTip(this.chatFamilySelector, "채팅 글꼴");
        tips.SetToolTip(this.chatSizeSelector, "채팅 글자 크기 (pt)");
        tips.SetToolTip(this.chatColorSelector, "채팅 글자색");

        // Choosing a family stores it and persists it through ChatFontSetting, unless the change
        // came from UpdateChatFormatting syncing the selector.
        this.chatFamilySelector.SelectedIndexChanged += (_, __) =>
        {
            if (!this.updatingChatFormat && this.chatFamilySelector.SelectedItem != null)
            {
                this.chatFamilyName = this.chatFamilySelector.SelectedItem.ToString();
                this.ChatFontSetting();
            }
        };
        this.chatSizeSelector.SelectedIndexChanged += (_, __) =>
        {
            if (!this.updatingChatFormat && this.chatSizeSelector.SelectedItem != null)
            {
                this.ChatFontSetting();
            }
        };
        this.chatColorSelector.Click += (_, __) => this.ShowChatColorMenu();

        this.chatFormattingBar.Controls.Add(this.chatFamilySelector);
        this.chatFormattingBar.Controls.Add(this.chatSizeSelector);
        this.chatFormattingBar.Controls.Add(this.chatColorSelector);

        this.pnlChat.Controls.Add(this.chatFormattingBar);
        this.pnlChat.Controls.SetChildIndex(this.chatFormattingBar, this.pnlChat.Controls.GetChildIndex(this.pnlChatInput));
        this.spcChatBox.BringToFront();
        // Releases whichever input font is current when the control goes away.
        this.Disposed += (_, __) =>
        {
            if (this.chatInputFormatFont != null)
            {
                this.chatInputFormatFont.Dispose();
            }
        };
        this.UpdateChatFormatting();
    }

    /// <summary>
    /// Rebuilds the font picker popup on each call. The panel holds a bold toggle, eight colour
    /// swatches and a preview. Each change updates the shared fields, persists them through
    /// ChatFontSetting, and then runs refresh to update the preview.
    /// </summary>
    private void ShowModernChatFontOptions(Control anchor)
    {
        if (this.chatFontPopup != null)
        {
            this.chatFontPopup.Dispose();
        }

        Size size = ModernTheme.GetPopupSize(UiPopupRole.Picker);
        Panel panel = this.CreateChatPickerPanel(
            "채팅 글꼴",
            "메시지의 굵기와 색상을 선택하세요.",
            size.Width, size.Height);
        StudioButton bold = new()
        {
            Name = "chatFontBold",
            Text = "굵게",
            Location = new Point(16, 82),
            Size = new Size(98, 32)
        };
        panel.Controls.Add(bold);
        StudioLabel preview = new()
        {
            Name = "chatFontPreview",
            Text = "가나다 LansaLin 123",
            Location = new Point(16, 220),
            Size = new Size(288, 64),
            BackColor = StudioPalette.SurfaceRaised,
            TextAlign = ContentAlignment.MiddleCenter
        };
        panel.Controls.Add(preview);
        panel.Controls.Add(new StudioLabel
        {
            Text = "글자색",
            Location = new Point(16, 132),
            AutoSize = true
        });
        FlowLayoutPanel swatches = new()
        {
            Location = new Point(16, 160),
            Size = new Size(288, 42)
        };
        panel.Controls.Add(swatches);
        // The preview font belongs to this closure. refresh creates a candidate and disposes it if
        // it equals the current one. Otherwise it assigns the candidate before disposing the old
        // font, and the panel's Disposed handler frees the last one.
        Font previewFont = null;
        Action refresh = () =>
        {
            bold.BackColor = this.chatFontBold
                ? StudioPalette.Accent : StudioPalette.SurfaceRaised;
            bold.ForeColor = this.chatFontBold ? Color.White : StudioPalette.Text;
            Font nextPreviewFont =
                DefaultUiFont.Create(chatPointSize, this.chatFontBold
                    ? FontStyle.Bold : FontStyle.Regular);
            if (previewFont != null && previewFont.Equals(nextPreviewFont))
            {
                nextPreviewFont.Dispose();
            }
            else
            {
                Font previousPreviewFont = previewFont;
                preview.Font = previewFont = nextPreviewFont;
                if (previousPreviewFont != null)
                {
                    previousPreviewFont.Dispose();
                }
            }
            preview.ForeColor = this.chatFontColor;
            // The swatches show colour only, so any text on them is cleared.
            foreach (Control child in swatches.Controls)
            {
                child.Text = string.Empty;
            }
        };
        panel.Disposed += (_, __) =>
        {
            if (previewFont != null)
            {
                previewFont.Dispose();
            }
        };
        bold.Click += (_, __) =>
        {
            this.chatFontBold = !this.chatFontBold;
            this.ChatFontSetting();
            refresh();
        };
        // names and colors are parallel arrays, so entry i of one matches entry i of the other.
        string[] names = { "검정", "빨강", "주황", "초록", "파랑", "보라", "분홍", "회색" };
        Color[] colors = {
            Color.Black, Color.Firebrick, Color.DarkOrange, Color.ForestGreen,
            StudioPalette.Accent, Color.MediumPurple, StudioPalette.TeacherChatText, Color.DimGray
        };
        ToolTip hints = new(this.components);
        for (int i = 0; i < colors.Length; i++)
        {
            Color selected = colors[i];
            StudioButton swatch = new()
            {
                Name = "chatFontSwatch" + i,
                Tag = selected,
                AccessibleName = names[i],
                BackColor = selected,
                ForeColor = Color.White,
                Size = new Size(30, 30),
                Margin = new Padding(0, 0, 6, 0)
            };
            hints.SetToolTip(swatch, names[i]);
            swatch.Click += (_, __) =>
            {
                this.chatFontColor = selected;
                this.ChatFontSetting();
                refresh();
            };
            swatches.Controls.Add(swatch);
        }
        // The swatch tooltips are disposed together with the picker panel.
        panel.Disposed += (_, __) => hints.Dispose();
        refresh();
        this.chatFontPopup = this.CreateChatPickerPopup(panel);
        this.ShowChatPicker(this.chatFontPopup, anchor);
    }

    /// <summary>
    /// Creates a fresh colour menu on each click. An item is checked when its ARGB matches the
    /// current colour, so a named and an unnamed colour with the same value still match. Picking an
    /// entry saves it through ChatFontSetting.
    /// </summary>
    private void ShowChatColorMenu()
    {
        StudioMenu menu = new() { Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular) };
        this.components.Add(menu);
        string[] names = { "검정", "빨강", "주황", "초록", "파랑", "보라", "분홍", "회색" };
        Color[] colors =
        {
            Color.Black, Color.Firebrick, Color.DarkOrange, Color.ForestGreen,
            StudioPalette.Accent, Color.MediumPurple, StudioPalette.TeacherChatText, Color.DimGray
        };
        for (int i = 0; i < names.Length; i++)
        {
            Color selected = colors[i];
            ToolStripMenuItem item = menu.AddEntry(names[i], null, (_, __) =>
            {
                this.chatFontColor = selected;
                this.ChatFontSetting();
            });
            item.ForeColor = selected;
            item.Checked = selected.ToArgb() == this.chatFontColor.ToArgb();
        }
        menu.Disposed += (_, __) => menu.Font.Dispose();
        // The posted action checks again that the menu is neither disposed nor shown before
        // disposing it.
        menu.Closed += (_, __) =>
        {
            // Dispose only on a later message-loop turn.
            if (!this.IsDisposed && !this.Disposing && this.IsHandleCreated)
            {
                ClientUiSafety.Post(this,
                    new Action(() => { if (!menu.IsDisposed && !menu.Visible) menu.Dispose(); }),
                    "CHAT_COLOR_MENU_DISPOSE");
            }
        };
        menu.Show(this.chatColorSelector, new Point(0, this.chatColorSelector.Height + 4));
    }

    /// <summary>
    /// Returns early until the bar exists. It syncs the selectors under the updatingChatFormat
    /// guard; an unknown saved family falls back to the first list item and becomes the current
    /// family. Teachers and sub-teachers get their chosen family and boldness in the input; others
    /// get the plain UI font. An equal new font is discarded and the current one kept. Otherwise
    /// the old font is disposed only after the textbox holds the new one.
    /// </summary>
    private void UpdateChatFormatting()
    {
        if (this.chatFormattingBar == null)
        {
            return;
        }
        this.chatFormattingBar.Visible = ChatMessageFormattingReady &&
            (Config.IsTeacher || Config.IsSubTeacher);
        bool teacherPalette = Config.IsTeacher || Config.IsSubTeacher;
        this.updatingChatFormat = true;
        this.chatFamilySelector.SelectedItem = this.chatFamilyName;
        if (this.chatFamilySelector.SelectedIndex < 0 && this.chatFamilySelector.Items.Count > 0)
        {
            this.chatFamilySelector.SelectedIndex = 0;
            this.chatFamilyName = this.chatFamilySelector.SelectedItem.ToString();
        }
        this.chatSizeSelector.SelectedItem = chatPointSize.ToString(CultureInfo.InvariantCulture);
        this.updatingChatFormat = false;
        this.chatColorSelector.ForeColor = this.chatFontColor;

        Font font = teacherPalette
            ? (this.chatFamilyName == DefaultUiFont.Regular.Name
                ? DefaultUiFont.Create(chatPointSize,
                    this.chatFontBold ? FontStyle.Bold : FontStyle.Regular)
                : new Font(this.chatFamilyName, chatPointSize,
                    this.chatFontBold ? FontStyle.Bold : FontStyle.Regular))
            : ModernTheme.CreateUiFont(chatPointSize, FontStyle.Regular);
        Font previous = this.chatInputFormatFont;
        if (previous != null && previous.Equals(font))
        {
            font.Dispose();
            font = previous;
            previous = null;
        }
        this.txtChatInput.Font = this.chatInputFormatFont = font;
        this.txtChatInput.ForeColor = teacherPalette
            ? this.chatFontColor : StudioPalette.Text;
        if (previous != null)
        {
            previous.Dispose();
        }
        this.UpdateChatInputRowHeight();
    }

    /// <summary>
    /// When ChatMessageFormattingReady is false, the text is wrapped in a font tag with the
    /// colour's name and an optional bold tag. Otherwise the tag carries the HTML colour, an
    /// HTML-encoded face name with single quotes as &amp;#39;, and the size "9.75" in both the
    /// style and a data attribute. The message itself is inserted as given.
    /// </summary>
    private string FormatOutgoingChatMessage(string message)
    {
        if (!ChatMessageFormattingReady)
        {
            return "<font color='" + this.chatFontColor.Name + "'>" +
                (this.chatFontBold ? "<b>" + message + "</b>" : message) + "</font>";
        }
        string size = chatPointSize.ToString(CultureInfo.InvariantCulture);
        string family = WebUtility.HtmlEncode(this.chatFamilyName)
            .Replace("'", "&#39;");
        if (this.chatFontBold)
        {
            message = "<b>" + message + "</b>";
        }
        return "<font color='" + ColorTranslator.ToHtml(this.chatFontColor) +
            "' face='" + family + "' style='font-size:" + size +
            "pt' data-lansalin-size='" + size + "'>" + message + "</font>";
    }

    /// <summary>
    /// Adds a reply preview, which has a close button, and a jump-to-latest bar. Both are docked at
    /// the bottom above the input. A hidden reply command is added to the context menu, and the bar
    /// is kept in step with both lists' LatestStateChanged events.
    /// </summary>
    private void InitializeChatConvenience()
    {
        this.chatReplyPreview = new Panel
        {
            Name = "chatReplyPreview", Dock = DockStyle.Bottom, Height = 42,
            Visible = false, Padding = new Padding(10, 4, 8, 4),
            BackColor = StudioPalette.SurfaceRaised
        };
        StudioButton reply = new() { Text = "×", AccessibleName = "답장 취소", Dock = DockStyle.Right, Width = 28 };
        this.chatReplyLabel = new AntdUI.Input
        {
            Dock = DockStyle.Fill, ReadOnly = true, Multiline = true, TabStop = false,
            BorderWidth = 0, WaveSize = 0, Radius = 0, PaddingLR = 0, AutoScroll = false, CaretVisible = false,
            UseContextMenu = false, BackColor = StudioPalette.SurfaceRaised,
            ForeColor = StudioPalette.TextMuted, EmojiFont = "Segoe UI Emoji"
        };
        reply.Click += (_, __) => { this.CancelChatReply(); this.txtChatInput.Focus(); };
        this.chatReplyPreview.Controls.Add(this.chatReplyLabel);
        this.chatReplyPreview.Controls.Add(reply);
        this.chatReplyLabel.BringToFront();
        this.chatLatestBar = new Panel
        {
            Name = "chatLatestBar", Dock = DockStyle.Bottom, Height = 32,
            Visible = false, Padding = new Padding(8, 2, 8, 2),
            BackColor = StudioPalette.Surface
        };
        this.chatLatestButton = new StudioButton
        {
            Name = "chatLatestButton", Dock = DockStyle.Fill,
            ForeColor = StudioPalette.Accent
        };
        this.chatLatestButton.Click += (_, __) => this.JumpToLatestChat();
        this.chatLatestBar.Controls.Add(this.chatLatestButton);
        // Each bar is inserted at pnlChatInput's current index. From the bottom up, the order ends
        // as input row, latest bar, reply preview, then the formatting bar.
        foreach (Panel bar in new[] { this.chatReplyPreview, this.chatLatestBar })
        {
            this.pnlChat.Controls.Add(bar);
            this.pnlChat.Controls.SetChildIndex(bar, this.pnlChat.Controls.GetChildIndex(this.pnlChatInput));
        }
        this.spcChatBox.BringToFront();

        ToolStripMenuItem reportedReply = new("인용 답장") { Name = "tsmChatReply", Visible = false };
        // Whatever sets this item's Tag must supply a NativeChatSelection. Any other Tag value
        // becomes null, which BeginChatReply ignores.
        reportedReply.Click += (_, __) => this.BeginChatReply(reportedReply.Tag as NativeChatSelection);
        this.cmsChatView.Items.Insert(1, reportedReply);
        this.NativeMessages.LatestStateChanged += (_, __) => this.UpdateLatestChatButton();
        this.NativeMessages2.LatestStateChanged += (_, __) => this.UpdateLatestChatButton();
    }

    /// <summary>
    /// Ignores a null selection, a whisper message, or a disabled input. It keeps up to 32 text
    /// elements of the name and 80 of the message. The preview shows the name line above the quoted
    /// text, and the input gets focus.
    /// </summary>
    private void BeginChatReply(NativeChatSelection selection)
    {
        if (selection == null || selection.IsWhisper || !this.txtChatInput.Enabled)
        {
            return;
        }
        this.chatReplyUser = ShortChatQuote(selection.UserName, 32);
        this.chatReplyText = ShortChatQuote(selection.Message, 80);
        this.chatReplyLabel.Text = this.chatReplyUser + "에게 답장\r\n" + this.chatReplyText;
        this.chatReplyPreview.Visible = true;
        this.myChatReset = false;
        this.txtChatInput.Focus();
    }

    /// <summary>
    /// Flattens line breaks and counts text elements, not UTF-16 units, so an emoji or combining
    /// sequence is never cut in half. With a limit of 3, "abcde" becomes "abc…", and "abc" is
    /// returned unchanged.
    /// </summary>
    private static string ShortChatQuote(string value, int limit)
    {
        value = (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
        StringInfo text = new(value);
        return text.LengthInTextElements <= limit
            ? value : text.SubstringByTextElements(0, limit) + "…";
    }

    /// <summary>
    /// Skips the quote when no reply is pending or the message is a "//" command. The name and
    /// quote are HTML-encoded, so a name "a&amp;b" appears as "a&amp;amp;b". The typed message
    /// follows a &lt;br&gt; without encoding.
    /// </summary>
    private string ComposeChatReply(string message)
    {
        if (string.IsNullOrEmpty(this.chatReplyUser) || message.StartsWith("//", StringComparison.Ordinal))
        {
            return message;
        }
        return "[" + WebUtility.HtmlEncode(this.chatReplyUser) + "에게 답장] " +
            WebUtility.HtmlEncode(this.chatReplyText) + "<br>" + message;
    }

    /// <summary>
    /// Checks for null because SetChatInputLock and ChatInput may call it before
    /// InitializeChatConvenience has created the preview.
    /// </summary>
    private void CancelChatReply()
    {
        this.chatReplyUser = this.chatReplyText = null;
        if (this.chatReplyPreview != null)
        {
            this.chatReplyPreview.Visible = false;
        }
    }

    /// <summary>
    /// Counts pending messages in the first list, and in the second only while split. With 3 and 2
    /// in split view, the label shows 5. The bar shows while anything is pending or either visible
    /// list has its scroll held.
    /// </summary>
    private void UpdateLatestChatButton()
    {
        int pending = this.NativeMessages.PendingMessageCount +
            (this.splitView ? this.NativeMessages2.PendingMessageCount : 0);
        this.chatLatestButton.Text = pending > 0
            ? "새 메시지 " + pending + " · 최신으로" : "최신 메시지로 이동";
        bool held = this.NativeMessages.IsScrollHeld ||
            (this.SplitView && this.NativeMessages2.IsScrollHeld);
        this.chatLatestBar.Visible = pending > 0 || held;
    }

    /// <summary>
    /// Both lists jump to the latest message, even when the second is collapsed, before the bar is
    /// refreshed.
    /// </summary>
    private void JumpToLatestChat()
    {
        this.NativeMessages.JumpToLatest();
        this.NativeMessages2.JumpToLatest();
        this.UpdateLatestChatButton();
    }

    /// <summary>
    /// Consumes Ctrl+F so that no find action runs. Escape cancels a visible reply quote. All other
    /// keys go to the base handler.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == (Keys.Control | Keys.F))
        {
            return true;
        }
        if (keyData == Keys.Escape && this.chatReplyPreview != null && this.chatReplyPreview.Visible)
        {
            this.CancelChatReply();
            return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Loads the emoji images and then adds the right-docked emoji button at child index 1 of the
    /// input row. That index places it in docking order relative to the send button and the
    /// spacing.
    /// </summary>
    private void InitializeChatEmoticons()
    {
        InitializeChatEmojiAssets();
        this.chatEmoticonButton = new StudioButton
            {
                Name = "chatEmoticonButton", Dock = DockStyle.Right, Width = 32,
                AccessibleName = "이모지", BackColor = StudioPalette.Surface,
                NoBackground = true
            };
        this.chatEmoticonButton.SetIcon("face-slightly-smiling", true);
        new ToolTip(this.components).SetToolTip(this.chatEmoticonButton, "이모지");
        this.chatEmoticonButton.Click += (_, __) => this.ShowChatEmoticons();
        this.pnlChatInputText.Controls.Add(this.chatEmoticonButton);
        this.pnlChatInputText.Controls.SetChildIndex(this.chatEmoticonButton, 1);
    }

    /// <summary>
    /// Runs once per process. Each resource named LansaLin.ChatEmoji.&lt;hex&gt;.svg is registered
    /// under its code point, and again with U+FE0F appended, so lookups match with or without the
    /// variation selector.
    /// </summary>
    private static void InitializeChatEmojiAssets()
    {
        if (chatEmojiAssetsReady)
        {
            return;
        }
        // The shared emoji map is created only if the AntdUI library has not already set one.
        AntdUI.SvgDb.Emoji ??= new Dictionary<string, string>();
        foreach (string resource in typeof(ChatBox).Assembly.GetManifestResourceNames())
        {
            if (!resource.StartsWith("LansaLin.ChatEmoji.", StringComparison.Ordinal) ||
                !resource.EndsWith(".svg", StringComparison.Ordinal))
            {
                continue;
            }
            // Takes the middle part of the resource name as a hex code point. For
            // "LansaLin.ChatEmoji.1f600.svg", the code is "1f600", which parses to 0x1F600 and
            // becomes a two-unit string.
            string code = resource.Substring("LansaLin.ChatEmoji.".Length,
                resource.Length - "LansaLin.ChatEmoji.".Length - ".svg".Length);
            string value = char.ConvertFromUtf32(Convert.ToInt32(code, 16));
            using Stream stream = typeof(ChatBox).Assembly.GetManifestResourceStream(resource);
            using StreamReader reader = new(stream);
            string svg = reader.ReadToEnd();
            AntdUI.SvgDb.Emoji[value] = svg;
            AntdUI.SvgDb.Emoji[value + "\uFE0F"] = svg;
        }
        // Set only after the loop finishes. If a resource fails to load, a later call scans
        // everything again, and the indexer assignments simply overwrite earlier keys.
        chatEmojiAssetsReady = true;
    }

    /// <summary>
    /// The panel owns the font it creates and disposes it together with itself. The title is 60
    /// pixels narrower than the panel, leaving room for a close button at the top right.
    /// </summary>
    private Panel CreateChatPickerPanel(string title, string description, int width, int height)
    {
        Panel panel = new()
        {
            Size = new Size(width, height), BackColor = StudioPalette.Surface,
            Font = ModernTheme.CreateUiFont(chatPointSize, FontStyle.Regular)
        };
        Font ownedFont = panel.Font;
        panel.Disposed += (_, __) => ownedFont.Dispose();
        panel.Controls.Add(new StudioLabel
        {
            Text = title, Location = new Point(16, 14), Size = new Size(width - 60, 20),
            ForeColor = StudioPalette.Text
        });
        panel.Controls.Add(new StudioLabel
        {
            Text = description, Location = new Point(16, 38), Size = new Size(width - 32, 20),
            ForeColor = StudioPalette.TextMuted
        });
        return panel;
    }

    /// <summary>
    /// Hosts the panel in an auto-closing drop-down at the panel's exact size, with a one-pixel
    /// bordered frame. Closing the popup gives focus back to the input if it is still enabled. The
    /// popup is added to components, so it is disposed with this control.
    /// </summary>
    private ToolStripDropDown CreateChatPickerPopup(Panel panel)
    {
        ModernTheme.CompactButtons(panel);
        ToolStripDropDown popup = new()
        {
            Padding = new Padding(1), BackColor = SystemColors.ActiveBorder,
            AutoClose = true
        };
        popup.Renderer = new ChatPickerBorderRenderer();
        popup.Items.Add(new ToolStripControlHost(panel)
        {
            Margin = Padding.Empty, Padding = Padding.Empty,
            AutoSize = false, Size = panel.Size
        });
        popup.Closed += (_, __) =>
        {
            if (!this.IsDisposed && !this.Disposing && this.txtChatInput.Enabled)
            {
                this.txtChatInput.Focus();
            }
        };
        this.components.Add(popup);
        return popup;
    }

    /// <summary>
    /// Places the popup so its bottom-right corner sits 6 pixels above the anchor's top-right
    /// corner, clamped to the screen's working area. For an anchor at screen (1000, 700), 32 pixels
    /// wide, and a 320×300 popup, the location is (712, 394).
    /// </summary>
    private void ShowChatPicker(ToolStripDropDown popup, Control anchor)
    {
        Rectangle working = System.Windows.Forms.Screen.FromControl(anchor).WorkingArea;
        Point location = anchor.PointToScreen(
            new Point(anchor.Width - popup.Width, -popup.Height - 6));
        location.X = Math.Max(working.Left, Math.Min(location.X, working.Right - popup.Width));
        location.Y = Math.Max(working.Top, Math.Min(location.Y, working.Bottom - popup.Height));
        popup.Show(location);
    }

    /// <summary>
    /// Rebuilds the emoji picker with three tabs of code points; the tab clicked shows its set. The
    /// grid is emptied with a while loop, because each Dispose removes the button from the
    /// collection. Clicks insert the emoji without moving focus, so several can be picked before
    /// Close is pressed.
    /// </summary>
    private void ShowChatEmoticons()
    {
        if (!this.txtChatInput.Enabled)
        {
            return;
        }
        if (this.chatEmojiPopup != null)
        {
            this.chatEmojiPopup.Dispose();
        }

        Size size = ModernTheme.GetPopupSize(UiPopupRole.Picker);
        Panel panel = this.CreateChatPickerPanel(
            "이모지",
            "여러 개를 선택한 후 닫기를 누르세요.",
            size.Width, size.Height);

        FlowLayoutPanel tabs = new() { Location = new Point(12, 66), Size = new Size(296, 34) };
        FlowLayoutPanel grid = new()
        {
            Name = "chatEmojiGrid", Location = new Point(12, 108),
            Size = new Size(296, 152), WrapContents = true, Margin = Padding.Empty
        };
        panel.Controls.Add(tabs);
        panel.Controls.Add(grid);
        panel.Controls.Add(new StudioLabel
        {
            Text = "Twemoji · CC BY 4.0", ForeColor = StudioPalette.TextMuted,
            Location = new Point(16, 280), AutoSize = true
        });

        string[] labels = { "얼굴", "반응", "학습" };
        string[] groups = {
            "1f600 1f603 1f604 1f601 1f606 1f605 1f602 1f923 1f60a 1f607 1f642 1f609 1f60d 1f618 1f60e 1f914 1f62e 1f632 1f622 1f62d 1f624 1f621 1f634 1f917",
            "1f44d 1f44e 1f44f 1f64f 1f44b 1f64c 1f4aa 1f91d 1f44c 270c 261d 1f448 1f449 1f446 1f447 2764 1f499 1f49a 1f49b 1f49c 1f389 1f38a 1f31f 1f525",
            "1f4da 1f4d6 1f4dd 270f 1f58a 1f4cc 1f4ce 1f4c1 1f4a1 1f50d 1f4bb 1f5a5 1f3a4 1f3a7 1f3af 1f3c6 2705 274c 2753 2757 1f514 1f4e2 1f4c5 23f0"
        };
        Action<int> select = index =>
        {
            while (grid.Controls.Count > 0)
            {
                grid.Controls[0].Dispose();
            }
            foreach (Control tabControl in tabs.Controls)
            {
                // Each tab's Tag is the boxed int index set below, so the cast matches.
                bool selected = (int)tabControl.Tag == index;
                tabControl.BackColor = selected ?
                    StudioPalette.Accent : StudioPalette.SurfaceRaised;
                tabControl.ForeColor = selected ? Color.White : StudioPalette.Text;
            }
            foreach (string code in groups[index].Split(' '))
            {
                string emoji = char.ConvertFromUtf32(Convert.ToInt32(code, 16));
                // These six code points get U+FE0F added, matching the second key that
                // InitializeChatEmojiAssets registers. A code with no loaded resource makes the
                // dictionary indexer throw.
                if (code == "2764" || code == "270c" || code == "261d" ||
                    code == "270f" || code == "1f58a" || code == "1f5a5")
                {
                    emoji += "\uFE0F";
                }
                Image image = AntdUI.SvgExtend.SvgToBmp(AntdUI.SvgDb.Emoji[emoji], 26, 26);
                StudioButton button = new()
                {
                    Name = "emoji_" + code, Tag = emoji, AccessibleName = emoji,
                    Image = image, Size = new Size(34, 34),
                    Margin = new Padding(1), BackColor = StudioPalette.Surface
                };
                // Each button owns its rendered bitmap and frees it when disposed, including when
                // a tab switch clears the grid.
                button.Disposed += (_, __) => image.Dispose();
                button.Click += (_, __) => this.InsertChatEmoticon(emoji, false);
                grid.Controls.Add(button);
            }
        };
        for (int i = 0; i < labels.Length; i++)
        {
            // Copies the loop variable so that each tab's click handler captures its own index.
            int index = i;
            StudioButton tab = new()
            {
                Text = labels[i], Tag = index, Size = new Size(88, 30),
                Margin = new Padding(0, 0, 6, 0)
            };
            tab.Click += (_, __) => select(index);
            tabs.Controls.Add(tab);
        }
        select(0);
        StudioButton close = new()
        {
            Name = "closeChatEmojiPicker", Text = string.Empty,
            AccessibleName = "이모지 선택 닫기", Location = new Point(278, 8),
            Size = new Size(28, 28)
        };
        close.SetIcon("x", true);
        // Closing goes through the popup's Closed handler, and the input is focused explicitly as
        // well.
        close.Click += (_, __) =>
        {
            this.chatEmojiPopup.Close();
            this.txtChatInput.Focus();
        };
        panel.Controls.Add(close);

        this.chatEmojiPopup = this.CreateChatPickerPopup(panel);
        this.ShowChatPicker(this.chatEmojiPopup, this.chatEmoticonButton);
    }

    /// <summary>
    /// Refuses input that would pass MaxLength, counting the selected text as replaced. With
    /// MaxLength 100, 99 characters and no selection, a two-unit emoji is rejected. The same text
    /// with one character selected leaves 98, so the emoji fits. Insertion uses EnterText, and a
    /// zero MaxLength skips the check.
    /// </summary>
    private void InsertChatEmoticon(string value, bool focusInput = true)
    {
        if (!this.txtChatInput.Enabled)
        {
            return;
        }
        if (this.txtChatInput.MaxLength > 0)
        {
            int current = this.txtChatInput.Text.Length -
                (this.txtChatInput.SelectedText ?? string.Empty).Length;
            if (current + value.Length > this.txtChatInput.MaxLength)
            {
                return;
            }
        }
        this.txtChatInput.EnterText(value);
        this.myChatReset = false;
        if (focusInput)
        {
            this.txtChatInput.Focus();
        }
    }
}
