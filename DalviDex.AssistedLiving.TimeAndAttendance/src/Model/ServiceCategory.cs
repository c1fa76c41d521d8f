/*
 * Named service category, whose Name is visible only inside this assembly.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ServiceCategory : SharedCore.Model.IdentifiableObject
    {
        internal string Name { get; set; } = string.Empty;
    }
}
