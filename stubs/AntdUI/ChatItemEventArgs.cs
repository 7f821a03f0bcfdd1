// Stands in for the outside AntdUI library: the click on an item of a chat list.
using System.Windows.Forms;

namespace AntdUI
{
    public class ChatItemEventArgs : MouseEventArgs
    {
        public ChatItemEventArgs(Chat.ChatItem item, MouseEventArgs e)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            Item = item;
        }

        public Chat.ChatItem Item { get; }
    }
}

// The item type stands in namespace AntdUI.Chat, which the client imports (ChatView.cs, ClientObject.cs)
// without using any other type from it.
namespace AntdUI.Chat
{
    public class ChatItem
    {
        public object Tag { get; set; }
    }
}
