// Stands in for the outside AntdUI library: a text box with AntdUI's input settings.
using System.Windows.Forms;

namespace AntdUI
{
    public class Input : TextBox
    {
        private int borderWidth = 1;
        private bool autoScroll, useContextMenu = true;

        /// <summary>0 draws no border, otherwise a single line.</summary>
        public int BorderWidth
        {
            get => borderWidth;
            set { borderWidth = value; BorderStyle = value > 0 ? BorderStyle.FixedSingle : BorderStyle.None; }
        }

        /// <summary>Vertical scroll bar of a multiline box.</summary>
        public bool AutoScroll
        {
            get => autoScroll;
            set { autoScroll = value; ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None; }
        }

        /// <summary>False gives the box an empty menu in place of the default edit menu.</summary>
        public bool UseContextMenu
        {
            get => useContextMenu;
            set { useContextMenu = value; ContextMenu = value ? null : new ContextMenu(); }
        }

        // Plain drawing: these are kept but do not change how the text box looks.
        public int WaveSize { get; set; }
        public int Radius { get; set; }
        public int PaddingLR { get; set; }
        public bool CaretVisible { get; set; } = true;
        public string EmojiFont { get; set; }
    }
}
