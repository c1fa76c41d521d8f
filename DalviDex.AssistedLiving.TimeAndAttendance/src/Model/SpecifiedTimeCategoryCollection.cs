/*
 * Typed collection of specified-time categories.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class SpecifiedTimeCategoryCollection : SharedCore.Model.IdentifiableObjectCollection<SpecifiedTimeCategory>
    {
    }
}
