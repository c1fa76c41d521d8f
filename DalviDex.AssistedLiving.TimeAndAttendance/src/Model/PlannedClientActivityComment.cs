/*
 * A comment tied to a planned client activity by its id, with subject and body text.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PlannedClientActivityComment : SharedCore.Model.IdentifiableObject
    {
        public string PlannedClientActivityId { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
    }
}
