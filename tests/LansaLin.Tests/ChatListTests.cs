using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LansaLin.Tests
{
    public class ChatListTests
    {
        /// <summary>
        /// Lines are added as ChatView adds them, following while the view is at the bottom. Once
        /// the user scrolls up, new lines are counted as pending until the jump to the latest.
        /// </summary>
        [Fact]
        public void ListFollowsLatestLineAndCountsLinesWhileHeld()
        {
            using (var list = new NativeChatList { Dock = DockStyle.None, Size = new Size(300, 120) })
            {
                for (int i = 0; i < 20; i++)
                    list.AddMessage("alice", 1, "<font color='#FF0000'><b>line " + i + "</b></font>", DateTime.Now, true, false, null, list.IsBottom);
                Assert.True(list.IsBottom);
                Assert.Equal(0, list.PendingMessageCount);

                list.Controls.OfType<VScrollBar>().Single().Value = 0;
                Assert.True(list.IsScrollHeld);
                int changes = 0;
                list.LatestStateChanged += (sender, e) => changes++;
                for (int i = 0; i < 3; i++)
                    list.AddMessage("bob", 2, "new " + i, DateTime.Now, true, false, null, list.IsBottom);
                Assert.False(list.IsBottom);
                Assert.Equal(3, list.PendingMessageCount);
                Assert.Equal(3, changes);

                list.JumpToLatest();
                Assert.True(list.IsBottom);
                Assert.False(list.IsScrollHeld);
                Assert.Equal(0, list.PendingMessageCount);
            }
        }
    }
}
