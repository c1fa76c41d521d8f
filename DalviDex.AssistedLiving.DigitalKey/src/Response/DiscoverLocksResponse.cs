using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds the locks found by a Bluetooth discovery.
    /// </summary>
    public class DiscoverLocksResponse : AbstractDiscoverObjectsResponse<Lock>
    {
    }
}
