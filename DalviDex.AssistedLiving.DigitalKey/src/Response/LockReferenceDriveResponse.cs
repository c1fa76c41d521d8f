
namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Empty reply of a reference drive. The outcome is carried by the base response.
    /// </summary>
    public class LockReferenceDriveResponse : AbstractLockSessionResponse
    {
    }
}
