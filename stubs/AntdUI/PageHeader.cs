// Stands in for the outside AntdUI library: a title bar with the window buttons of its form.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AntdUI
{
    public class PageHeader : Control
    {
        private enum Part { None, Minimize, Maximize, Close }

        private readonly ToolTip tooltip = new ToolTip();
        private bool showButton = true, minimizeBox = true, maximizeBox = true, dividerShow, useTextBold;
        private int? closeSize;
        private Color? dividerColor;
        private Part hover, pressed;
        private Point dragFrom;
        private bool dragging;

        public PageHeader()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public bool DragMove { get; set; } = true;
        public bool EnableDoubleClickMaximize { get; set; }
        public bool EnableButtonTooltip { get; set; }
        /// <summary>Draws the title in the system caption font instead of the control's font.</summary>
        public bool UseTitleFont { get; set; }

        public bool ShowButton { get => showButton; set { showButton = value; Invalidate(); } }
        public bool MinimizeBox { get => minimizeBox; set { minimizeBox = value; Invalidate(); } }
        public bool MaximizeBox { get => maximizeBox; set { maximizeBox = value; Invalidate(); } }
        /// <summary>Width of each window button before DPI scaling; 48 when unset.</summary>
        public int? CloseSize { get => closeSize; set { closeSize = value; Invalidate(); } }
        public bool UseTextBold { get => useTextBold; set { useTextBold = value; Invalidate(); } }
        public bool DividerShow { get => dividerShow; set { dividerShow = value; Invalidate(); } }
        public Color? DividerColor { get => dividerColor; set { dividerColor = value; Invalidate(); } }

        private int ButtonWidth => (int)Math.Ceiling(CloseSize.GetValueOrDefault(48) * Config.Dpi);

        /// <summary>The buttons from the right edge leftwards: close, maximise, minimise.</summary>
        private Rectangle ButtonRect(Part part)
        {
            if (!ShowButton || part == Part.None || part == Part.Maximize && !MaximizeBox || part == Part.Minimize && !MinimizeBox)
            {
                return Rectangle.Empty;
            }
            int index = part == Part.Close ? 1 : part == Part.Maximize ? 2 : MaximizeBox ? 3 : 2;
            return new Rectangle(ClientSize.Width - index * ButtonWidth, 0, ButtonWidth, ClientSize.Height);
        }

        private Part PartAt(Point point)
        {
            foreach (Part part in new[] { Part.Close, Part.Maximize, Part.Minimize })
            {
                if (ButtonRect(part).Contains(point))
                {
                    return part;
                }
            }
            return Part.None;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.TextRenderingHint = Config.TextRenderingHint;
            int buttons = ShowButton ? (1 + (MinimizeBox ? 1 : 0) + (MaximizeBox ? 1 : 0)) * ButtonWidth : 0;
            if (!string.IsNullOrEmpty(Text))
            {
                Font baseFont = UseTitleFont ? SystemFonts.CaptionFont : Font;
                using (Font font = new Font(baseFont, UseTextBold ? FontStyle.Bold : baseFont.Style))
                {
                    Rectangle area = new Rectangle(Padding.Left + 12, 0, Math.Max(0, ClientSize.Width - buttons - Padding.Left - 24), ClientSize.Height);
                    TextRenderer.DrawText(g, Text, font, area, ForeColor, TextFormatFlags.VerticalCenter
                        | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                }
            }
            foreach (Part part in new[] { Part.Close, Part.Maximize, Part.Minimize })
            {
                Rectangle r = ButtonRect(part);
                if (!r.IsEmpty)
                {
                    DrawButton(g, part, r);
                }
            }
            if (DividerShow)
            {
                using (Pen pen = new Pen(DividerColor ?? SystemColors.ControlDark))
                {
                    g.DrawLine(pen, 0, ClientSize.Height - 1, ClientSize.Width, ClientSize.Height - 1);
                }
            }
        }

        private void DrawButton(Graphics g, Part part, Rectangle r)
        {
            Color glyph = ForeColor;
            if (part == hover)
            {
                Color back = part == Part.Close ? Color.FromArgb(232, 17, 35) : Color.FromArgb(pressed == part ? 48 : 24, ForeColor);
                using (Brush brush = new SolidBrush(back))
                {
                    g.FillRectangle(brush, r);
                }
                if (part == Part.Close)
                {
                    glyph = Color.White;
                }
            }
            // The close, maximise and minimise glyphs are drawn here as plain lines and
            // rectangles, whereas AntdUI draws its window buttons from its built-in SVG icons.
            int s = (int)(10 * Config.Dpi);
            Rectangle box = new Rectangle(r.X + (r.Width - s) / 2, r.Y + (r.Height - s) / 2, s, s);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(glyph, Config.Dpi))
            {
                switch (part)
                {
                    case Part.Close:
                        g.DrawLine(pen, box.Left, box.Top, box.Right, box.Bottom);
                        g.DrawLine(pen, box.Left, box.Bottom, box.Right, box.Top);
                        break;
                    case Part.Minimize:
                        g.DrawLine(pen, box.Left, box.Top + s / 2, box.Right, box.Top + s / 2);
                        break;
                    default:
                        if (FindForm()?.WindowState == FormWindowState.Maximized)
                        {
                            g.DrawRectangle(pen, box.X + 2, box.Y, s - 2, s - 2);
                            box = new Rectangle(box.X, box.Y + 2, s - 2, s - 2);
                        }
                        g.DrawRectangle(pen, box);
                        break;
                }
            }
            g.SmoothingMode = SmoothingMode.Default;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            pressed = PartAt(e.Location);
            Form form = FindForm();
            dragging = pressed == Part.None && DragMove && form != null && form.WindowState == FormWindowState.Normal && e.Clicks == 1;
            dragFrom = e.Location;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                Form form = FindForm();
                form.Location = new Point(form.Left + e.X - dragFrom.X, form.Top + e.Y - dragFrom.Y);
                return;
            }
            Part part = PartAt(e.Location);
            if (part != hover)
            {
                hover = part;
                Invalidate();
                string tip = null;
                if (EnableButtonTooltip && part != Part.None)
                {
                    tip = Localization.Get(part == Part.Close ? "Close" : part == Part.Minimize ? "Minimize"
                        : FindForm()?.WindowState == FormWindowState.Maximized ? "Restore" : "Maximize");
                }
                tooltip.SetToolTip(this, tip);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hover = Part.None;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
            Part part = pressed;
            pressed = Part.None;
            Invalidate();
            Form form = FindForm();
            if (e.Button != MouseButtons.Left || part == Part.None || part != PartAt(e.Location) || form == null)
            {
                return;
            }
            if (part == Part.Close)
            {
                form.Close();
            }
            else if (part == Part.Minimize)
            {
                form.WindowState = FormWindowState.Minimized;
            }
            else
            {
                ToggleMaximize(form);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Form form = FindForm();
            if (EnableDoubleClickMaximize && e.Button == MouseButtons.Left && PartAt(e.Location) == Part.None && form != null)
            {
                ToggleMaximize(form);
            }
        }

        private void ToggleMaximize(Form form)
        {
            form.WindowState = form.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tooltip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
