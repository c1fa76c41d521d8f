/*
 * Typed collection of LockAccessSchedule objects; all behavior comes from the identifiable-object
 * base.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockAccessScheduleCollection : IdentifiableObjectCollection<LockAccessSchedule>
    {
    }
}
