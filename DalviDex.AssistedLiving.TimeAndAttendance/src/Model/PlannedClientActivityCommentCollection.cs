/*
 * Typed collection of comments for one planned client activity.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PlannedClientActivityCommentCollection : SharedCore.Model.IdentifiableObjectCollection<PlannedClientActivityComment>
    {
    }
}
