namespace LansaLin
{
    /// <summary>The kinds of popup window that ModernTheme.GetPopupSize gives a logical size.</summary>
    internal enum UiPopupRole
    {
        Picker,
        Settings,
        Account,
        Participants,
        Phrase,
        Chat,
        Whisper,
        Update
    }
}
