/*
 * Typed collection of LockParameter records; all behavior comes from the base.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockParameterCollection : BaseObjectCollection<LockParameter>
    {
    }
}
