namespace SharedResources.Styles
{
    /// <summary>
    /// Text styles of the app; SharedStyles.GetFontSize maps each to a named font size.
    /// </summary>
    public enum RepoFontStyle
    {
        Body
    }
}
