// Stands in for Xamarin.Essentials.Map (Xamarin.Essentials 1.8.1): there is no maps app here, so what it is asked to open is recorded (the host prints it).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NavigationMode
    {
        None = 0,
        Default = 1,
        Bicycling = 2,
        Driving = 3,
        Transit = 4,
        Walking = 5
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; } = string.Empty;

        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;
    }

    public static class Map
    {
        /// <summary>Stand-in: what the maps app was asked to open, oldest first.</summary>
        public static ConcurrentQueue<string> Opened { get; } = new ConcurrentQueue<string>();

        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            string opened = $"{options?.Name} at {location} ({options?.NavigationMode})";
            Opened.Enqueue(opened);
            Trace.WriteLine($"[Xamarin.Essentials] Map.OpenAsync: {opened}");
            return Task.CompletedTask;
        }
    }
}
