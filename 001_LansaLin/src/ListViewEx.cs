using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// Participant list. Rows are owner-drawn: a role dot, the name, a microphone mark for a
    /// participant on the air, and the row actions the form draws at the right edge.
    /// </summary>
    internal sealed class ListViewEx : ListView
    {
        private const int SB_HORZ = 0;

        [DllImport("user32.dll")]
        private static extern bool ShowScrollBar(IntPtr window, int bar, bool show);

        internal ListViewEx()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// Extra left inset of the row content, in pixels.
        /// </summary>
        internal int ControlPadding { get; set; }

        /// <summary>
        /// Draws the actions of a row inside its bounds and returns the x where the row's text must
        /// end.
        /// </summary>
        internal Func<ListViewItem, Graphics, Rectangle, int> DrawRowActions { get; set; }

        internal void HideHorizScrollBar()
        {
            if (IsHandleCreated)
            {
                ShowScrollBar(Handle, SB_HORZ, false);
            }
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            base.OnDrawSubItem(e);
            Graphics g = e.Graphics;
            Rectangle row = e.Bounds;
            using (Brush background = new SolidBrush(e.Item.Selected ? StudioPalette.AccentTint(12) : BackColor))
            {
                g.FillRectangle(background, row);
            }
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
                | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            if (e.ColumnIndex > 0)
            {
                Image subImage = e.SubItem is ImageListViewExSubItem imageSub ? imageSub.MyImage : null;
                if (subImage != null)
                    g.DrawImage(subImage, row.Left, row.Top + (row.Height - subImage.Height) / 2, subImage.Width, subImage.Height);
                else
                    TextRenderer.DrawText(g, e.SubItem.Text, Font, row, ForeColor, flags);
                return;
            }
            var participant = e.Item as ImageListViewExItem;
            int left = row.Left + ControlPadding + 8;
            int dot = Math.Max(6, row.Height / 4);
            if (participant != null)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Brush role = new SolidBrush(participant.RoleColor))
                {
                    g.FillEllipse(role, left, row.Top + (row.Height - dot) / 2, dot, dot);
                }
                left += dot + 8;
                if (participant.MyImage != null)
                {
                    Image image = participant.MyImage;
                    g.DrawImage(image, left, row.Top + (row.Height - image.Height) / 2, image.Width, image.Height);
                    left += image.Width + 4;
                }
            }
            int right = DrawRowActions == null ? row.Right : DrawRowActions(e.Item, g, row);
            if (participant != null && participant.MicrophoneParticipant)
            {
                int size = Math.Max(12, row.Height - 14);
                right -= size + 4;
                using (Bitmap mic = ModernIcons.CreateGlyph(ModernIcons.GlyphMicrophone, StudioPalette.Success, size))
                {
                    g.DrawImage(mic, right, row.Top + (row.Height - size) / 2, size, size);
                }
            }
            TextRenderer.DrawText(g, e.Item.Text, Font, Rectangle.FromLTRB(left, row.Top, Math.Max(left, right - 4), row.Bottom),
                StudioPalette.Text, flags);
        }

        /// <summary>
        /// Orders rows by the text of one sub-item; a row without that sub-item sorts as empty.
        /// </summary>
        internal sealed class ListViewSubItemComparerText : IComparer
        {
            private readonly int column;
            private readonly SortOrder order;

            internal ListViewSubItemComparerText(int column, SortOrder order)
            {
                this.column = column;
                this.order = order;
            }

            public int Compare(object x, object y)
            {
                int result = string.Compare(SubItemText(x), SubItemText(y), StringComparison.CurrentCulture);
                return order == SortOrder.Descending ? -result : result;
            }

            private string SubItemText(object item)
            {
                ListViewItem row = (ListViewItem)item;
                return row.SubItems.Count > column ? row.SubItems[column].Text : string.Empty;
            }
        }
    }

    internal sealed class ImageListViewExItem : ListViewItem
    {
        internal Image MyImage { get; set; }
        internal Color RoleColor { get; set; }
        internal bool MicrophoneParticipant { get; set; }
    }

    internal class ListViewExSubItem : ListViewItem.ListViewSubItem
    {
        internal ListViewExSubItem(string text) : base(null, text)
        {
        }
    }

    internal sealed class ImageListViewExSubItem : ListViewExSubItem
    {
        internal ImageListViewExSubItem() : base(string.Empty)
        {
        }

        internal Image MyImage { get; set; }
    }
}
