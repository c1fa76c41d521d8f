/*
 * Typed collection of ActivityNote items with no members of its own.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ActivityNoteCollection : IdentifiableObjectCollection<ActivityNote>
    {
    }
}
