/*
 * Named category that groups resource tasks.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ResourceTaskCategory : SharedCore.Model.IdentifiableObject
    {
        public string Name { get; set; } = string.Empty;
    }
}
