using AntdUI;
using AntdUI.Chat;
using System.Media;
using System.Net.Sockets;
using System.Windows.Forms;
using AntdUIChat = AntdUI.Chat;
using static LansaLin.LansaLinRes;

namespace LansaLin
{
}
