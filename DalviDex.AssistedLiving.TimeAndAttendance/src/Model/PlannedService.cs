/*
 * Link record joining a service id to a planned client activity id.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    class PlannedService : SharedCore.Model.IdentifiableObject
    {
        public string ServiceId { get; set; } = string.Empty;
        public string PlannedClientActivityId { get; set; } = string.Empty;
    }
}
