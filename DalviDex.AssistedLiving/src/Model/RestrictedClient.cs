using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    /// <summary>
    /// RestrictedClient is basically just a Client id, describing a client that a staff member
    /// are not authorized to see/handle.
    /// </summary>
    public class RestrictedClient : BaseObject
    {
        /// <summary>
        /// Ties the restriction to one staff member in one organization, so the same client can be
        /// allowed elsewhere.
        /// </summary>
        public String OrganizationId { get; internal set; } = String.Empty;
        public String ResourceId { get; internal set; } = String.Empty;
        /// <summary>
        /// This client is restricted -- NOT allowed
        /// </summary>
        public String ClientId { get; internal set; } = String.Empty;

    }

    public class RestrictedClientCollection : BaseObjectCollection<RestrictedClient>
    {
    }
}
