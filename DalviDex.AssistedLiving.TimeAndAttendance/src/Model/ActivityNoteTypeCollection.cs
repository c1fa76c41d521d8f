/*
 * Typed collection of ActivityNoteType items with no members of its own.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ActivityNoteTypeCollection : IdentifiableObjectCollection<ActivityNoteType>
    {
    }
}
