/*
 * Paints a level meter that shows the left part of LevelImage in proportion to Value over Maximum.
 * The meter sits on top of an optional full LevelBaseImage and is centred vertically in the
 * control. The control has no input handling, so changes to Value show only on the next Paint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AntdUI;

namespace LansaLin
{
    public class VolumeLevel : UserControl
    {
        private IContainer components;

        public VolumeLevel()
        {
            this.InitializeComponent();

            this.Maximum = 100;
            this.Minimum = 0;
            this.Value = 50;
        }

        public VolumeLevel(string name)
        {
            this.Name = name;
            this.InitializeComponent();

            this.Maximum = 100;
            this.Minimum = 0;
            this.Value = 50;
        }

        public int Maximum { get; set; }
        public int Minimum { get; set; }
        public int Value { get; set; }

        public Image LevelImage { get; set; }
        public Image LevelBaseImage { get; set; }

        private void Draw(System.Drawing.Graphics g)
        {
            if (LevelImage == null)
                return;
            if (Maximum == 0)
                return;

            if (g == null)
                g = CreateGraphics();

            int minX = 0;
            float w = LevelImage.Width;

            // The visible width is the image width scaled by Value / Maximum. Example: a
            // 20-pixel-wide LevelImage with Maximum 100 and Value 50 gives x = 10, so ten columns
            // of the level image are drawn over the base. In a control 21 pixels high, a 15-pixel
            // image lands at y = 3.
            int x = (int)(minX + w / Maximum * Value);
            int y = (this.Height - LevelImage.Height) / 2;

            g.Clear(BackColor);
            if (LevelBaseImage != null)
                g.DrawImage(LevelBaseImage, 0, y);
            g.DrawImage(LevelImage, 0, y, new Rectangle(0, 0, x, LevelImage.Height), GraphicsUnit.Pixel);
        }

        private void VolumeLevel_Paint(object sender, PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VolumeLevel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.DoubleBuffered = true;
            this.Name = "VolumeLevel";
            this.Size = new System.Drawing.Size(21, 21);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.VolumeLevel_Paint);
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
