// Stands in for Xamarin.Essentials.Geocoding (Xamarin.Essentials 1.8.1): there is no geocoding service here, so no address is found.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geocoding
    {
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            Trace.WriteLine("[Xamarin.Essentials] Geocoding.GetLocationsAsync: no geocoder, no match");
            return Task.FromResult<IEnumerable<Location>>(new List<Location>());
        }
    }
}
