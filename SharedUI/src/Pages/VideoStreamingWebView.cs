/*
 * A WebView subclass that adds nothing; its constructor is empty.
 */
using Xamarin.Forms;

namespace SharedUI.Pages
{
    public class VideoStreamingWebView : Xamarin.Forms.WebView
    {
        public VideoStreamingWebView()
        {
        }
    }
}
