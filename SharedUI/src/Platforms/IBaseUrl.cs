namespace SharedUI.Platforms
{
    /// <summary>
    /// The platform's base address for local web content (HTML shown in a WebView); each platform
    /// registers its implementation with the DependencyService.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
