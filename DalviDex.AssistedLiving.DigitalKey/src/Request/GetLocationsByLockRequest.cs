/*
 * Looks up the locations tied to one lock, drops those the current user's groups are not mapped
 * to, and returns the rest in a GetLocationsResponse.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Will return Locations depending on the lock.
    /// </summary>
    public class GetLocationsByLockRequest : AbstractGetLocationsRequest
    {
        public string LockId { get; set; } = string.Empty;

        protected override async Task<GetLocationsResponse> ProcessRequest()
        {
            var locations = new LocationCollection();
            locations.AddRange(await Core.DigitalKeyManager.Model.GetLocationByLockId(LockId));
            // Removes entries from this new collection in place, so the response carries only the
            // filtered list.
            await RemoveUnauthorizedLocations(locations);
            return new GetLocationsResponse
            {
                Locations = locations
            };
        }
    }
}
