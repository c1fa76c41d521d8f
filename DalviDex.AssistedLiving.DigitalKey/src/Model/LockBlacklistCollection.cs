/*
 * Typed collection of LockBlacklist objects; all behavior comes from the base.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockBlacklistCollection : IdentifiableObjectCollection<LockBlacklist>
    {
    }
}
