using Android.Webkit;
using SharedCore.Logging;
using Xamarin.Forms;

[assembly: Dependency(typeof(RalriTra.Device.ClearCookies))]
namespace RalriTra.Device
{
    /// <summary>
    /// Removes every cookie of the app's web views and writes the empty store out.
    /// </summary>
    public class ClearCookies : IClearCookies
    {
        public void Clear()
        {
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }
    }
}
