/*
 * Provides two pieces of custom chrome: overlay scrollbars for an image shown inside a panel, and
 * a styled popup menu with its renderers. StudioScreenScrollbars keeps one scroll offset and
 * recomputes everything in Refresh whenever the panel, image or header changes. Its thumb-drawn
 * ScreenScrollbar children report requested positions back through Changed, and Refresh clamps
 * them before pushing them back into the bars. StudioMenu sizes itself on opening, turns wheel
 * notches into item-by-item selection moves, and relies on StudioMenuRenderer, which draws the
 * icon and check inside the text pass. ModernToolStripRenderer and its color table flatten the
 * professional renderer's gradients into solid fills.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace LansaLin
{
    /// <summary>
    /// Scrolls a PictureBox inside a Panel by moving the image's Location, with an optional header
    /// control pinned above the scrollable area. Bars appear only when fitted() returns false, an
    /// image is loaded, and the image is larger than the space left beside the other bar.
    /// </summary>
    internal sealed class StudioScreenScrollbars:IDisposable
    {
        private readonly Panel viewport;
        private readonly PictureBox image;
        private readonly Control header;
        private readonly Func<bool> fitted;
        /// <summary>
        /// Content offset in pixels, clamped by Refresh to 0 through (image size minus visible
        /// size) on each shown axis and forced to 0 on a hidden one.
        /// </summary>
        private Point offset;
        /// <summary>
        /// Set during Refresh so that Layout and SizeChanged events raised by its own SetBounds,
        /// Visible and Location changes do not re-enter it.
        /// </summary>
        private bool updating;
        private bool disposed;
        private readonly ScreenScrollbar horizontal=new ScreenScrollbar(true);
        private readonly ScreenScrollbar vertical=new ScreenScrollbar(false);
        private readonly Panel corner=new Panel{Name="screenScrollCorner",TabStop=false};
        /// <summary>
        /// Negated offset, matching the sign convention of Panel.AutoScrollPosition.
        /// </summary>
        internal Point ScrollPosition{get{return new Point(-offset.X,-offset.Y);}}
        internal StudioScreenScrollbars(Panel viewport,PictureBox image,Control header,Func<bool> fitted)
        {
            this.viewport=viewport;
            this.image=image;
            this.header=header;
            this.fitted=fitted;
            // The panel's own scrollbars are switched off so only the custom bars drive the
            // offset.
            viewport.AutoScroll=false;
            horizontal.Name="screenHorizontalScroll";
            vertical.Name="screenVerticalScroll";
            viewport.Controls.AddRange(new Control[]{horizontal,vertical,corner});
            // Each bar changes only its own axis and keeps the current offset on the other.
            horizontal.Changed+=value=>ScrollTo(value,offset.Y);
            vertical.Changed+=value=>ScrollTo(offset.X,value);
            viewport.Layout+=LayoutChanged;
            image.SizeChanged+=GeometryChanged;
            viewport.MouseWheel+=MouseWheel;
            image.MouseWheel+=MouseWheel;
            if(header!=null)
            {
                header.VisibleChanged+=GeometryChanged;
                header.SizeChanged+=GeometryChanged;
            }
            // Tying Dispose to the panel's disposal detaches the handlers when the panel goes
            // away.
            viewport.Disposed+=(a,b)=>Dispose();
            Refresh();
        }

        /// <summary>
        /// Stores the requested offset unclamped; Refresh then clamps it and moves the image and
        /// thumbs.
        /// </summary>
        internal void ScrollTo(int x,int y)
        {
            offset=new Point(x,y);
            Refresh();
        }

        private void LayoutChanged(object sender,LayoutEventArgs e){Refresh();}
        private void GeometryChanged(object sender,EventArgs e){Refresh();}

        private void MouseWheel(object sender,MouseEventArgs e)
        {
            // With no bar visible, the event is left unhandled so the wheel can reach other
            // handlers.
            if(!vertical.Visible && !horizontal.Visible) return;
            var handled=e as HandledMouseEventArgs;
            if(handled!=null && handled.Handled) return;
            int perNotch=SystemInformation.MouseWheelScrollLines;
            if(perNotch==0) return;
            // A negative line count means page-at-a-time scrolling, so one notch moves the
            // viewport height minus the header height (at least 1). Otherwise each line is 24 px:
            // Delta 120 with 3 lines gives 120*72/120 = 72 px. A positive delta lowers the offset,
            // toward the start.
            int pixels=e.Delta*(perNotch<0?Math.Max(1,viewport.Height-(header==null?0:header.Height)):24*perNotch)/SystemInformation.MouseWheelScrollDelta;
            // Shift, or having only a horizontal bar, sends the wheel to the horizontal axis.
            if((Control.ModifierKeys&Keys.Shift)!=0 || !vertical.Visible)
                ScrollTo(offset.X-pixels,offset.Y);
            else
                ScrollTo(offset.X,offset.Y-pixels);
            if(handled!=null) handled.Handled=true;
        }

        internal void Refresh()
        {
            // Skipped after disposal, while already running, or once the panel is gone.
            if(disposed || updating || viewport.IsDisposed) return;
            updating=true;
            try
            {
                int headerBottom=header!=null && header.Visible?header.Bottom:0;
                // Bar thickness scales 12 px from 96 DPI and never drops below 10: 144 DPI gives
                // 18.
                int thickness=Math.Max(10,(int)Math.Round(12*viewport.DeviceDpi/96f));
                int fullWidth=Math.Max(0,viewport.ClientSize.Width);
                int fullHeight=Math.Max(0,viewport.ClientSize.Height-headerBottom);
                bool zoomed=!fitted() && image.Image!=null;
                bool showX=false,showY=false;
                // A vertical bar reduces viewport width, which can reveal the
                // need for a horizontal bar; one extra pass reaches the fixed
                // point for both axes.
                for(int pass=0;pass<3;pass++)
                {
                    // Example with no header, a 400x300 viewport, thickness 12 and a 395x310
                    // image: the first pass gives X hidden (395 is not over 400) and Y shown (310
                    // over 300). The second pass shows X, because 395 is over 388, and Y stays
                    // shown, because 310 is over 288.
                    showX=zoomed && image.Width>Math.Max(0,fullWidth-(showY?thickness:0));
                    showY=zoomed && image.Height>Math.Max(0,fullHeight-(showX?thickness:0));
                }
                int width=Math.Max(0,fullWidth-(showY?thickness:0));
                int height=Math.Max(0,fullHeight-(showX?thickness:0));
                // The range upper bound is non-negative here because a bar is shown only when the
                // image exceeds the visible size.
                offset.X=showX?Math.Max(0,Math.Min(offset.X,image.Width-width)):0;
                offset.Y=showY?Math.Max(0,Math.Min(offset.Y,image.Height-height)):0;
                // Bars copy the panel's background, since the scrollbar paints only its thumb and
                // lets BackColor fill the track.
                horizontal.BackColor=vertical.BackColor=corner.BackColor=viewport.BackColor;
                horizontal.Visible=showX; vertical.Visible=showY; corner.Visible=showX && showY;
                // The horizontal bar sits under the content area, the vertical bar to its right,
                // and the corner fills the square where the two meet.
                horizontal.SetBounds(0,headerBottom+height,width,thickness);
                vertical.SetBounds(width,headerBottom,thickness,height);
                corner.SetBounds(width,headerBottom+height,thickness,thickness);
                horizontal.SetRange(image.Width,width,offset.X);
                vertical.SetRange(image.Height,height,offset.Y);
                if(zoomed)
                {
                    // An image smaller than the visible area is centered on that axis; a larger
                    // one starts at 0 and shifts by the negative offset. When not zoomed, the
                    // image location is left unchanged here.
                    image.Location=new Point(Math.Max(0,(width-image.Width)/2)-offset.X,
                        headerBottom+Math.Max(0,(height-image.Height)/2)-offset.Y);
                    // Keep the header above the image in z-order.
                    if(header!=null && header.Visible && viewport.Controls.GetChildIndex(header)>viewport.Controls.GetChildIndex(image))
                        header.BringToFront();
                }
                // Index 0 is the top of the WinForms z-order, so the bars and corner stay above
                // the image and header. Each move is done only when needed, because SetChildIndex
                // triggers layout.
                if(viewport.Controls.GetChildIndex(horizontal)!=0) viewport.Controls.SetChildIndex(horizontal,0);
                if(viewport.Controls.GetChildIndex(vertical)!=1) viewport.Controls.SetChildIndex(vertical,1);
                if(viewport.Controls.GetChildIndex(corner)!=2) viewport.Controls.SetChildIndex(corner,2);
            }
            finally{updating=false;}
        }

        /// <summary>
        /// Only unhooks events; the bar controls stay in the panel's Controls collection.
        /// </summary>
        public void Dispose()
        {
            if(disposed) return;
            disposed=true;
            viewport.Layout-=LayoutChanged;
            image.SizeChanged-=GeometryChanged;
            viewport.MouseWheel-=MouseWheel;
            image.MouseWheel-=MouseWheel;
            if(header!=null)
            {
                header.VisibleChanged-=GeometryChanged;
                header.SizeChanged-=GeometryChanged;
            }
        }

        /// <summary>
        /// Thin scrollbar that paints only a thumb. value is set only through SetRange; user input
        /// goes out through Changed and comes back via the owner's Refresh.
        /// </summary>
        private sealed class ScreenScrollbar:Control
        {
            private readonly bool horizontal;
            private int total,page,value,dragPointer,dragValue;
            private bool dragging;
            internal event Action<int> Changed;
            internal ScreenScrollbar(bool horizontal)
            {
                this.horizontal=horizontal;
                SetStyle(ControlStyles.UserPaint|ControlStyles.Selectable|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);
                AccessibleRole=AccessibleRole.ScrollBar;
                AccessibleName=horizontal?"화면 가로 이동":"화면 세로 이동";
                TabStop=true;
                Cursor=Cursors.Hand;
            }
            /// <summary>
            /// total is the content size, page the visible size and value the offset. Unchanged
            /// input skips the repaint and the accessibility notification.
            /// </summary>
            internal void SetRange(int total,int page,int value)
            {
                if(this.total==total && this.page==page && this.value==value) return;
                this.total=total;this.page=page;this.value=value;
                Invalidate();
                AccessibilityNotifyClients(AccessibleEvents.ValueChange,-1);
            }
            private int Length{get{return horizontal?Width:Height;}}
            /// <summary>
            /// Thumb length is proportional to page/total, at least 24 px and never longer than the
            /// track: a 300 px track, page 300 and total 600 give 150.
            /// </summary>
            private int ThumbLength{get{return Math.Min(Length,Math.Max(24,(int)(Length*(double)page/Math.Max(1,total))));}}
            /// <summary>
            /// Free track times value/(total-page): in the same example, value 300 maps to
            /// (300-150)*300/300 = 150, the end of the track.
            /// </summary>
            private int ThumbStart{get{return (int)((Length-ThumbLength)*(double)value/Math.Max(1,total-page));}}
            /// <summary>
            /// Clamps to 0 through total-page and raises Changed; the displayed value changes only
            /// when the owner calls SetRange back.
            /// </summary>
            private void MoveTo(int position)
            {
                if(Changed!=null) Changed(Math.Max(0,Math.Min(Math.Max(0,total-page),position)));
            }
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                if(e.Button!=MouseButtons.Left) return;
                Focus();
                int point=horizontal?e.X:e.Y;
                // A click before or after the thumb pages by one page. A click on the thumb starts
                // a drag with mouse capture, so moves outside the bar are still received.
                if(point<ThumbStart || point>=ThumbStart+ThumbLength)
                    MoveTo(value+(point<ThumbStart?-page:page));
                else
                {
                    dragging=true;
                    dragPointer=point;
                    dragValue=value;
                    Capture=true;
                }
            }
            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if(!dragging) return;
                // Pointer travel is scaled from free track length to scroll range, measured from
                // the value at drag start: 150 px of free track and a range of 300 make a 10 px
                // drag move 20.
                MoveTo(dragValue+(int)((((horizontal?e.X:e.Y)-dragPointer)*(double)(total-page))/Math.Max(1,Length-ThumbLength)));
            }
            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                dragging=false;
                Capture=false;
            }
            protected override void OnMouseCaptureChanged(EventArgs e)
            {
                base.OnMouseCaptureChanged(e);
                // Capture lost to another window ends the drag even without a mouse-up.
                if(!Capture) dragging=false;
            }
            /// <summary>
            /// Arrow, Home, End, Page Up and Page Down would otherwise be taken for focus
            /// navigation; returning true delivers them to OnKeyDown.
            /// </summary>
            protected override bool IsInputKey(Keys keyData)
            {
                switch(keyData)
                {
                    case Keys.Left:case Keys.Right:case Keys.Up:case Keys.Down:
                    case Keys.Home:case Keys.End:case Keys.Prior:case Keys.Next:
                        return true;
                }
                return base.IsInputKey(keyData);
            }
            protected override void OnKeyDown(KeyEventArgs e)
            {
                switch(e.KeyCode)
                {
                    case Keys.Left:case Keys.Up:MoveTo(value-24);break;
                    case Keys.Right:case Keys.Down:MoveTo(value+24);break;
                    case Keys.Home:MoveTo(0);break;
                    // End passes total, which MoveTo clamps to total-page.
                    case Keys.End:MoveTo(total);break;
                    case Keys.Prior:MoveTo(value-page);break;
                    case Keys.Next:MoveTo(value+page);break;
                    default:base.OnKeyDown(e);return;
                }
                e.Handled=true;
                e.SuppressKeyPress=true;
            }
            /// <summary>
            /// Focus changes repaint because the thumb color depends on Focused.
            /// </summary>
            protected override void OnGotFocus(EventArgs e){base.OnGotFocus(e);Invalidate();}
            protected override void OnLostFocus(EventArgs e){base.OnLostFocus(e);Invalidate();}
            protected override AccessibleObject CreateAccessibilityInstance(){return new ScrollAccess(this);}
            /// <summary>
            /// Exposes the offset as the accessible Value; a set value goes through MoveTo, so it
            /// is clamped, and non-numeric text is ignored.
            /// </summary>
            private sealed class ScrollAccess:ControlAccessibleObject
            {
                private readonly ScreenScrollbar owner;
                internal ScrollAccess(ScreenScrollbar owner):base(owner){this.owner=owner;}
                public override string Value
                {
                    get{return owner.value.ToString();}
                    set{int v;if(int.TryParse(value,out v)) owner.MoveTo(v);}
                }
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                if(Length<=0 || ThumbLength<=0) return;
                // The visible thumb is a strip 4 px thick at 96 DPI (at least 2) along the far
                // edge, inset about 1 px, much thinner than the control's hit area.
                int thickness=Math.Max(2,(int)Math.Round(4*DeviceDpi/96f));
                int inset=Math.Max(1,(int)Math.Round(DeviceDpi/96f));
                Rectangle thumb=horizontal?
                    new Rectangle(ThumbStart,Math.Max(0,Height-thickness-inset),ThumbLength,thickness):
                    new Rectangle(Math.Max(0,Width-thickness-inset),ThumbStart,thickness,ThumbLength);
                e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
                // A radius of half the thickness gives the strip rounded ends.
                using(var path=StudioCard.CreateRoundedPath(thumb,thickness/2))
                using(var brush=new SolidBrush(Focused
                    ?StudioPalette.TextMuted
                    :Color.FromArgb(210,213,219)))
                    e.Graphics.FillPath(brush,path);
            }
        }
    }

    // A reusable menu keeps the visual language identical to app controls and
    // survives theme switches by including no hard-coded color outside these
    // token properties.
    internal sealed class StudioMenu:ContextMenuStrip
    {
        /// <summary>
        /// Wheel delta left over from a partial notch, carried into the next event.
        /// </summary>
        private int wheelRemainder;
        /// <summary>
        /// When true, the popup height cap becomes the working-area height of the screen under the
        /// cursor minus 8, instead of 420 px.
        /// </summary>
        internal bool FitAllItems{get;set;}

        internal StudioMenu()
        {
            BackColor=StudioPalette.Surface;
            ForeColor=StudioPalette.Text;
            ShowImageMargin=false;
            ShowCheckMargin=false;
            DropShadowEnabled=true;
            Padding=new Padding(6);
            Renderer=new StudioMenuRenderer();
        }

        /// <summary>
        /// Glyph images created by this menu, disposed with it.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Drawing.Image> ownedImages=new System.Collections.Generic.List<System.Drawing.Image>();

        internal ToolStripMenuItem AddEntry(string text,string glyph,EventHandler action)
        {
            // action becomes the item's Click handler. An empty or null glyph leaves the item
            // without an image.
            var item=new ToolStripMenuItem(text,null,action);
            if(!string.IsNullOrEmpty(glyph))
            {
                var icon=ModernIcons.CreateGlyph(glyph,StudioPalette.TextMuted,20,1.5f,false);
                ownedImages.Add(icon);
                item.Image=icon;
            }
            Items.Add(item);
            return item;
        }

        internal void SetEntryIcon(ToolStripItem item,string glyph)
        {
            // Refreshing a displayed studio row must not swap the image under
            // an open menu without storing a disposal owner for that icon.
            var icon=ModernIcons.CreateGlyph(glyph,StudioPalette.TextMuted,20,1.5f,false);
            ownedImages.Add(icon);
            item.Image=icon;
        }


        protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
        {
            base.OnOpening(e);
            if(e.Cancel) return;
            // Width limits of 240 and 360 px at 96 DPI, scaled by the current DPI.
            int configuredMin=(int)Math.Round(240*DeviceDpi/96f);
            int configuredMax=(int)Math.Round(360*DeviceDpi/96f);
            int desired=Math.Max(configuredMin,MinimumSize.Width);
            // Width belongs to the openable popup, not to individual entries.
            foreach(ToolStripItem item in Items)
                if(item.Available)
                    desired=Math.Min(configuredMax,Math.Max(desired,TextRenderer.MeasureText(item.Text,Font).Width+76));
            SuspendLayout();
            try
            {
                foreach(ToolStripItem item in Items)
                {
                    item.AutoSize=false;
                    // Fixed row heights: 9 px for separators and 40 px at 96 DPI for other items.
                    item.Size=new Size(desired,item is ToolStripSeparator?9:(int)Math.Round(40*DeviceDpi/96f));
                    // Text can be cut off at the width limit, so the tooltip repeats the full
                    // text.
                    item.ToolTipText=item.Text;
                }
                AutoSize=false;
                int requiredHeight=Padding.Vertical;
                foreach(ToolStripItem item in Items)
                    if(item.Available) requiredHeight+=item.Height;
                int viewport=FitAllItems?System.Windows.Forms.Screen.FromPoint(Cursor.Position)
                    .WorkingArea.Height-8:420;
                // Height is the sum of available items plus padding, capped by MaximumSize.Height
                // when set, otherwise by the FitAllItems or 420 px limit.
                Size=new Size(desired+Padding.Horizontal,Math.Min(requiredHeight,
                    MaximumSize.Height>0?MaximumSize.Height:Math.Max(1,viewport)));
            }
            finally{ResumeLayout(true);}
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The old region is dropped and released so the resized popup is not clipped to a
            // shape from an earlier size.
            var previous=Region;
            Region=null;
            if(previous!=null) previous.Dispose();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Deltas are summed so high-resolution wheels that send fractions of a notch still add
            // up: two events of 60 give 0 notches and then 1. The remainder keeps its sign under
            // %.
            wheelRemainder+=e.Delta;
            int notches=wheelRemainder/SystemInformation.MouseWheelScrollDelta;
            wheelRemainder%=SystemInformation.MouseWheelScrollDelta;
            int lines=SystemInformation.MouseWheelScrollLines;
            // In page-scroll mode, a notch moves about one screen of 40 px rows, minus one.
            if(lines<0) lines=Math.Max(1,Height/40-1);
            int current=-1;
            for(int i=0;i<Items.Count;i++)
                if(Items[i].Selected){current=i;break;}
            // With nothing selected, navigation starts from the first available item at or below
            // the top of the display area.
            if(current<0)
                for(int i=0;i<Items.Count;i++)
                    if(Items[i].Available && Items[i].Bounds.Top>=DisplayRectangle.Top){current=i;break;}
            // A positive delta (wheel away from the user) steps upward.
            int step=notches<0?1:-1;
            for(int n=0;n<Math.Abs(notches)*lines && current>=0;n++)
            {
                int next=current+step;
                // Skips rows that keyboard navigation also skips, so the counted position stays in
                // step with the Up and Down keys sent below and stops at either end.
                while(next>=0 && next<Items.Count && (!Items[next].Available || !Items[next].Enabled || !Items[next].CanSelect))
                    next+=step;
                if(next<0 || next>=Items.Count) break;
                current=next;
                // Selection moves like a key press, which also scrolls the popup.
                // base.OnMouseWheel is not called, so the wheel does nothing else.
                base.ProcessDialogKey(step>0?Keys.Down:Keys.Up);
            }
            var handled=e as HandledMouseEventArgs;
            if(handled!=null) handled.Handled=true;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                SuspendLayout();
                foreach(var icon in ownedImages) icon.Dispose();
                ownedImages.Clear();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Renderer for StudioMenu that lays out icon, text and check itself instead of using the
    /// standard margins.
    /// </summary>
    internal sealed class StudioMenuRenderer:ToolStripRenderer
    {
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            e.Graphics.Clear(StudioPalette.Surface);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Modern neutral panel: visible border without desktop-era raised bevels.
            e.Graphics.SmoothingMode=SmoothingMode.None;
            using(var pen=new Pen(SystemColors.ActiveBorder))
                e.Graphics.DrawRectangle(pen,0,0,e.ToolStrip.Width-1,e.ToolStrip.Height-1);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Selected and checked enabled items get a rounded tint inset by 2 px with a radius of
            // 7.
            if((e.Item.Selected || ((e.Item as ToolStripMenuItem)!=null && ((ToolStripMenuItem)e.Item).Checked))
                && e.Item.Enabled)
            {
                e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
                using(var path=StudioCard.CreateRoundedPath(new Rectangle(2,2,
                    e.Item.Width-4,e.Item.Height-4),7))
                using(var fill=new SolidBrush(StudioPalette.AccentTint(8)))
                    e.Graphics.FillPath(fill,path);
                var current=e.Item as ToolStripMenuItem;
                if(current!=null && current.Checked) DrawMenuCheck(e.Graphics,current);
            }
        }

        /// <summary>
        /// The 16 px check is placed 28 px from the right edge and centered vertically. It is
        /// created and disposed on each paint.
        /// </summary>
        private static void DrawMenuCheck(Graphics graphics,ToolStripItem item)
        {
            using(var check=ModernIcons.CreateGlyph("check",StudioPalette.Accent,16,1.8f,false))
                graphics.DrawImageUnscaled(check,item.Width-28,(item.Height-check.Height)/2);
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            bool hasIcon=e.Item.Image!=null;
            if(hasIcon)
                e.Graphics.DrawImage(e.Item.Image,new Rectangle(14,(e.Item.Height-20)/2,20,20));
            // Text starts at 42 px with an icon and 16 px without one. The width leaves room on
            // the right for the check.
            var bounds=new Rectangle(hasIcon?42:16,0,
                e.Item.Width-(hasIcon?76:50),e.Item.Height);
            var color=!e.Item.Enabled?StudioPalette.TextMuted:
                e.Item.Selected?StudioPalette.Accent:StudioPalette.Text;
            ModernTheme.DrawUiText(e.Graphics,e.Item.Text,e.TextFont,bounds,color,false);
            var menuItem=e.Item as ToolStripMenuItem;
            // Drawn here too, so disabled checked items, which the background pass skips, still
            // show their check.
            if(menuItem!=null && menuItem.Checked)
                DrawMenuCheck(e.Graphics,menuItem);
        }

        /// <summary>
        /// Both overrides are empty so the base renderer does not also draw the image and check in
        /// their default positions.
        /// </summary>
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e){}
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e){}

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            using(var pen=new Pen(StudioPalette.Border))
                e.Graphics.DrawLine(pen,14,e.Item.Height/2,e.Item.Width-14,e.Item.Height/2);
        }
    }

    /// <summary>
    /// Renderer for ordinary tool strips and their drop-downs, using the flat colors below.
    /// </summary>
    internal sealed class ModernToolStripRenderer:ToolStripProfessionalRenderer
    {
        internal ModernToolStripRenderer():base(new ModernToolStripColorTable())
        {
            RoundedEdges=false;
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Drop-downs get a full rectangle border; strips get only a bottom line.
            if(e.ToolStrip is ToolStripDropDown)
            {
                using(var pen=new Pen(SystemColors.ActiveBorder))
                    e.Graphics.DrawRectangle(pen,0,0,e.ToolStrip.Width-1,e.ToolStrip.Height-1);
            }
            else
            {
                using(var pen=new Pen(Color.FromArgb(229,231,235)))
                    e.Graphics.DrawLine(pen,0,e.ToolStrip.Height-1,e.ToolStrip.Width,e.ToolStrip.Height-1);
            }
        }
    }

    /// <summary>
    /// Each gradient's begin, middle and end return the same color, so the professional renderer
    /// paints solid fills.
    /// </summary>
    internal sealed class ModernToolStripColorTable:ProfessionalColorTable
    {
        private static readonly Color Surface=Color.White;
        /// <summary>
        /// Accent reads StudioPalette on each call, while Hover and Selected are computed once when
        /// this class is first used.
        /// </summary>
        private static Color Accent{get{return StudioPalette.Accent;}}
        private static readonly Color Hover=StudioPalette.AccentTint(6);
        private static readonly Color Selected=StudioPalette.AccentTint(15);
        private static readonly Color Border=Color.FromArgb(218,224,232);
        public override Color ToolStripGradientBegin{get{return Surface;}}
        public override Color ToolStripGradientMiddle{get{return Surface;}}
        public override Color ToolStripGradientEnd{get{return Surface;}}
        public override Color MenuStripGradientBegin{get{return Surface;}}
        public override Color MenuStripGradientEnd{get{return Surface;}}
        public override Color ImageMarginGradientBegin{get{return Surface;}}
        public override Color ImageMarginGradientMiddle{get{return Surface;}}
        public override Color ImageMarginGradientEnd{get{return Surface;}}
        public override Color ButtonSelectedGradientBegin{get{return Hover;}}
        public override Color ButtonSelectedGradientMiddle{get{return Hover;}}
        public override Color ButtonSelectedGradientEnd{get{return Hover;}}
        public override Color ButtonPressedGradientBegin{get{return Selected;}}
        public override Color ButtonPressedGradientMiddle{get{return Selected;}}
        public override Color ButtonPressedGradientEnd{get{return Selected;}}
        public override Color ButtonCheckedGradientBegin{get{return Selected;}}
        public override Color ButtonCheckedGradientMiddle{get{return Selected;}}
        public override Color ButtonCheckedGradientEnd{get{return Selected;}}
        public override Color ButtonSelectedBorder{get{return Accent;}}
        public override Color ButtonPressedBorder{get{return Accent;}}
        public override Color SeparatorDark{get{return Border;}}
        public override Color SeparatorLight{get{return Surface;}}
        public override Color ToolStripBorder{get{return Border;}}
    }
}
