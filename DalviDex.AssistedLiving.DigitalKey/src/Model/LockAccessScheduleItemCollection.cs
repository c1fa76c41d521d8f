/*
 * Assembly-internal typed collection of schedule items, inheriting all behavior from its base.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    internal class LockAccessScheduleItemCollection : BaseObjectCollection<LockAccessScheduleItem>
    {
    }
}
