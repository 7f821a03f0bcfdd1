/*
 * Builds a one-to-one private chat window with a message list, a hidden error label and a bottom
 * row holding a text box and a send button. Enter or a button click runs SendMessage, which hands
 * the text to the callback given to the constructor and clears the box only when that callback
 * returns true. Incoming messages are appended from outside through AddMessage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin;

internal sealed class WhisperChatWindow : StudioWindow
{
    internal readonly NativeChatList Messages;
    internal readonly NativeChatInput Input;
    private readonly Func<string, bool> send;
    private readonly Label status;
    private readonly bool activateOnShow;
    /// <summary>
    /// The window is shown without taking focus unless it was built with activate set to true.
    /// </summary>
    protected override bool ShowWithoutActivation => !activateOnShow;

    internal WhisperChatWindow(string recipient, Func<string, bool> sendMessage, bool activate)
    {
        send = sendMessage;
        activateOnShow = activate;
        Text = recipient + " · 1:1 비밀채팅";
        MinimizeBox = MaximizeBox = ShowInTaskbar = ShowIcon = false;
        StartPosition = FormStartPosition.CenterParent;
        Font = ModernTheme.CreateUiFont(9.75f, FontStyle.Regular);
        var panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = StudioPalette.Surface };
        Messages = new NativeChatList { Name = "whisperMessages", Dock = DockStyle.Fill, Font = Font };
        var inputRow = new Panel { Dock = DockStyle.Bottom, Height = 56, Padding = new Padding(0, 12, 0, 12) };
        var surface = new Panel
        {
            Name = "chatInputSurface", Dock = DockStyle.Fill, Padding = new Padding(8, 4, 8, 4),
            BackColor = Color.FromArgb(247, 247, 247)
        };
        Input = new NativeChatInput
        {
            Name = "whisperInput", BorderStyle = BorderStyle.None, Font = Font, BackColor = surface.BackColor,
            PlaceholderText = "비밀채팅 입력"
        };
        surface.Controls.Add(Input);
        // Re-centres the single-line input vertically whenever the surface is resized or the font
        // changes.
        surface.SizeChanged += delegate { NativeInputLayout.CenterSingleLine(Input, surface); };
        Input.FontChanged += delegate { NativeInputLayout.CenterSingleLine(Input, surface); };
        var sendButton = new StudioButton
        {
            Name = "whisperSend", Text = "확인", AccessibleName = "비밀메시지 보내기",
            Dock = DockStyle.Right, Width = 64, ConsoleStyle = true, Font = Font
        };
        sendButton.SetJoinedEdge(true, true);
        sendButton.SetActive(true, StudioPalette.Accent);
        sendButton.Click += delegate { SendMessage(); };
        Input.KeyPress += delegate(object sender, KeyPressEventArgs e)
        {
            // Character 13 is carriage return, the Enter key. Marking the event handled stops the
            // box from processing it itself.
            if (e.KeyChar != 13) return;
            e.Handled = true;
            SendMessage();
        };
        // Docking is laid out from the last-added control, so the button takes the right edge, the
        // 8-pixel spacer sits beside it and the surface fills the rest.
        inputRow.Controls.Add(surface);
        inputRow.Controls.Add(new Panel { Dock = DockStyle.Right, Width = 8 });
        inputRow.Controls.Add(sendButton);
        status = new StudioLabel { Dock = DockStyle.Bottom, Height = 28, Visible = false, TextAlign = ContentAlignment.MiddleLeft, ForeColor = StudioPalette.Danger };
        // The same order puts the input row at the bottom, the status label above it, and the list
        // in the remaining space.
        panel.Controls.Add(Messages);
        panel.Controls.Add(status);
        panel.Controls.Add(inputRow);
        Controls.Add(panel);
        ModernTheme.ApplyForm(this);
        // Index 0 puts the panel at the top of the z-order, so it is docked last and fills only
        // the space left by any other docked child of the form.
        Controls.SetChildIndex(panel, 0);
        ModernTheme.ApplyPopupSize(this, UiPopupRole.Whisper);
    }

    private void SendMessage()
    {
        // Nothing is sent while an IME composition is still open, so the Enter that confirms
        // composed text does not send it early.
        if (Input.IsImeComposing || string.IsNullOrWhiteSpace(Input.Text)) return;
        // On failure the text stays in the box so it can be resent, and the error label is shown.
        if (!send(Input.Text))
        {
            status.Text = "현재 이 상대에게 메시지를 보낼 수 없습니다.";
            status.Visible = true;
            return;
        }
        Input.Clear();
        status.Visible = false;
        Input.Focus();
    }

    internal void AddMessage(ChatOutputStruct message)
    {
        // The level is cast to a byte before the comparison, so a level of 300 becomes 44 and
        // counts as below 100.
        var adult = (byte)ClientVar.myClient.GetUserLevel(message.UserKey) < 100;
        // The last argument is whether the list is scrolled to its bottom at the time of the call.
        Messages.AddMessage(message.UserLoginId, message.UserKey, (string)message.msg, new DateTime(message.Ticks),
            adult, true, message.RecvUserLoginId, Messages.IsBottom);
    }
}
