/*
 * Loads every location, drops those the current user's groups are not mapped to, sorts the rest by
 * full name and returns them, logging the count at each step.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Will return Locations depending on the account.
    /// </summary>
    public class GetLocationsRequest : AbstractGetLocationsRequest
    {
        private readonly string DEBUG_TAG = "GetLocationsRequest";

        protected override async Task<GetLocationsResponse> ProcessRequest()
        {
            var filter = string.Empty;
            LocationCollection locations;
            if (string.IsNullOrEmpty(filter))
            {
                locations = await Core.DigitalKeyManager.Model.GetAllLocations();
            }
            else
            {
                locations = await Core.DigitalKeyManager.Model.GetLocationByFilter(filter.Trim());
            }
            // This count is taken before filtering, so comparing it with the next message shows
            // how many locations the group check removed.
            Logger.Info(DEBUG_TAG, $"Got {locations.Count} locations from DB");
            await RemoveUnauthorizedLocations(locations);
            Logger.Info(DEBUG_TAG, $"Sorting {locations.Count} locations");
            // Sorts ascending by Fullname under the current culture's rules, so the same data can
            // come back in a different order on machines with other culture settings.
            locations.Sort((Location b1, Location b2) => string.Compare(b1.Fullname, b2.Fullname, System.StringComparison.CurrentCulture));
            Logger.Info(DEBUG_TAG, $"Sorting {locations.Count} locations done");
            return new GetLocationsResponse
            {
                Locations = locations
            };
        }
    }
}
