using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    /// <summary>
    /// RestrictedResource is basically just a Resource id, describing a Staff member
    /// and a set of Clients that she isn't authorized to manage/handle/see.
    /// </summary>
    public class RestrictedResource : BaseObject
    {
        public String OrganizationId { get; internal set; } = String.Empty;
        public String ResourceId { get; internal set; } = String.Empty;
        /// <summary>
        /// Starts as an empty collection, never null, so callers can enumerate it without a check.
        /// </summary>
        public RestrictedClientCollection Clients { get; internal set; } = new RestrictedClientCollection();

    }
    public class RestrictedResourceCollection : BaseObjectCollection<RestrictedResource>
    {
    }
}
