using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// Editor of the ten quick-answer phrases of the chat. Each phrase is kept in the settings
    /// under the name of its text box, controlName plus its number from 1 to 10.
    /// </summary>
    internal sealed class frmPhrase : StudioWindow
    {
        internal const string controlName = "txtPhrase";
        private const int PhraseCount = 10;
        private readonly TextBox[] phrases = new TextBox[PhraseCount];

        internal frmPhrase()
        {
            Text = "자주 쓰는 문구";
            ShowIcon = ShowInTaskbar = MinimizeBox = MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 380);
            for (int i = 0; i < PhraseCount; i++)
            {
                int top = 12 + i * 30;
                Controls.Add(new StudioLabel { Text = (i + 1).ToString(), Location = new Point(12, top), Size = new Size(28, 24), TextAlign = ContentAlignment.MiddleRight });
                phrases[i] = new TextBox
                {
                    Name = controlName + (i + 1), Location = new Point(48, top), Width = 456, MaxLength = 200,
                    Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                    Text = Config.Get(controlName + (i + 1), string.Empty)
                };
                Controls.Add(phrases[i]);
            }
            // ModernTheme docks the button table at the bottom by its name.
            var buttons = new TableLayoutPanel { Name = "tlpControl", Dock = DockStyle.Bottom, Height = 52, ColumnCount = 3, Padding = new Padding(8) };
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 96F));
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 96F));
            var save = new StudioButton { Text = "저장", Dock = DockStyle.Fill };
            var cancel = new StudioButton { Text = "취소", Dock = DockStyle.Fill, DialogResult = DialogResult.Cancel };
            save.SetActive(true, StudioPalette.Accent);
            save.Click += (sender, e) => SavePhrases();
            cancel.Click += (sender, e) => Close();
            buttons.Controls.Add(save, 1, 0);
            buttons.Controls.Add(cancel, 2, 0);
            Controls.Add(buttons);
            AcceptButton = save;
            CancelButton = cancel;
            ModernTheme.ApplyForm(this);
        }

        private void SavePhrases()
        {
            for (int i = 0; i < PhraseCount; i++)
            {
                Config.Set(controlName + (i + 1), phrases[i].Text.Trim());
            }
            Config.Write();
            Close();
        }
    }
}
