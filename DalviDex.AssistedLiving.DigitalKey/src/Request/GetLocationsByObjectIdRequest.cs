/*
 * Looks up a single location by its id and returns it in a GetLocationsResponse, inside a
 * collection so the shared group filter can remove it.
 */
using System.Threading.Tasks;
using SharedCore.Request;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Will return one Location depending on location id.
    /// </summary>
    public class GetLocationsByObjectIdRequest : AbstractGetLocationsRequest
    {
        public string LocationId { get; set; } = string.Empty;

        protected override async Task<GetLocationsResponse> ProcessRequest()
        {

            var locations = new LocationCollection();
            var location = await Core.DigitalKeyManager.Model.GetLocationByObjectId(LocationId);

            // A missing location yields an empty collection, so the filter has nothing to check
            // and the response carries no locations.
            if (location != null)
            {
                locations.Add(location);
            }

            await RemoveUnauthorizedLocations(locations);

            return new GetLocationsResponse
            {
                Locations = locations
            };
        }
    }
}
