
namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Empty reply of a firmware upgrade. The outcome is carried by the base response.
    /// </summary>
    public class LockUpgradeFirmwareResponse : AbstractLockSessionResponse
    {
    }
}
