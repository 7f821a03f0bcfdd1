using System;
using System.Drawing;
using System.IO;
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

        [Fact]
        public void IniFileReadsBackWhatItWrote()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                var ini = new IniFile(path);
                ini.WriteString("Chat", "FontSize", "12");
                ini.WriteString("Chat", "Nick", "김 선생");
                Assert.Equal(12, ini.GetInt("Chat", "FontSize", 0));
                Assert.Equal("김 선생", ini.GetKeyValuesInSection("Chat")["Nick"]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
