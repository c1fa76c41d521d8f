/*
 * A service that can be planned for or provided to a client. It carries a name, abbreviation, sort
 * order, type, usage and category id, and ProvidedService copies all of these when built from a
 * service.
 */
using System;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class Service : SharedCore.Model.IdentifiableObject
    {
        public string Name { get; set; } = string.Empty;
        public string Abbreviation { get; set; } = string.Empty;
        public int SortOrder { get; set; }
        public ServiceType Type { get; set; }
        public ServiceUsage Usage { get; set; }
        public string ServiceCategoryId { get; set; } = string.Empty;

    }
}
