// Stands in for Xamarin.Essentials.Launcher (Xamarin.Essentials 1.8.1): there are no other apps here, so the opened URI is logged.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Trace.WriteLine($"[Xamarin.Essentials] Launcher.OpenAsync: {uri}");
            return Task.CompletedTask;
        }
    }
}
