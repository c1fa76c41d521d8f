using SharedCore.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds locations. The collection starts empty, so callers can iterate it without a null check.
    /// </summary>
    public class GetLocationsResponse : AbstractResponse
    {
        public LocationCollection Locations { get; set; } = new LocationCollection();
    }
}
