/*
 * Typed collection of Lock objects; all behavior comes from the generic base.
 */
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockCollection : RenritoObjectCollection<Lock>
    {
    }
}
