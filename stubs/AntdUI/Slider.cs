// Stands in for the outside AntdUI library: a horizontal slider; click or drag sets the value.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AntdUI
{
    public class Slider : Control
    {
        private int minValue, maxValue = 100, value, lineSize = 4, dotSize = 10, dotSizeActive = 12;
        private Color? fill, trackColor;
        private bool hot, dragging;

        public Slider()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>Raised whenever Value changes, by the user or by code.</summary>
        public event EventHandler ValueChanged;

        public int MinValue { get => minValue; set { minValue = value; Invalidate(); } }
        public int MaxValue { get => maxValue; set { maxValue = value; Invalidate(); } }
        public Color? Fill { get => fill; set { fill = value; Invalidate(); } }
        public Color? TrackColor { get => trackColor; set { trackColor = value; Invalidate(); } }
        public int LineSize { get => lineSize; set { lineSize = value; Invalidate(); } }
        public int DotSize { get => dotSize; set { dotSize = value; Invalidate(); } }
        /// <summary>Dot size while the pointer is over the slider or drags it.</summary>
        public int DotSizeActive { get => dotSizeActive; set { dotSizeActive = value; Invalidate(); } }

        public int Value
        {
            get => value;
            set
            {
                int clamped = Math.Max(minValue, Math.Min(maxValue, value));
                if (clamped == this.value)
                {
                    return;
                }
                this.value = clamped;
                Invalidate();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private int Margin0 => Math.Max(dotSize, dotSizeActive) / 2 + 1;

        private int TrackWidth => Math.Max(1, ClientSize.Width - 2 * Margin0);

        private int XOf(int v)
        {
            return maxValue > minValue ? Margin0 + (int)((long)(v - minValue) * TrackWidth / (maxValue - minValue)) : Margin0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Color accent = fill ?? Style.Primary;
            int y = ClientSize.Height / 2, x = XOf(value);
            // Without a TrackColor the track is a fixed light grey, whereas AntdUI takes the track
            // colour from its current theme, so here it does not follow a dark theme.
            using (Pen track = new Pen(trackColor ?? Color.FromArgb(225, 225, 225), lineSize) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (Pen done = new Pen(accent, lineSize) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.DrawLine(track, Margin0, y, Margin0 + TrackWidth, y);
                g.DrawLine(done, Margin0, y, x, y);
            }
            int d = hot || dragging ? dotSizeActive : dotSize;
            Rectangle dot = new Rectangle(x - d / 2, y - d / 2, d, d);
            using (Pen ring = new Pen(accent, 2))
            {
                g.FillEllipse(Brushes.White, dot);
                g.DrawEllipse(ring, dot);
            }
        }

        private void SetFromX(int x)
        {
            Value = minValue + (int)Math.Round((double)(x - Margin0) * (maxValue - minValue) / TrackWidth);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                SetFromX(e.X);
                Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                SetFromX(e.X);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            hot = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hot = false;
            Invalidate();
        }
    }
}
