/*
 * Typed collection of LockKey objects; all behavior comes from the base.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockKeyCollection : IdentifiableObjectCollection<LockKey>
    {
    }
}
