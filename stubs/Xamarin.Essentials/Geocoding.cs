// Stands in for Xamarin.Essentials.Geocoding (Xamarin.Essentials 1.8.1): the device's geocoder, a small lookup in places.json beside it (the seed's addresses and their coordinates); an address not there is not found.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geocoding
    {
        /// <summary>The places whose street address, and zip code or city, the asked address names.</summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            string asked = Regex.Replace(address ?? string.Empty, @"\s+", " ").Trim();
            List<Location> found = Places()
                .Where(p => Names(asked, p.Address) && (Names(asked, p.ZipCode) || Names(asked, p.City)))
                .Select(p => new Location(p.Latitude, p.Longitude))
                .ToList();
            Trace.WriteLine($"[Xamarin.Essentials] Geocoding.GetLocationsAsync: {found.Count} match(es)");
            return Task.FromResult<IEnumerable<Location>>(found);
        }

        private static bool Names(string asked, string part) =>
            !string.IsNullOrWhiteSpace(part) && Regex.IsMatch(asked, $@"(^|\W){Regex.Escape(part.Trim())}($|\W)", RegexOptions.IgnoreCase);

        private static List<Place> Places()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Geocoding).Assembly.Location) ?? AppContext.BaseDirectory, "places.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(file)) ?? new List<Place>() : new List<Place>();
        }

        private sealed class Place
        {
            public string Address { get; set; }
            public string ZipCode { get; set; }
            public string City { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }
    }
}
