namespace SharedResources.Styles
{
    /// <summary>
    /// Icon font glyphs used as images; each is one character of the app's icon font.
    /// </summary>
    public static class Icons
    {
        /// <summary>
        /// Empty radio button.
        /// </summary>
        public const string RadioIcon = "\uE979";

        /// <summary>
        /// Selected radio button.
        /// </summary>
        public const string RadioSelectedIcon = "\uE97A";
    }
}
