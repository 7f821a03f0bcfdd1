using System;
using System.Threading;
using System.Windows.Forms;
using LansaLin;
using Xunit;

namespace LansaLin.Tests
{
    // Runs with the Windows stand-in of stubs/win32 (MONO_CONFIG from LansaLin.Tests.runsettings).
    public class WindowsApiTests
    {
        // A native call that fails inside a window procedure reaches Application.ThreadException.
        static Exception FaultWhile(Action action)
        {
            Exception fault = null;
            ThreadExceptionEventHandler record = (sender, e) => fault = e.Exception;
            Application.ThreadException += record;
            try
            {
                action();
            }
            finally
            {
                Application.ThreadException -= record;
            }
            return fault;
        }

        [Fact]
        public void ChatInputCreatesItsHandle()
        {
            Assert.Null(FaultWhile(() =>
            {
                using (var input = new NativeChatInput { PlaceholderText = "메시지" })
                    Assert.NotEqual(IntPtr.Zero, input.Handle);
            }));
        }
    }
}
