/*
 * Typed collection of ClientOrderedServiceMapping items with no members of its own.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ClientOrderedServiceMappingCollection : MappingObjectCollection<ClientOrderedServiceMapping>
    {
    }
}
