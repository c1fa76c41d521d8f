using SharedCore.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Base reply of a Bluetooth discovery: the known objects that were seen nearby.
    /// </summary>
    public abstract class AbstractDiscoverObjectsResponse<T> : AbstractResponse
    {
        /// <summary>
        /// The objects found; empty when nothing matched.
        /// </summary>
        public T[] DiscoveredObjects { get; set; } = new T[0];
    }
}
