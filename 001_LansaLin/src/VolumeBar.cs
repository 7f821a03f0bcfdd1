/*
 * Draws a horizontal slider from three images and turns left-button presses and drags into an
 * integer Value. Each change is reported through ValueChangedEvent. Paint calls Draw, which maps
 * Value to a pixel position for the handle. The mouse handlers call SetValue, which maps a pixel
 * back to a value, clamps it to Minimum..Maximum, notifies listeners and invalidates so the next
 * Paint redraws.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AntdUI;

namespace LansaLin
{
    public class VolumeBar : UserControl
    {
        private IContainer components;
        public delegate void ValueChangedDelegate(int value);

        /// <summary>
        /// Raised only from SetValue, after clamping, with the new Value.
        /// </summary>
        public ValueChangedDelegate ValueChangedEvent;

        public VolumeBar()
        {
            this.InitializeComponent();
            this.Maximum = 100;
            this.Minimum = 0;
            this.Value = 50;
        }

        public VolumeBar(string name)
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

        public Image BarOnImage { get; set; }
        public Image BarOffImage { get; set; }
        public Image BarHandleImage { get; set; }

        private void Draw(System.Drawing.Graphics g)
        {
            if (Maximum == 0)
                return;

            if (g == null)
                g = CreateGraphics();

            // The handle centre moves between half the handle width and Width minus that half.
            // Example: with Width 126, a 10-pixel handle, Maximum 100 and Value 50, w is 116 and x
            // is 5 + 58 = 63. Columns left of x come from BarOnImage and the rest from
            // BarOffImage, and the handle is centred on x.
            float w = this.Width - BarHandleImage.Width;
            int w1 = BarHandleImage.Width / 2;

            int x = (int)(w1 + w / Maximum * Value);

            g.Clear(BackColor);
            g.DrawImage(BarOnImage, 0, 0, new Rectangle(0, 0, x, BarOnImage.Height), GraphicsUnit.Pixel);
            g.DrawImage(BarOffImage, x, 0, new Rectangle(x, 0, BarOffImage.Width, BarOffImage.Height), GraphicsUnit.Pixel);
            g.DrawImage(BarHandleImage, x - BarHandleImage.Width / 2, 0);
        }

        private void VolumeBar_Paint(object sender, PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        private void VolumeBar_MouseDown(object sender, MouseEventArgs e)
        {
            SetValue(e.X);
        }

        private void VolumeBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                SetValue(e.X);
        }

        private void SetValue(int eX)
        {
            float w = this.Width - BarHandleImage.Width;
            int w1 = BarHandleImage.Width / 2;

            // This is the inverse of Draw's mapping, computed in float. With the same sizes, a
            // press at X 63 gives (63 - 5) / 116 * 100 = 50. Presses left of the track give
            // negative values, which the next line raises to Minimum.
            int v = (int)((eX - w1) / w * Maximum);

            v = Math.Min(Maximum, Math.Max(Minimum, v));
            Value = v;

            ValueChangedEvent?.Invoke(Value);
            this.Invalidate();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VolumeBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.Name = "VolumeBar";
            this.Size = new System.Drawing.Size(126, 21);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.VolumeBar_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VolumeBar_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.VolumeBar_MouseMove);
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
