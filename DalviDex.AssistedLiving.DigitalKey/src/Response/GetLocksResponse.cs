using SharedCore.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds locks. The collection starts empty, so callers can iterate it without a null check.
    /// </summary>
    public class GetLocksResponse : AbstractResponse
    {
        public LockCollection Locks { get; set; } = new LockCollection();
    }
}
