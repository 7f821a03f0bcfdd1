using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// One caster tile of the main window. An output tile (avOut) plays a caster: play and mute
    /// toggles and the receive volume. The input tile (avIn) shows this client's own microphone:
    /// its level and the time on the air. Setting OnPlay, Mute or Volume reports the change.
    /// </summary>
    public class AVPanel : UserControl
    {
        public enum AVMODE { avIn, avOut }

        public Action<bool> PlayChangedEvent;
        public Action<int> VolumeChangedEvent;
        public event Action<bool> MuteChagedEvent;

        private static Image barOn, barOff, barHandle, levelImage;
        private readonly StudioButton play, mute;
        private readonly VolumeBar volume;
        private readonly VolumeLevel level;
        private readonly Label time;
        private AVMODE mode = AVMODE.avOut;
        private bool onPlay, pause, muted;

        public AVPanel()
        {
            CreateImages();
            BackColor = StudioPalette.Surface;
            play = new StudioButton { Name = "avPlay", AccessibleName = "재생", Size = new Size(32, 28), NoBackground = true };
            mute = new StudioButton { Name = "avMute", AccessibleName = "음소거", Size = new Size(32, 28), NoBackground = true };
            play.Click += (sender, e) => OnPlay = !OnPlay;
            mute.Click += (sender, e) => Mute = !Mute;
            volume = new VolumeBar { Name = "avVolume", BackColor = BackColor, BarOnImage = barOn, BarOffImage = barOff, BarHandleImage = barHandle };
            // The bar has taken the dragged value already, so only the report is left.
            volume.ValueChangedEvent = value => { if (VolumeChangedEvent != null) VolumeChangedEvent(value); };
            level = new VolumeLevel { Name = "avLevel", BackColor = BackColor, LevelImage = levelImage, Value = 0 };
            time = new StudioLabel { Name = "avTime", Text = "00:00:00", TextAlign = ContentAlignment.MiddleRight, ForeColor = StudioPalette.TextMuted };
            Controls.AddRange(new Control[] { play, mute, volume, level, time });
            UpdateGlyphs();
            ApplyMode();
        }

        public AVMODE AvMode { get { return mode; } set { mode = value; ApplyMode(); } }

        /// <summary>
        /// Width of the tile's picture area, compared by the main window to notice a new layout.
        /// </summary>
        public int ImageWidth { get { return ClientSize.Width; } }

        public bool OnPlay
        {
            get { return onPlay; }
            set
            {
                if (onPlay == value) return;
                onPlay = value;
                UpdateGlyphs();
                if (PlayChangedEvent != null) PlayChangedEvent(value);
            }
        }

        public bool Pause { get { return pause; } set { pause = value; UpdateGlyphs(); } }

        public bool Mute
        {
            get { return muted; }
            set
            {
                if (muted == value) return;
                muted = value;
                UpdateGlyphs();
                if (MuteChagedEvent != null) MuteChagedEvent(value);
            }
        }

        public int Volume
        {
            get { return volume.Value; }
            set
            {
                value = Math.Max(0, Math.Min(100, value));
                if (volume.Value == value) return;
                volume.Value = value;
                volume.Invalidate();
                if (VolumeChangedEvent != null) VolumeChangedEvent(value);
            }
        }

        public int OutLevel { set { level.Value = Math.Max(0, Math.Min(100, value)); level.Invalidate(); } }

        public TimeSpan PlayTime { set { time.Text = value.ToString(@"hh\:mm\:ss"); } }

        private void UpdateGlyphs()
        {
            play.SetIcon(onPlay && !pause ? "vod-pause" : "vod-play", true);
            play.AccessibleName = onPlay && !pause ? "일시 정지" : "재생";
            mute.SetIcon(muted ? "volume-x" : "volume-2", true);
        }

        private void ApplyMode()
        {
            bool output = mode == AVMODE.avOut;
            play.Visible = mute.Visible = volume.Visible = output;
            level.Visible = time.Visible = !output;
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int row = Math.Max(0, ClientSize.Height - 28);
            play.Location = new Point(0, row);
            mute.Location = new Point(play.Right, row);
            volume.SetBounds(mute.Right + 4, row + 4, Math.Max(20, ClientSize.Width - mute.Right - 8), 21);
            level.SetBounds(4, row + 4, Math.Max(21, ClientSize.Width / 2 - 8), 21);
            time.SetBounds(ClientSize.Width / 2, row, ClientSize.Width / 2 - 4, 28);
        }

        /// <summary>
        /// VolumeBar and VolumeLevel draw from images; these are made once and cut by the bars to
        /// their width.
        /// </summary>
        private static void CreateImages()
        {
            if (barOn != null) return;
            barOn = Track(StudioPalette.Accent);
            barOff = Track(StudioPalette.Border);
            var handle = new Bitmap(12, 21);
            using (Graphics g = Graphics.FromImage(handle))
            using (Brush brush = new SolidBrush(StudioPalette.Accent))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.FillEllipse(brush, 0, 4, 12, 12);
            }
            barHandle = handle;
            var meter = new Bitmap(200, 10);
            using (Graphics g = Graphics.FromImage(meter))
            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 200, 10),
                StudioPalette.Success, StudioPalette.Danger, 0f))
            {
                g.FillRectangle(brush, 0, 0, 200, 10);
            }
            levelImage = meter;
        }

        private static Image Track(Color color)
        {
            var track = new Bitmap(1024, 21);
            using (Graphics g = Graphics.FromImage(track))
            using (Brush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, 0, 9, 1024, 3);
            }
            return track;
        }
    }
}
