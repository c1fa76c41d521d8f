using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds the parameters and properties read from (or written to) a lock.
    /// </summary>
    public class LockParametersResponse : AbstractLockSessionResponse
    {
        public LockParametersConfiguration LockParametersConfiguration { get; set; }

        public LockProperties LockProperties { get; set; }
    }
}
