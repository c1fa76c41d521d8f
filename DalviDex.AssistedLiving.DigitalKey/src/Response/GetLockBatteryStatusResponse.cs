using SharedCore.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds the battery status of one lock.
    /// </summary>
    public class GetLockBatteryStatusResponse : AbstractResponse
    {
        public BatteryStatus Battery { get; set; } = BatteryStatus.Unknown;
    }
}
