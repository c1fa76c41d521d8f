using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds the Bluetooth tags found by a Bluetooth discovery.
    /// </summary>
    public class DiscoverBluetoothTagsResponse : AbstractDiscoverObjectsResponse<BluetoothTag>
    {
    }
}
