/*
 * A response type that adds no fields to AbstractResponse.
 */
using SharedCore.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    public class BatteryChangeResponse : AbstractResponse
    {
    }
}
