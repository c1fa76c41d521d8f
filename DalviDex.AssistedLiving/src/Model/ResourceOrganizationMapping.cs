/*
 * A mapping record that links a resource id to an organization id, plus its collection type; both
 * ids are internal and start as empty strings.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class ResourceOrganizationMapping : MappingObject
    {
        internal String ResourceId { get; set; } = String.Empty;
        internal String OrganizationId { get; set; } = String.Empty;
    }

    public class ResourceOrganizationMappingCollection : MappingObjectCollection<ResourceOrganizationMapping>
    {
        public ResourceOrganizationMappingCollection() { }
    }
}
