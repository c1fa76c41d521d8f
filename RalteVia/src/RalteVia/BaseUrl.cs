using SharedUI.Platforms;
using Xamarin.Forms;

[assembly: Dependency(typeof(RalteVia.BaseUrl))]
namespace RalteVia
{
    /// <summary>
    /// Local web content on Android is read from the app's assets folder.
    /// </summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
