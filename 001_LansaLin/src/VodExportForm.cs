/*
 * Builds a dialog that queues recording files and converts them one at a time to MP4 through
 * VodMp4Export.Export. The export runs on the thread pool while the UI thread waits. The
 * cancellation source is the shared busy flag: it is non-null only while RunAsync is running, and
 * the button handlers, FormClosing, UpdateQueue and the progress callback all read it. Progress
 * reports arrive from the worker and are posted back to the UI with BeginInvoke.
 * StudioBroadcastStart checks the screen and microphone choices, then runs the caller's start
 * action and calls the stop action if starting fails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LansaLin {
    sealed class VodExportForm : StudioWindow {
        /// <summary>
        /// Created at the start of RunAsync and disposed and set to null in its finally. A non-null
        /// value means a conversion is in progress.
        /// </summary>
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Set by FormClosing when the user closes the window during a run. RunAsync's finally then
        /// calls Close again, after the loop has unwound.
        /// </summary>
        private bool closeAfterCancel;
        /// <summary>
        /// Chains to the parameterless constructor first, so every control exists before the file
        /// is added. A path that is blank or missing is skipped. If the list is still empty when
        /// the form is shown, the file picker opens at once.
        /// </summary>
        internal VodExportForm(string currentFile) : this() {
            if (!string.IsNullOrWhiteSpace(currentFile) && File.Exists(currentFile)) AddFile(currentFile);
            if (files.Items.Count > 0) status.Text = "현재 재생 중인 파일입니다. 저장 위치를 확인하고 변환을 시작하세요.";
            UpdateQueue();
            Shown += (_, __) => { if (files.Items.Count == 0) AddFiles(); };
        }

        /// <summary>
        /// Each item's Tag holds the full source path, used both for duplicate checks and as the
        /// export source. SubItems[1] holds the status text, which also drives row colouring and
        /// the filter for stale progress updates.
        /// </summary>
        readonly ListView files = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        readonly StudioButton add = MakeButton("파일 추가", 92), remove = MakeButton("목록 지우기", 100), folder = MakeButton("저장 폴더", 92),
            start = MakeButton("MP4 내보내기", 124), cancel = MakeButton("취소", 76);
        readonly Label destination = new StudioLabel { Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft },
            status = new StudioLabel { Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft, Text = "변환할 파일을 추가해 주세요." };
        readonly ExportProgressBar progress = new ExportProgressBar { Dock = DockStyle.Fill };
        /// <summary>
        /// Read once per file as the export target. The folder button is disabled during a run, so
        /// this value cannot change partway through the queue.
        /// </summary>
        string outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
        readonly Label queueSummary = ExportLabel("변환할 파일 · 0개"), emptyHint = ExportLabel("녹화 파일을 추가하세요\r\n파일 추가에서 여러 파일을 함께 선택할 수 있습니다.");

        internal VodExportForm() {
            Text = "VOD → MP4 내보내기"; Name = "vodExportForm"; ClientSize = new Size(760, 600);
            MinimumSize = new Size(620, 530); StartPosition = FormStartPosition.CenterParent; MinimizeBox = false; MaximizeBox = false;
            BackColor = StudioPalette.Surface; Font = ModernTheme.CreateUiFont(9.75F);
            var root = BuildExportLayout();
            files.Columns.Add("녹화 파일", 410); files.Columns.Add("변환 상태", 230);
            files.AccessibleName = "MP4 변환 파일 목록"; progress.AccessibleName = "현재 파일 변환 진행률";
            Controls.Add(root); start.Enabled = false; UpdateFolder(); UpdateQueue();

            add.Click += (_, __) => AddFiles();
            // Clearing the list also resets the bar and status. RunAsync disables this button
            // while it runs, so items are never removed mid-loop.
            remove.Click += (_, __) => { files.Items.Clear(); progress.Value = 0; status.Text = "변환할 파일을 추가해 주세요."; UpdateQueue(); };
            folder.Click += (_, __) => { using (var dialog = new FolderBrowserDialog { Description = "MP4를 저장할 폴더", SelectedPath = outputFolder, ShowNewFolderButton = true })
                    if (dialog.ShowDialog(this) == DialogResult.OK) { outputFolder = dialog.SelectedPath; UpdateFolder(); } };
            start.Click += async (_, __) => await RunAsync();
            // The button has two roles. During a run it requests cancellation and disables itself
            // until RunAsync's finally re-enables it as a close button; otherwise it closes the
            // form.
            cancel.Click += (_, __) => { if (cancellation != null) { cancellation.Cancel(); cancel.Enabled = false; status.Text = "진행 중인 작업을 정리하고 있습니다…"; } else Close(); };
            files.DoubleClick += (_, __) => { if (files.SelectedItems.Count > 0) StudioMessageBox.Show(files.SelectedItems[0].ToolTipText, "변환 상세", MessageBoxButtons.OK, MessageBoxIcon.Information); };
            // A close during a run is vetoed and turned into a cancel. The second Close from
            // RunAsync's finally happens after cancellation is null, so that close goes through.
            FormClosing += (_, e) => { if (cancellation != null) { e.Cancel = true; closeAfterCancel = true; cancellation.Cancel(); status.Text = "작업 정리 후 창을 닫습니다…"; } };

            ModernTheme.ApplyForm(this);
            root.BringToFront();
            ApplyExportStyle();
            // The size is capped to the screen's working area minus 24 px. For example, a 700 px
            // tall working area gives a height of min(600, 676) = 600.
            var work = System.Windows.Forms.Screen.FromControl(this).WorkingArea;
            Size = new Size(Math.Min(760, work.Width - 24), Math.Min(600, work.Height - 24));
        }

        static StudioButton MakeButton(string text, int width) {
            return new StudioButton { Text = text, AccessibleName = text, Width = width, Height = 36, Margin = new Padding(0, 0, 8, 0) };
        }

        void UpdateFolder() {
            destination.Text = outputFolder;
            destination.AccessibleName = "저장 위치: " + outputFolder;
        }

        void AddFiles() {
            using (var dialog = new OpenFileDialog { Title = "변환할 녹화 파일 선택 (여러 개 선택 가능)", Filter = "LansaLin 녹화 파일 (*.lansalin)|*.lansalin", Multiselect = true, CheckFileExists = true })
                if (dialog.ShowDialog(this) == DialogResult.OK) { foreach (string path in dialog.FileNames) AddFile(path); }
            status.Text = files.Items.Count + "개 파일 준비됨 · 변환 시작을 누르세요.";
            UpdateQueue();
        }

        void AddFile(string path) {
            path = Path.GetFullPath(path);
            // Paths are made absolute first, so relative and absolute forms of one file compare
            // equal. The comparison ignores case, and a duplicate is dropped without any message.
            foreach (ListViewItem item in files.Items) if (string.Equals((string)item.Tag, path, StringComparison.OrdinalIgnoreCase)) return;
            files.Items.Add(new ListViewItem(new[] { Path.GetFileName(path), "대기" }) { Tag = path, ToolTipText = path });
        }

        /// <summary>
        /// Converts the queued files in order and counts successes and failures. A per-file error
        /// is recorded on that item and the loop moves on, but cancellation ends the whole loop.
        /// </summary>
        async Task RunAsync() {
            // Guards against a second run while one is active, and against starting with an empty
            // queue.
            if (cancellation != null || files.Items.Count == 0) return;
            // Checks for the encoder before any UI state changes, so nothing needs to be undone on
            // this early return.
            if (!File.Exists(VodMp4Export.EncoderPath)) { StudioMessageBox.Show("동봉된 FFmpeg를 찾을 수 없습니다. 클라이언트를 다시 설치해 주세요.", "LansaLin", MessageBoxButtons.OK, MessageBoxIcon.None); return; }
            closeAfterCancel = false; cancellation = new CancellationTokenSource(); var token = cancellation.Token;
            add.Enabled = remove.Enabled = folder.Enabled = start.Enabled = false; cancel.Enabled = true; cancel.Text = "변환 취소";
            start.Text = "변환 중…"; emptyHint.Visible = false;
            int done = 0, failed = 0;
            try {
                for (int index = 0; index < files.Items.Count; index++) {
                    // Checks for cancellation before each file, so a cancel that lands between
                    // files stops before the next one starts.
                    token.ThrowIfCancellationRequested();
                    var item = files.Items[index]; item.SubItems[1].Text = "변환 중"; progress.Value = 0;
                    queueSummary.Text = "파일 " + (index + 1) + " / " + files.Items.Count + " · 완료 " + done + " · 실패 " + failed;
                    // The path and folder are copied into locals so the background closure does
                    // not read the list item or the field while it runs.
                    string source = (string)item.Tag, target = outputFolder;
                    try {
                        // The export runs on the thread pool. The token passed to Task.Run only
                        // stops a task that has not started yet; the export itself receives the
                        // token as well. Each progress report goes through QueueExportProgress.
                        string destination = await Task.Run(() => VodMp4Export.Export(source, target, token, (value, stage) => QueueExportProgress(item, source, token, value, stage)), token);
                        // After the await, this code runs on the UI thread again. The tooltip is
                        // replaced with the path the export returned, so a double-click shows the
                        // output file.
                        item.SubItems[1].Text = "완료"; item.ToolTipText = destination; done++; progress.Value = 100;
                    } catch (OperationCanceledException) { item.SubItems[1].Text = "취소됨"; throw; }
                    catch (Exception ex) { item.SubItems[1].Text = "실패 · 상세 보기"; item.ToolTipText = ex.Message; failed++; }
                }
                status.Text = "변환 완료 · 성공 " + done + "개 / 실패 " + failed + "개";
            } catch (OperationCanceledException) {
                // Finished MP4s are left in place; only the count is reported.
                status.Text = "취소됨 · 완료된 MP4 " + done + "개는 보존했습니다.";
            } finally {
                // cancellation is nulled before UpdateQueue, because UpdateQueue only re-enables
                // Remove and Start when no run is active.
                cancellation.Dispose(); cancellation = null; add.Enabled = folder.Enabled = true; cancel.Enabled = true; cancel.Text = "닫기";
                // Written after UpdateQueue, because UpdateQueue overwrites the summary with the
                // plain file count.
                UpdateQueue(); queueSummary.Text = "총 " + files.Items.Count + "개 · 완료 " + done + " · 실패 " + failed;
                if (closeAfterCancel) Close();
            }
        }

        /// <summary>
        /// Called on the worker thread. It returns early if the form has no live handle. An
        /// InvalidOperationException from BeginInvoke, which can occur if the handle goes away
        /// between the check and the call, is swallowed.
        /// </summary>
        void QueueExportProgress(ListViewItem item, string source, CancellationToken token, int value, string stage) {
            if (IsDisposed || !IsHandleCreated) return;
            try { BeginInvoke(new Action(() => {
                // Drops stale reports. This covers reports after a cancel, after the run ends, or
                // after the item has left the "converting" status. For example, a late 60% report
                // cannot pull the bar back down from the 100 set on completion.
                if (IsDisposed || cancellation == null || token.IsCancellationRequested || item.SubItems[1].Text != "변환 중") return;
                progress.Value = value; status.Text = Path.GetFileName(source) + " · " + stage + "  " + value + "%";
            })); } catch (InvalidOperationException) { }
        }

        Control BuildExportLayout() {
            var body = new TableLayoutPanel { Name = "exportBody", Dock = DockStyle.Fill, Padding = new Padding(20, 12, 20, 16), ColumnCount = 1, RowCount = 5 };
            // A height of -1 marks the single row that fills the remaining space at 100 percent.
            // The other rows are absolute: 48, 112, 66 and 48 px.
            foreach (float height in new float[] { 48, -1, 112, 66, 48 }) body.RowStyles.Add(new RowStyle(height < 0 ? SizeType.Percent : SizeType.Absolute, height < 0 ? 100 : height));
            var intro = ExportLabel("녹화 파일을 MP4로 변환합니다.\r\n공유 화면 · 판서 · 오디오를 하나의 영상으로 저장하세요.");
            intro.Name = "exportIntro"; intro.ForeColor = StudioPalette.TextMuted; body.Controls.Add(intro, 0, 0);

            var queueCard = ExportCard("exportQueue"); var queueHeader = new TableLayoutPanel {
                Dock = DockStyle.Top, Height = 50, Padding = new Padding(12, 7, 4, 7), ColumnCount = 3 };
            queueHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); queueHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 108F)); queueHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 108F));
            queueHeader.Controls.Add(queueSummary, 0, 0); queueHeader.Controls.Add(add, 1, 0); queueHeader.Controls.Add(remove, 2, 0);
            add.Text = "+ 파일 추가"; add.Width = 100; remove.Text = "목록 비우기"; remove.Width = 100;
            var filePanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8, 0, 8, 8), BackColor = StudioPalette.Surface };
            files.BorderStyle = BorderStyle.None; files.ShowItemToolTips = true;
            emptyHint.TextAlign = ContentAlignment.MiddleCenter; emptyHint.ForeColor = StudioPalette.TextMuted;
            // The empty-list hint shares the panel with the list. UpdateQueue toggles the hint's
            // visibility, and RunAsync hides it while converting.
            filePanel.Controls.Add(files); filePanel.Controls.Add(emptyHint);
            // filePanel is brought to the front so it docks last. Its Fill then takes only the
            // space left below the Top-docked header.
            queueCard.Controls.Add(filePanel); queueCard.Controls.Add(queueHeader); filePanel.BringToFront(); body.Controls.Add(queueCard, 0, 1);

            var destinationCard = ExportCard("exportDestination");
            var destinationGrid = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(12, 6, 12, 6), ColumnCount = 2, RowCount = 3 };
            destinationGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); destinationGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            destinationGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F)); destinationGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F)); destinationGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            destinationGrid.Controls.Add(ExportLabel("저장 위치"), 0, 0); destinationGrid.Controls.Add(destination, 0, 1); destinationGrid.Controls.Add(folder, 1, 1);
            folder.Text = "폴더 변경"; folder.Width = 100; folder.Margin = Padding.Empty;
            var note = ExportLabel("원본 보존 · 이름 중복 시 번호 추가 · MP4 / H.264 / AAC"); note.Name = "exportNote"; note.ForeColor = StudioPalette.TextMuted;
            destinationGrid.Controls.Add(note, 0, 2); destinationGrid.SetColumnSpan(note, 2);
            destinationCard.Controls.Add(destinationGrid); body.Controls.Add(destinationCard, 0, 2);

            var progressGrid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Margin = new Padding(0) };
            progressGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); progressGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            progressGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F)); progressGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 12F)); progressGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            var progressLabel = ExportLabel("변환 진행 상황"); var percentage = ExportLabel("0%"); percentage.TextAlign = ContentAlignment.MiddleRight;
            progress.ValueChanged += (_, __) => percentage.Text = progress.Value + "%";
            progressGrid.Controls.Add(progressLabel, 0, 0); progressGrid.Controls.Add(percentage, 1, 0); progressGrid.Controls.Add(progress, 0, 1); progressGrid.SetColumnSpan(progress, 2);
            progressGrid.Controls.Add(status, 0, 2); progressGrid.SetColumnSpan(status, 2); status.ForeColor = StudioPalette.TextMuted;
            body.Controls.Add(progressGrid, 0, 3);

            var actions = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(0, 10, 0, 0), Margin = Padding.Empty };
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); actions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F)); actions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140F));
            var openFolder = MakeButton("저장 폴더 열기", 120); openFolder.Name = "openExportFolder"; openFolder.Click += (_, __) => {
                try { if (Directory.Exists(outputFolder)) Process.Start(new ProcessStartInfo(outputFolder) { UseShellExecute = true }); }
                catch (Exception exception) { StudioMessageBox.Show(exception.Message, "폴더 열기", MessageBoxButtons.OK, MessageBoxIcon.Information); }
            };
            cancel.Width = 92; cancel.Text = "닫기"; start.Width = 140; start.Margin = Padding.Empty;
            actions.Controls.Add(openFolder, 0, 0); actions.Controls.Add(cancel, 1, 0); actions.Controls.Add(start, 2, 0);
            body.Controls.Add(actions, 0, 4);

            files.Resize += (_, __) => ResizeFileColumns(); Load += (_, __) => ResizeFileColumns();
            // Below 480 px of client height, the intro row collapses to 0, the progress row
            // shrinks to 60 px and the padding tightens.
            body.SizeChanged += (_, __) => { bool compact = body.ClientSize.Height < 480; body.RowStyles[0].Height = compact ? 0 : 48; intro.Visible = !compact; body.RowStyles[3].Height = compact ? 60 : 66; body.Padding = compact ? new Padding(16, 8, 16, 10) : new Padding(20, 12, 20, 16); };
            return body;
        }

        void ResizeFileColumns() {
            if (files.Columns.Count != 2) return;
            // Keeps at least 220 px in total and gives the status column a third of it, capped at
            // 220. For example, a client width of 602 gives width 600, a status column of 200 and
            // a name column of 400.
            int width = Math.Max(220, files.ClientSize.Width - 2);
            files.Columns[1].Width = Math.Min(220, width / 3); files.Columns[0].Width = width - files.Columns[1].Width;
        }

        static Label ExportLabel(string text) {
            return new StudioLabel { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Margin = Padding.Empty, ForeColor = StudioPalette.Text };
        }

        static StudioCard ExportCard(string name) {
            return new StudioCard { Name = name, Dock = DockStyle.Fill, Radius = 10, Padding = new Padding(1), Margin = new Padding(0, 0, 0, 12), BackColor = StudioPalette.Surface };
        }

        void UpdateQueue() {
            emptyHint.Visible = files.Items.Count == 0;
            queueSummary.Text = "변환할 파일 · " + files.Items.Count + "개";
            // Remove and Start are enabled only when the list has items and no run is active.
            remove.Enabled = start.Enabled = files.Items.Count > 0 && cancellation == null;
            start.Text = "MP4 변환 시작";
        }

        void ApplyExportStyle() {
            // Looks up the layout root by the name set in BuildExportLayout and restyles the whole
            // tree from there.
            BackColor = StudioPalette.SurfaceRaised; StyleExportChildren(Controls["exportBody"]);
            add.SetActive(true, StudioPalette.Accent); start.SetActive(true, StudioPalette.Accent);
            status.ForeColor = emptyHint.ForeColor = StudioPalette.TextMuted; destination.ForeColor = StudioPalette.Text; destination.BackColor = StudioPalette.SurfaceRaised;
            destination.Padding = new Padding(8, 0, 8, 0); destination.Margin = new Padding(0, 0, 10, 0);
            // The 1×32 image list carries no images. It only sets the row height to 32 px for the
            // owner-drawn details view.
            files.OwnerDraw = true; var rowHeight = new ImageList { ImageSize = new Size(1, 32) }; files.SmallImageList = rowHeight;
            Disposed += (_, __) => rowHeight.Dispose();
            files.DrawColumnHeader += (sender, e) => {
                using (var background = new SolidBrush(StudioPalette.SurfaceRaised)) e.Graphics.FillRectangle(background, e.Bounds);
                TextRenderer.DrawText(e.Graphics, e.Header.Text, files.Font, Rectangle.Inflate(e.Bounds, -8, 0), StudioPalette.TextMuted, TextFormatFlags.VerticalCenter);
            };
            files.DrawSubItem += (sender, e) => {
                var background = e.Item.Selected ? StudioPalette.Accent : StudioPalette.Surface;
                using (var brush = new SolidBrush(background)) e.Graphics.FillRectangle(brush, e.Bounds);
                // Selected rows draw in white on the accent colour. The file-name column uses the
                // normal text colour. The status column is green for text starting with "완료", uses
                // the danger colour for text starting with "실패", and is muted otherwise.
                var color = e.Item.Selected ? Color.White : e.ColumnIndex == 0 ? StudioPalette.Text : e.SubItem.Text.StartsWith("완료") ? Color.FromArgb(22, 128, 80) : e.SubItem.Text.StartsWith("실패") ? StudioPalette.Danger : StudioPalette.TextMuted;
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, files.Font, Rectangle.Inflate(e.Bounds, -8, 0), color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };
        }
        /// <summary>
        /// Walks every descendant. Buttons are set inactive, panels get the surface colour (the
        /// body gets the raised surface), and the two named labels are muted.
        /// </summary>
        static void StyleExportChildren(Control root) {
            if (root == null) return;
            if (root is StudioButton studioButton) studioButton.SetActive(false, StudioPalette.Accent);
            else if (root is Panel) root.BackColor = root.Name == "exportBody" ? StudioPalette.SurfaceRaised : StudioPalette.Surface;
            if (root.Name == "exportIntro" || root.Name == "exportNote") root.ForeColor = StudioPalette.TextMuted;
            foreach (Control child in root.Controls) StyleExportChildren(child);
        }

        sealed class ExportProgressBar : Control {
            int value; internal event EventHandler ValueChanged;
            internal int Value {
                get { return value; }
                // Clamps to 0..100 and raises ValueChanged only on a real change. For example,
                // setting 150 stores 100, and setting the same value twice raises the event once.
                set { int next = Math.Max(0, Math.Min(100, value)); if (this.value != next) { this.value = next; AccessibleDescription = next + "%"; Invalidate(); if (ValueChanged != null) ValueChanged(this, EventArgs.Empty); } }
            }
            internal ExportProgressBar() { DoubleBuffered = true; Margin = Padding.Empty; AccessibleRole = AccessibleRole.ProgressBar; }
            protected override void OnPaint(PaintEventArgs e) {
                // Draws a 4 px track centred vertically. The filled part is proportional to the
                // value: a 300 px width at 37 gives 300*37/100 = 111 px.
                int y = Math.Max(0, Height - 4) / 2;
                using (var track = new SolidBrush(StudioPalette.Border)) e.Graphics.FillRectangle(track, 0, y, Width, 4);
                using (var fill = new SolidBrush(StudioPalette.Accent)) e.Graphics.FillRectangle(fill, 0, y, Width * value / 100, 4);
            }
        }
    }

    static class StudioBroadcastStart {
        /// <summary>
        /// The screen choice is checked before the microphone, and each failure returns false with
        /// its own message. If start or bothStarted throws or reports failure, stop runs in the
        /// finally. When an exception propagates, error is still the empty string.
        /// </summary>
        internal static bool TryStart(bool screenSelected, bool microphoneSelected, Action start,
            Func<bool> bothStarted, Action stop, out string error) {
            error = string.Empty;
            if (!screenSelected) { error = "공유할 화면을 먼저 선택하세요."; return false; }
            if (!microphoneSelected) { error = "마이크 디바이스를 먼저 선택하세요."; return false; }
            bool started = false;
            try { start(); started = bothStarted();
                if (!started) error = "마이크와 화면을 켜지 못했습니다. 선택한 장치를 확인하세요.";
                return started; } finally { if (!started) stop(); }
        }
    }
}
