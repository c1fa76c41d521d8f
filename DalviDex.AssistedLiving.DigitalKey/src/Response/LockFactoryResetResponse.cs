
namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Empty reply of a factory reset. The outcome is carried by the base response.
    /// </summary>
    public class LockFactoryResetResponse : AbstractLockSessionResponse
    {
    }
}
