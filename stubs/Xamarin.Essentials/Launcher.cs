// Stands in for Xamarin.Essentials.Launcher (Xamarin.Essentials 1.8.1): the other apps are not here, so the opened URI is logged and handed to the host, which plays the app that opens it (a browser, the SITHS card app).
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>Stand-in: a URI the app opened in another app.</summary>
        public static event Action<Uri> Opened;

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Trace.WriteLine($"[Xamarin.Essentials] Launcher.OpenAsync: {uri}");
            Opened?.Invoke(uri);
            return Task.CompletedTask;
        }
    }
}
