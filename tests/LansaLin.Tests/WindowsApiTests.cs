using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LansaLin;
using Xunit;

namespace LansaLin.Tests
{
    // Runs on the Windows stand-in of stubs/win32 (the runsettings that its win32.targets writes).
    public class WindowsApiTests
    {
        [Fact]
        public void ChatInputOnResizableFormCreatesItsHandles()
        {
            // A native call that fails inside a window procedure reaches Application.ThreadException.
            Exception fault = null;
            ThreadExceptionEventHandler record = (sender, e) => fault = e.Exception;
            Application.ThreadException += record;
            try
            {
                using (var form = new Form { Size = new Size(400, 300) })
                using (new StudioWindowResize(form))
                {
                    var input = new NativeChatInput { PlaceholderText = "메시지" };
                    form.Controls.Add(input);
                    form.Show();
                    Application.DoEvents();
                    Assert.True(input.IsHandleCreated);
                }
            }
            finally
            {
                Application.ThreadException -= record;
            }
            Assert.Null(fault);
        }
    }
}
