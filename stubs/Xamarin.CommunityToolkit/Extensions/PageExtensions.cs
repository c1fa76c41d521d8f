// Stands in for Xamarin.CommunityToolkit.Extensions.PageExtensions (Xamarin.CommunityToolkit 1.x): a toast over a page; here there is no screen, so it is logged.
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class PageExtensions
    {
        /// <summary>Shows the message for the given time; the task ends when the toast goes away.</summary>
        public static async Task DisplayToastAsync(this Page page, string message, int durationMilliseconds = 3000)
        {
            Trace.WriteLine($"[Toast] {page?.GetType().Name}: {message}");
            await Task.Delay(durationMilliseconds);
        }
    }
}
