/*
 * A named group tied to an organization through an internal OrganizationId.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class Group : IdentifiableObject
    {
        public string Name { get; set; } = string.Empty;

        #region Relations
        internal string OrganizationId { get; set; } = string.Empty;
        #endregion
    }
}
