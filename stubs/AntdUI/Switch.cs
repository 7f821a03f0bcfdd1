// Stands in for the outside AntdUI library: an on/off switch; a click toggles it.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AntdUI
{
    public class Switch : Control
    {
        private bool isChecked;
        private Color? fill;
        private int waveSize = 4;

        public Switch()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Cursor = Cursors.Hand;
        }

        /// <summary>Raised whenever Checked changes, by a click or by code.</summary>
        public event EventHandler CheckedChanged;

        public Color? Fill { get => fill; set { fill = value; Invalidate(); } }
        /// <summary>Margin kept round the track for the click wave (the wave itself is not drawn).</summary>
        public int WaveSize { get => waveSize; set { waveSize = value; Invalidate(); } }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (value == isChecked)
                {
                    return;
                }
                isChecked = value;
                Invalidate();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Checked = !Checked;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle r = Rectangle.Inflate(ClientRectangle, -waveSize, -waveSize);
            if (r.Width < 2 || r.Height < 2)
            {
                return;
            }
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int h = r.Height;
            using (GraphicsPath track = new GraphicsPath())
            using (Brush brush = new SolidBrush(isChecked ? fill ?? Style.Primary : Color.FromArgb(191, 191, 191)))
            {
                track.AddArc(r.X, r.Y, h, h, 90, 180);
                track.AddArc(r.Right - h - 1, r.Y, h, h, 270, 180);
                track.CloseFigure();
                g.FillPath(brush, track);
            }
            int knob = h - 4;
            // The knob jumps straight to its new end on each change, whereas the AntdUI switch
            // slides it across with an animation.
            int x = isChecked ? r.Right - knob - 3 : r.X + 2;
            g.FillEllipse(Brushes.White, x, r.Y + 2, knob, knob);
        }
    }
}
