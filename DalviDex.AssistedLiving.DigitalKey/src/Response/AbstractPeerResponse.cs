using SharedCore.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Base reply of a request that runs a Bluetooth session with another phone (peer).
    /// </summary>
    public class AbstractPeerResponse : AbstractResponse
    {
    }
}
