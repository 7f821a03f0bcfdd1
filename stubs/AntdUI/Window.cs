// Stands in for the outside AntdUI library: the borderless window base of the client's forms.
using System.Drawing;
using System.Windows.Forms;

namespace AntdUI
{
    public interface ILayeredForm
    {
    }

    public class Button : System.Windows.Forms.Button
    {
    }

    public class Window : Form
    {
        private const int WM_NCHITTEST = 0x84;
        private const int HTCLIENT = 1;
        private const int Edge = 6;

        /// <summary>Frame colour; drawn by the forms themselves.</summary>
        public Color? BorderColor { get; set; }

        /// <summary>Whether the edges of a borderless window resize it.</summary>
        public bool Resizable { get; set; } = true;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg != WM_NCHITTEST || (int)m.Result != HTCLIENT || !Resizable
                || FormBorderStyle != FormBorderStyle.None || WindowState != FormWindowState.Normal)
            {
                return;
            }
            Point p = PointToClient(new Point((short)(long)m.LParam, (short)((long)m.LParam >> 16)));
            bool left = p.X < Edge, right = p.X >= ClientSize.Width - Edge;
            bool top = p.Y < Edge, bottom = p.Y >= ClientSize.Height - Edge;
            // HTLEFT 10, HTRIGHT 11, HTTOP 12, HTTOPLEFT 13, HTTOPRIGHT 14, HTBOTTOM 15, HTBOTTOMLEFT 16, HTBOTTOMRIGHT 17
            int hit = top ? (left ? 13 : right ? 14 : 12) : bottom ? (left ? 16 : right ? 17 : 15) : left ? 10 : right ? 11 : HTCLIENT;
            m.Result = (System.IntPtr)hit;
        }
    }
}
