/*
 * Mapping record linking a client to an ordered service by their string ids; both ids are internal
 * to this assembly.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ClientOrderedServiceMapping : MappingObject
    {
        #region Properties
        
        internal string ClientId { get; set; } = string.Empty;
        internal string ServiceId { get; set; } = string.Empty;

        #endregion
    }
}
