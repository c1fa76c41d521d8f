namespace SharedResources.Styles
{
    /// <summary>
    /// Kinds of padding handed out by SharedStyles.GetPaddingWithSettings.
    /// </summary>
    public enum TypePadding
    {
        InnerPadding
    }
}
