// Stands in for Xamarin.Essentials.Map (Xamarin.Essentials 1.8.1): there is no maps app here, so the place to open is logged.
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
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Trace.WriteLine($"[Xamarin.Essentials] Map.OpenAsync: {options?.Name} at {location} ({options?.NavigationMode})");
            return Task.CompletedTask;
        }
    }
}
