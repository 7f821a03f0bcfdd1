/*
 * Renders embedded Lucide SVG icons into cached bitmaps, and provides the capture and broadcast UI
 * built on them: a full-screen overlay for dragging out a capture region, a throttled preview of
 * the current share target, a compact always-on-top broadcast control window and a flat-painted
 * splitter. ModernIcons resolves an icon name, loads and caches its SVG text, rewrites colour,
 * stroke and opacity, renders it at four times the size and scales it down, then hands out clones
 * of cached results. RegionSelectorForm snapshots the whole virtual screen before it is shown and
 * turns a left-drag into a screen-coordinate rectangle, closing with Cancel on any other exit
 * path. ScreenSourcePreview captures frames on the thread pool one at a time and uses a generation
 * counter so results that arrive after the source or visibility changed are thrown away.
 * CompactBroadcastWindow only reports user actions through constructor callbacks, and its
 * displayed state is pushed in through Sync.
 */
#pragma warning disable 1591

namespace LansaLin {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using AntdUI;

    /// <summary>
    /// Both caches are static and shared by every caller; all access to them happens inside lock
    /// (Images), which also covers Sources.
    /// </summary>
    internal static class ModernIcons {
        /// <summary>
        /// RenderScale is the supersampling factor: a 20 px glyph is rendered as an 80 by 80 bitmap
        /// and then drawn down to 20 by 20.
        /// </summary>
        internal const int GlyphSize = 20, RenderScale = 4;
        /// <summary>
        /// Default stroke in output pixels; CreateGlyph converts it to SVG units for the requested
        /// size.
        /// </summary>
        internal const float StrokeWidth = 1.5F;
        /// <summary>
        /// The string values are resource base names, so several constants deliberately resolve to
        /// the same file (for example "send", "monitor", "panel-right" and "external-link" each
        /// appear twice).
        /// </summary>
        internal const string GlyphReceiverLeft = "panel-left", GlyphReceiverRight = "panel-right", GlyphReceiverOut = "external-link", GlyphReceiverIn = "external-link-in";
        internal const string GlyphSettings = "settings", GlyphChat = "message-square", GlyphSend = "send", GlyphUsers = "user-round", GlyphParticipants = "users-round", GlyphChatPermission = "message-square-lock";
        internal const string GlyphLock = "lock";
        internal const string GlyphScreen = "monitor", GlyphWindow = "app-window", GlyphRegion = "scan", GlyphMicrophone = "mic", GlyphBroadcast = "send";
        internal const string GlyphBroadcastPreparation = "radio";
        internal const string GlyphRecord = "circle-dot", GlyphDevice = "monitor";
        internal const string GlyphSearch = "search", GlyphView = "eye", GlyphAnnouncement = "megaphone", GlyphSidebar = "panel-right", GlyphDetach = "external-link";
        internal const string GlyphDelete = "trash";

        /// <summary>
        /// Maps action keys to resource names; any name not found here is used unchanged as the
        /// resource name.
        /// </summary>
        private static readonly Dictionary<string, string> ActionIcons = new Dictionary<string, string> {
            { "vod-start", "skip-back" }, { "vod-repeat", "repeat" }, { "vod-chevron", "chevron-down" }, { "vod-play", "play" }, { "vod-pause", "pause" }, { "vod-stop", "square" }, { "vod-back", "rewind" }, { "vod-forward", "fast-forward" }, { "chat-font", "baseline" }
        };

        /// <summary>
        /// Raw SVG text keyed by resolved name; entries are added once and never removed.
        /// </summary>
        private static readonly Dictionary<string, string> Sources = new Dictionary<string, string>();
        /// <summary>
        /// Rendered bitmaps keyed by name, ARGB colour, size, formatted stroke and fill flag;
        /// callers only ever receive clones, so the cache keeps sole ownership of these instances.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> Images = new Dictionary<string, Bitmap>();

        /// <summary>
        /// Returns a new bitmap the caller must dispose; throws for sizes outside 1..512 or for a
        /// name with no embedded SVG.
        /// </summary>
        internal static Bitmap CreateGlyph(string glyph, Color color, int pixelSize, float strokeWidth = StrokeWidth, bool filled = false) {
            if (pixelSize < 1 || pixelSize > 512) throw new ArgumentOutOfRangeException("pixelSize");
            string resolved;
            if (!ActionIcons.TryGetValue(glyph, out resolved)) resolved = glyph;
            // The stroke is scaled to the 24-unit icon grid so it keeps its pixel width: 1.5 px at
            // 20 px gives 1.5 * 24 / 20 = 1.8, and 2 px at 32 px gives "1.5".
            string displayStroke = (strokeWidth * 24F / pixelSize).ToString("0.###", CultureInfo.InvariantCulture);
            // Using the formatted stroke in the key means strokes that round to the same three
            // decimals share one cache entry.
            string key = resolved + ":" + color.ToArgb() + ":" + pixelSize + ":" + displayStroke + ":" + filled;
            lock (Images) {
                Bitmap cached;
                if (Images.TryGetValue(key, out cached)) return (Bitmap)cached.Clone();
                string svg;
                if (!Sources.TryGetValue(resolved, out svg)) {
                    // Resources are looked up as "LansaLin.Lucide.<name>.svg"; when missing, the
                    // exception leaves both caches unchanged.
                    using (Stream stream = typeof(ModernIcons).Assembly.GetManifestResourceStream("LansaLin.Lucide." + resolved + ".svg")) {
                        if (stream == null) throw new InvalidOperationException("Lucide icon is not embedded: " + resolved);
                        using (StreamReader reader = new StreamReader(stream)) svg = reader.ReadToEnd();
                    }
                    Sources.Add(resolved, svg);
                }
                // Fill is switched to currentColor before the colour substitution below, so a
                // filled glyph receives the same colour as its stroke.
                if (filled) svg = svg.Replace("fill=\"none\"", "fill=\"currentColor\"");
                // Alpha is dropped from the HTML colour and applied separately as an opacity
                // attribute on the root svg element, e.g. A = 128 gives opacity "0.502".
                Color svgColor = Color.FromArgb(color.R, color.G, color.B);
                // The stroke replacement only matches the literal text stroke-width="2"; SVGs
                // written any other way keep their own stroke width.
                svg = svg.Replace("currentColor", ColorTranslator.ToHtml(svgColor))
                    .Replace("stroke-width=\"2\"", "stroke-width=\"" + displayStroke + "\"")
                    .Replace("<svg", "<svg opacity=\"" + (color.A / 255F).ToString("0.###", CultureInfo.InvariantCulture) + "\"");
                // Rendering at RenderScale times the size and downsampling with bicubic
                // interpolation gives smoother edges than rendering directly at the small size.
                Bitmap result = new Bitmap(pixelSize, pixelSize);
                using (Bitmap rendered = SvgExtend.SvgToBmp(svg, pixelSize * RenderScale, pixelSize * RenderScale)) {
                    using (Graphics graphics = Graphics.FromImage(result)) {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        graphics.DrawImage(rendered, new Rectangle(0, 0, pixelSize, pixelSize));
                    }
                }
                // When the cache reaches 128 entries it is emptied wholesale, disposing every
                // cached bitmap; clones already returned to callers remain theirs.
                if (Images.Count >= 128) {
                    foreach (Bitmap image in Images.Values) image.Dispose();
                    Images.Clear();
                }
                Images.Add(key, result);
                return (Bitmap)result.Clone();
            }
        }

        /// <summary>
        /// Standard system icons are recognised by comparing handles and are replaced by 32 px
        /// glyphs at a 2 px stroke; any other icon is resized to 32 by 32 and converted as is.
        /// </summary>
        internal static Bitmap CreateMessageIcon(Icon icon) {
            if (icon.Handle == SystemIcons.Error.Handle) return CreateGlyph("circle-x", StudioPalette.Danger, 32, 2F);
            if (icon.Handle == SystemIcons.Warning.Handle) return CreateGlyph("triangle-alert", Color.FromArgb(184, 112, 0), 32, 2F);
            if (icon.Handle == SystemIcons.Question.Handle) return CreateGlyph("circle-question-mark", StudioPalette.Accent, 32, 2F);
            if (icon.Handle == SystemIcons.Information.Handle) return CreateGlyph("info", StudioPalette.Accent, 32, 2F);
            using (Icon scaled = new Icon(icon, 32, 32)) return scaled.ToBitmap();
        }
    }

    /// <summary>
    /// Borderless topmost overlay spanning all monitors that shows a frozen screenshot; on exit
    /// SelectedRegion holds the dragged area in screen coordinates with DialogResult OK, or
    /// Rectangle.Empty with Cancel.
    /// </summary>
    internal sealed class RegionSelectorForm : System.Windows.Forms.Form {
        private readonly System.Drawing.Rectangle virtualScreen;
        private System.Drawing.Point dragStart;
        private System.Drawing.Rectangle selection;
        private bool dragging;
        private readonly System.Windows.Forms.Timer safetyTimer;
        private readonly System.Drawing.Bitmap desktopBackground;

        internal System.Drawing.Rectangle SelectedRegion { get; private set; }
        internal RegionSelectorForm() {
            // The virtual screen origin can be negative when a monitor sits left of or above the
            // primary one; client coordinates on this form are offsets from that origin.
            virtualScreen = System.Windows.Forms.SystemInformation.VirtualScreen;
            SelectedRegion = System.Drawing.Rectangle.Empty;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Bounds = virtualScreen;
            BackColor = StudioPalette.Canvas;
            // The desktop is copied in the constructor, before the form is shown, so the overlay
            // itself does not appear in the background image; if the copy fails the bitmap is
            // disposed and the exception propagates out of the constructor.
            desktopBackground = new System.Drawing.Bitmap(virtualScreen.Width, virtualScreen.Height);
            try {
                using (var graphics = System.Drawing.Graphics.FromImage(desktopBackground)) {
                    graphics.CopyFromScreen(virtualScreen.Location, System.Drawing.Point.Empty, virtualScreen.Size);
                }
                BackgroundImage = desktopBackground;
            } catch {
                desktopBackground.Dispose();
                throw;
            }
            ShowInTaskbar = false;
            TopMost = true;
            KeyPreview = true;
            Cursor = System.Windows.Forms.Cursors.Cross;
            DoubleBuffered = true;
            // Cancels the overlay automatically after 30 seconds if no selection has closed it.
            safetyTimer = new System.Windows.Forms.Timer { Interval = 30000 };
            safetyTimer.Tick += (sender, e) => CancelSelection();
            safetyTimer.Start();
        }

        /// <summary>
        /// Forces activation and focus so Escape reaches OnKeyDown through KeyPreview right after
        /// the form appears.
        /// </summary>
        protected override void OnShown(System.EventArgs e) {
            base.OnShown(e);
            Activate();
            Focus();
        }

        /// <summary>
        /// Right button cancels immediately; left button starts a new drag and captures the mouse
        /// so the release is still received if the pointer leaves the form.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
            base.OnMouseDown(e);
            if (e.Button == System.Windows.Forms.MouseButtons.Right) { CancelSelection(); return; }
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
            dragging = true;
            dragStart = e.Location;
            selection = System.Drawing.Rectangle.Empty;
            Capture = true;
            Invalidate();
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
            base.OnMouseMove(e);
            if (!dragging) return;
            selection = NormalizeRectangle(dragStart, e.Location);
            Invalidate();
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
            base.OnMouseUp(e);
            if (!dragging || e.Button != System.Windows.Forms.MouseButtons.Left) return;
            dragging = false;
            Capture = false;
            selection = NormalizeRectangle(dragStart, e.Location);
            // A drag smaller than CaptureFrameSurface.MinimumCaptureSize in either dimension is
            // discarded and the overlay stays open for another try.
            if (selection.Width < CaptureFrameSurface.MinimumCaptureSize.Width
                || selection.Height < CaptureFrameSurface.MinimumCaptureSize.Height) {
                selection = System.Drawing.Rectangle.Empty;
                Invalidate();
                return;
            }
            // Converts from form client coordinates to screen coordinates: with the virtual screen
            // at (-1920, 0), a selection at (100, 50) becomes (-1820, 50).
            SelectedRegion = new System.Drawing.Rectangle(
                selection.X + virtualScreen.X, selection.Y + virtualScreen.Y,
                selection.Width, selection.Height);
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
            base.OnKeyDown(e);
            if (e.KeyCode == System.Windows.Forms.Keys.Escape) { CancelSelection(); e.Handled = true; }
        }

        /// <summary>
        /// Losing activation cancels only while no result has been set yet, so it does not override
        /// an OK or Cancel already chosen.
        /// </summary>
        protected override void OnDeactivate(System.EventArgs e) {
            base.OnDeactivate(e);
            if (DialogResult == System.Windows.Forms.DialogResult.None) CancelSelection();
        }

        /// <summary>
        /// Stopping the timer here keeps its Tick from calling CancelSelection on a form that has
        /// already closed.
        /// </summary>
        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e) {
            Capture = false;
            safetyTimer.Stop();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// BackgroundImage is cleared before the screenshot bitmap is disposed so the form never
        /// refers to a disposed image.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (safetyTimer != null) safetyTimer.Dispose();
                BackgroundImage = null;
                if (desktopBackground != null) desktopBackground.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Draws a fixed instruction card in the top-left corner (title plus a hint that Escape or
        /// right-click cancels), then the selection frame only while a non-empty selection exists.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            var instruction = new System.Drawing.Rectangle(24, 24, 390, 76);
            using (var path = StudioCard.CreateRoundedPath(instruction, 12))
            using (var background = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(248, 250, 252)))
            using (var border = new System.Drawing.Pen(System.Drawing.Color.FromArgb(224, 230, 238)))
            using (var titleFont = ModernTheme.CreateTextFont(UiTextRole.Emphasis))
            using (var detailFont = ModernTheme.CreateUiFont(9.75f))
            using (var icon = ScreenToolbarIcons.Create("tsbStyleRect", StudioPalette.Danger, false)) {
                e.Graphics.FillPath(background, path);
                e.Graphics.DrawPath(border, path);
                e.Graphics.DrawImageUnscaled(icon, 40, 40);
                ModernTheme.DrawUiText(e.Graphics, "공유할 영역 선택", titleFont, new System.Drawing.Rectangle(70, 34, 320, 28), StudioPalette.Text, false);
                ModernTheme.DrawUiText(e.Graphics, "원하는 영역을 드래그하세요 · ESC 또는 우클릭으로 취소", detailFont, new System.Drawing.Rectangle(40, 66, 358, 24), StudioPalette.TextMuted, false);
            }
            if (selection.IsEmpty) return;
            CaptureFrameSurface.PaintBorder(e.Graphics, selection);
        }

        private System.Drawing.Rectangle NormalizeRectangle(System.Drawing.Point start, System.Drawing.Point end) {
            return CaptureFrameSurface.NormalizeSelection(start, end, virtualScreen.Size);
        }

        /// <summary>
        /// Shared cancel path for right-click, Escape, deactivation and the safety timer; it leaves
        /// SelectedRegion empty and closes with Cancel.
        /// </summary>
        private void CancelSelection() {
            Capture = false;
            dragging = false;
            SelectedRegion = System.Drawing.Rectangle.Empty;
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }
    }

    /// <summary>
    /// Shows a low-rate thumbnail of the current share target in a PictureBox; the timer only runs
    /// while the view is actually visible on screen, captures run on the thread pool, and finished
    /// frames are marshalled back to the UI thread.
    /// </summary>
    internal sealed class ScreenSourcePreview : System.IDisposable {
        private readonly System.Windows.Forms.Form owner;
        private readonly System.Windows.Forms.PictureBox view;
        /// <summary>
        /// Starts at 500 ms; Complete adjusts it after each successful frame.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
        /// <summary>
        /// Placeholder image shown as the background while no source has been set.
        /// </summary>
        private readonly System.Drawing.Bitmap sample;
        /// <summary>
        /// Polled on each tick; when it returns null the last value passed to SetSource is used
        /// instead.
        /// </summary>
        private readonly System.Func<Screen.ScreenTargetStruct> currentSource;
        /// <summary>
        /// Guards pending, which is written on the pool thread and read on the UI thread.
        /// </summary>
        private readonly object frames = new object();
        private Screen.ScreenTargetStruct source;
        /// <summary>
        /// Limits the preview to one capture in flight; volatile because it is cleared from the
        /// pool thread when BeginInvoke fails.
        /// </summary>
        private volatile bool busy;
        private volatile bool disposed;
        private System.Drawing.Bitmap pending;
        /// <summary>
        /// Incremented on source change, visibility change and disposal; a capture started under an
        /// older value is discarded in Complete.
        /// </summary>
        private int generation;

        internal ScreenSourcePreview(System.Windows.Forms.Form owner, System.Windows.Forms.PictureBox view, System.Func<Screen.ScreenTargetStruct> currentSource) {
            this.owner = owner;
            this.view = view;
            this.currentSource = currentSource;
            // The sample is copied into a new Bitmap so the resource stream and temporary image
            // can be closed right away.
            using (var stream = typeof(ScreenSourcePreview).Assembly.GetManifestResourceStream("LansaLin.ScreenPreview.desktop-sample.png"))
            using (var image = System.Drawing.Image.FromStream(stream))
                sample = new System.Drawing.Bitmap(image);
            view.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            Apply(null);
            timer.Tick += Tick;
            view.VisibleChanged += VisibilityChanged;
            owner.Resize += VisibilityChanged;
        }

        /// <summary>
        /// Bumping the generation invalidates any capture already running, and Apply(null) clears
        /// the old frame; if the timer is running a tick is requested at once, which still returns
        /// early while a capture is busy.
        /// </summary>
        internal void SetSource(Screen.ScreenTargetStruct value) {
            if (disposed) return;
            source = value;
            ++generation;
            Apply(null);
            UpdateActivity();
            if (timer.Enabled) Tick(this, System.EventArgs.Empty);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindow(System.IntPtr window);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsIconic(System.IntPtr window);
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern int SetStretchBltMode(System.IntPtr dc, int mode);
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool StretchBlt(System.IntPtr destination, int x, int y, int width, int height,
            System.IntPtr source, int sourceX, int sourceY, int sourceWidth, int sourceHeight, int operation);

        /// <summary>
        /// True only while a source is set, nothing involved is disposed or disposing, the view is
        /// visible, the owner is not minimized and part of the view lies inside every ancestor's
        /// client area.
        /// </summary>
        private bool Active {
            get {
                return !disposed && source != null && !view.IsDisposed && !view.Disposing
                    && view.Visible && !owner.IsDisposed && !owner.Disposing
                    && owner.WindowState != System.Windows.Forms.FormWindowState.Minimized && InViewport();
            }
        }

        /// <summary>
        /// Intersects the view's screen rectangle with each ancestor's client rectangle in turn and
        /// returns false as soon as nothing is left, e.g. when the view is scrolled out or its
        /// container is collapsed.
        /// </summary>
        private bool InViewport() {
            System.Drawing.Rectangle bounds = view.RectangleToScreen(view.ClientRectangle);
            for (var parent = view.Parent; parent != null; parent = parent.Parent) {
                bounds = System.Drawing.Rectangle.Intersect(bounds,
                    parent.RectangleToScreen(parent.ClientRectangle));
                if (bounds.Width <= 0 || bounds.Height <= 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Hooked to the view's VisibleChanged and the owner's Resize (which covers minimizing); it
        /// invalidates in-flight captures and starts or stops the timer.
        /// </summary>
        private void VisibilityChanged(object sender, System.EventArgs args) {
            ++generation;
            UpdateActivity();
        }

        private void UpdateActivity() { timer.Enabled = Active; }

        private void Tick(object sender, System.EventArgs args) {
            if (busy || !Active) return;
            int requested = generation;
            Screen.ScreenTargetStruct target = currentSource() ?? source;
            busy = true;
            var elapsed = System.Diagnostics.Stopwatch.StartNew();
            // The frame is published through pending under the lock; if the preview was disposed
            // meanwhile the frame is disposed instead and busy stays set.
            System.Threading.Tasks.Task.Run(() => {
                System.Drawing.Bitmap frame = Capture(target);
                lock (frames) {
                    if (disposed) { if (frame != null) frame.Dispose(); return; }
                    pending = frame;
                }
                // BeginInvoke throws InvalidOperationException when the view has no window handle;
                // the frame is then dropped and busy is cleared so later ticks can capture again.
                try { view.BeginInvoke((System.Action)(() => Complete(requested, elapsed))); }
                catch (System.InvalidOperationException) {
                    lock (frames) { if (pending != null) pending.Dispose(); pending = null; }
                    busy = false;
                }
            });
        }

        /// <summary>
        /// Runs on the UI thread and takes ownership of the pending frame; a stale or inactive
        /// result is disposed in finally, while a shown frame is handed to Apply and nulled so
        /// finally leaves it alone. busy is cleared on every path.
        /// </summary>
        private void Complete(int requested, System.Diagnostics.Stopwatch elapsed) {
            System.Drawing.Bitmap frame;
            lock (frames) { frame = pending; pending = null; }
            try {
                if (!Active || requested != generation) return;
                Apply(frame);
                frame = null;
                // The next interval is eight times the capture time, clamped to 500..2000 ms: 40
                // ms gives 500, 150 ms gives 1200 and 400 ms gives 2000.
                timer.Interval = (int)System.Math.Max(500L, System.Math.Min(2000L, elapsed.ElapsedMilliseconds * 8L));
            } finally {
                if (frame != null) frame.Dispose();
                busy = false;
            }
        }

        /// <summary>
        /// Swaps the view's image and disposes the previous one; the first child control of the
        /// view is used as the waiting label and is shown only when a source is set but no frame
        /// has arrived, so the view must have at least one child.
        /// </summary>
        private void Apply(System.Drawing.Bitmap frame) {
            System.Drawing.Image old = view.Image;
            if (!view.IsDisposed && !view.Disposing) {
                view.BackgroundImage = disposed || source != null ? null : sample;
                view.Controls[0].Text = "공유 화면을 기다리고 있습니다.";
                view.Controls[0].Visible = !disposed && source != null && frame == null;
                view.Image = frame;
            }
            else if (frame != null) frame.Dispose();
            if (old != null) old.Dispose();
        }

        /// <summary>
        /// Produces a 640 by 360 letterboxed snapshot, or null for a null target, an invalid or
        /// minimized window, an empty area, any failed GDI call or any exception; the bitmap is
        /// disposed on every path that does not return it.
        /// </summary>
        internal static System.Drawing.Bitmap Capture(Screen.ScreenTargetStruct target) {
            if (target == null) return null;
            const int width = 640, height = 360, copy = 13369376;
            var bitmap = new System.Drawing.Bitmap(width, height);
            bool complete = false;
            try {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap)) {
                    graphics.Clear(StudioPalette.SurfaceRaised);
                    // Targets without a window that carry an image or a single colour are drawn
                    // directly: the image scaled to fit, or the whole frame filled with the
                    // colour.
                    if (target.handle == System.IntPtr.Zero && (target.image != null
                        || target.flag == Screen.SCREEN_TARGET_FLAG.SINGLE_COLOR)) {
                        if (target.image == null) graphics.Clear(target.color);
                        else graphics.DrawImage(target.image, Fit(target.image.Size));
                        complete = true;
                        return bitmap;
                    }
                    // For the flags listed here the window's own DC and client rectangle are used;
                    // other targets copy from the screen DC (window zero), using the given region
                    // or the window rectangle, adjusted by Screen.Grabber.PreviewBounds.
                    bool client = target.flag == 0 || target.flag == Screen.SCREEN_TARGET_FLAG.SINGLE_IMAGE
                        || target.flag == Screen.SCREEN_TARGET_FLAG.SINGLE_COLOR;
                    System.IntPtr drawWindow = client ? target.handle : System.IntPtr.Zero;
                    if (target.handle != System.IntPtr.Zero && (!IsWindow(target.handle) || IsIconic(target.handle))) return null;
                    System.Drawing.Rectangle source = target.region;
                    if (client) { if (!Win32Api.GetClientRect(drawWindow, out source)) return null; }
                    else {
                        if (source.IsEmpty && !Win32Api.GetWindowRect(target.handle, out source)) return null;
                        source = Screen.Grabber.PreviewBounds(source);
                    }
                    if (source.Width <= 0 || source.Height <= 0) return null;
                    System.Drawing.Rectangle destination = Fit(source.Size);
                    // Both DCs are released in finally, whatever the outcome of the stretch copy;
                    // the stretch mode is set on the destination before copying.
                    System.IntPtr sourceDC = Win32Api.GetDC(drawWindow), destinationDC = System.IntPtr.Zero;
                    try {
                        if (sourceDC == System.IntPtr.Zero) return null;
                        destinationDC = graphics.GetHdc();
                        SetStretchBltMode(destinationDC, 3);
                        if (!StretchBlt(destinationDC, destination.X, destination.Y, destination.Width, destination.Height,
                            sourceDC, source.X, source.Y, source.Width, source.Height, copy))
                            return null;
                    } finally {
                        if (destinationDC != System.IntPtr.Zero) graphics.ReleaseHdc(destinationDC);
                        if (sourceDC != System.IntPtr.Zero) Win32Api.ReleaseDC(drawWindow, sourceDC);
                    }
                }
                complete = true;
                return bitmap;
            } catch {
                return null;
            } finally {
                if (!complete) bitmap.Dispose();
            }
        }

        /// <summary>
        /// Scales to fit 640 by 360 while keeping the aspect ratio and centres the result: 1280 by
        /// 1024 gives ratio 360 / 1024, a size of 450 by 360 and an x offset of 95. Each side is at
        /// least 1 pixel.
        /// </summary>
        private static System.Drawing.Rectangle Fit(System.Drawing.Size size) {
            const int width = 640, height = 360;
            double ratio = System.Math.Min((double)width / size.Width, (double)height / size.Height);
            int fittedWidth = System.Math.Max(1, (int)(size.Width * ratio));
            int fittedHeight = System.Math.Max(1, (int)(size.Height * ratio));
            return new System.Drawing.Rectangle((width - fittedWidth) / 2, (height - fittedHeight) / 2,
                fittedWidth, fittedHeight);
        }

        /// <summary>
        /// Safe to call repeatedly; setting disposed and bumping the generation make any capture
        /// still running dispose its own frame, and the view is reset before the sample it may be
        /// showing is disposed.
        /// </summary>
        public void Dispose() {
            if (disposed) return;
            disposed = true;
            ++generation;
            timer.Stop();
            timer.Dispose();
            view.VisibleChanged -= VisibilityChanged;
            owner.Resize -= VisibilityChanged;
            lock (frames) { if (pending != null) pending.Dispose(); pending = null; }
            Apply(null);
            sample.Dispose();
        }
    }

    /// <summary>
    /// Small topmost tool window shown without taking focus; each button only forwards to a
    /// callback from the constructor, and the displayed state changes only through Sync.
    /// </summary>
    internal sealed class CompactBroadcastWindow : StudioWindow {
        /// <summary>
        /// Raised when the user closes the window; the window is only hidden, not disposed.
        /// </summary>
        internal event System.Action Dismissed;
        protected override bool ShowWithoutActivation { get { return true; } }
        private readonly StudioButton source, audio, microphone, screen, transmit;
        private readonly AntdUI.Slider sendVolume, receiveVolume;
        private readonly System.Windows.Forms.Label sendCaption, receiveCaption, status;
        private readonly System.Windows.Forms.ToolTip tips = new System.Windows.Forms.ToolTip();
        /// <summary>
        /// Set while Sync writes slider values so those writes do not call back into the volume
        /// setters.
        /// </summary>
        private bool synchronizing;

        internal CompactBroadcastWindow(System.Action<System.Windows.Forms.Control> selectScreen,
            System.Action<System.Windows.Forms.Control> selectAudio, System.Action toggleMicrophone,
            System.Action<System.Windows.Forms.Control> toggleScreen, System.Action toggleTransmission,
            System.Action<int> setSendVolume, System.Action<int> setReceiveVolume, System.Action restore) {
            Name = "compactBroadcastWindow";
            Text = "방송 제어";
            ShowInTaskbar = false;
            TopMost = true;
            MinimizeBox = MaximizeBox = false;
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(360, 270);
            Font = ModernTheme.CreateUiFont(9.75f);
            var body = new System.Windows.Forms.Panel {
                Dock = System.Windows.Forms.DockStyle.Fill,
                BackColor = StudioPalette.Surface,
                Padding = new System.Windows.Forms.Padding(12)
            };
            Controls.Add(body);
            // The button itself is passed to the callback; the field is assigned before any click
            // can occur, so the lambda sees it non-null.
            source = Button("화면 선택", "compactScreenSource", () => selectScreen(source));
            audio = Button("오디오 선택", "compactAudioSource", () => selectAudio(audio));
            microphone = Button("마이크 꺼짐", "compactMicrophone", toggleMicrophone);
            screen = Button("화면전송 꺼짐", "compactScreen", () => toggleScreen(screen));
            transmit = Button("전송 시작", "compactTransmit", toggleTransmission);
            var main = Button("강사 창", "compactRestore", restore);
            body.Controls.AddRange(new System.Windows.Forms.Control[] { source, audio, microphone, screen, transmit, main });
            sendCaption = Caption("송출 음량");
            receiveCaption = Caption("수신 음량");
            status = Caption("방송 준비 중");
            status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            sendVolume = Slider("compactSendVolume", setSendVolume);
            receiveVolume = Slider("compactReceiveVolume", setReceiveVolume);
            body.Controls.AddRange(new System.Windows.Forms.Control[] { sendCaption, receiveCaption, status, sendVolume, receiveVolume });
            // Two-column layout laid out by hand: columnWidth = (width - 24 - 8) / 2, so a client
            // width of 360 gives 164 and a second column starting at x = 184. The transmit button
            // fills the row left of the fixed 82-pixel restore button.
            body.SizeChanged += (sender, args) => {
                int gap = 8, columnWidth = (body.ClientSize.Width - 24 - gap) / 2;
                source.SetBounds(12, 10, columnWidth, 36);
                audio.SetBounds(12 + columnWidth + gap, 10, columnWidth, 36);
                microphone.SetBounds(12, 54, columnWidth, 36);
                screen.SetBounds(12 + columnWidth + gap, 54, columnWidth, 36);
                sendCaption.SetBounds(12, 98, columnWidth, 24);
                receiveCaption.SetBounds(12 + columnWidth + gap, 98, columnWidth, 24);
                sendVolume.SetBounds(12, 124, columnWidth, 28);
                receiveVolume.SetBounds(12 + columnWidth + gap, 124, columnWidth, 28);
                transmit.SetBounds(12, 162, body.ClientSize.Width - 24 - 90, 38);
                main.SetBounds(body.ClientSize.Width - 94, 162, 82, 38);
                status.SetBounds(12, 204, body.ClientSize.Width - 24, 20);
            };
            // A user close is turned into hiding plus Dismissed; closes for any other reason
            // proceed normally.
            FormClosing += (sender, args) => {
                if (args.CloseReason != System.Windows.Forms.CloseReason.UserClosing) return;
                args.Cancel = true;
                Hide();
                if (Dismissed != null) Dismissed();
            };
            ModernTheme.ApplyForm(this);
            Resizable = false;
            // Moves the body panel to the front of the z-order after ApplyForm has styled the
            // form.
            Controls.SetChildIndex(body, 0);
        }

        private static StudioButton Button(string text, string name, System.Action action) {
            var button = new StudioButton { Name = name, Text = text, ConsoleStyle = true, BackColor = StudioPalette.Surface, ForeColor = StudioPalette.Text, Outlined = true };
            button.Click += (sender, args) => action();
            return button;
        }

        private static System.Windows.Forms.Label Caption(string text) {
            return new StudioLabel { Text = text, ForeColor = StudioPalette.TextMuted, TextAlign = System.Drawing.ContentAlignment.MiddleLeft, AutoEllipsis = true };
        }

        private AntdUI.Slider Slider(string name, System.Action<int> apply) {
            var slider = new AntdUI.Slider {
                Name = name, MinValue = 0, MaxValue = 100, Fill = StudioPalette.Accent,
                TrackColor = StudioPalette.Border, LineSize = 4, DotSize = 12, DotSizeActive = 14
            };
            slider.ValueChanged += (sender, args) => { if (!synchronizing) apply(slider.Value); };
            return slider;
        }

        /// <summary>
        /// Enables every button except the restore button according to ready, and a non-blank
        /// captureStatus replaces the computed status text. Volumes are clamped to 0..100 before
        /// being written, so send = 130 shows as 100 and the caption reads the clamped slider
        /// value.
        /// </summary>
        internal void Sync(bool ready, bool microphoneOn, bool screenOn, bool transmitting, int send, int receive,
            string audioName, string sourceName, string captureStatus) {
            source.Enabled = audio.Enabled = microphone.Enabled = screen.Enabled = transmit.Enabled = ready;
            microphone.Text = "마이크 " + (microphoneOn ? "켜짐" : "꺼짐");
            screen.Text = "화면전송 " + (screenOn ? "켜짐" : "꺼짐");
            microphone.SetActive(microphoneOn, StudioPalette.Accent);
            screen.SetActive(screenOn, StudioPalette.Accent);
            transmit.Text = transmitting ? "전송 중지" : "전송 시작";
            transmit.SetActive(true, transmitting ? StudioPalette.Danger : StudioPalette.Accent);
            status.Text = ready ? (transmitting ? "● 방송 전송 중" : "● 방송 준비 중") : "연결 대기";
            if (!string.IsNullOrWhiteSpace(captureStatus)) status.Text = captureStatus;
            tips.SetToolTip(status, status.Text);
            status.ForeColor = transmitting ? StudioPalette.Danger : StudioPalette.TextMuted;
            tips.SetToolTip(source, "화면 선택 · " + sourceName);
            tips.SetToolTip(audio, "오디오 선택 · " + audioName);
            synchronizing = true;
            try {
                sendVolume.Value = System.Math.Max(0, System.Math.Min(100, send));
                receiveVolume.Value = System.Math.Max(0, System.Math.Min(100, receive));
            } finally { synchronizing = false; }
            sendCaption.Text = "송출 음량  " + sendVolume.Value + "%";
            receiveCaption.Text = "수신 음량  " + receiveVolume.Value + "%";
        }

        /// <summary>
        /// The tooltip component is not in the control tree, so it is disposed here explicitly.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) tips.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>
    /// Splitter that paints itself as a flat block of BackColor, clearing whatever the base
    /// painting drew.
    /// </summary>
    internal sealed class StudioChatSplitter : System.Windows.Forms.Splitter {
        internal StudioChatSplitter() {
            SetStyle(System.Windows.Forms.ControlStyles.UserPaint
                | System.Windows.Forms.ControlStyles.ResizeRedraw
                | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint
                | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
        }
    }
}
