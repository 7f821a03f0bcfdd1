namespace LansaLin
{
    /// <summary>The text roles that ModernTheme.CreateTextFont makes a font for.</summary>
    internal enum UiTextRole
    {
        LargeBody,
        Emphasis,
        SectionTitle
    }
}
