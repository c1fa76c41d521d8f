/*
 * Pairs a group with a resource by id, and both ids are internal to this assembly.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class GroupResourceMapping : MappingObject
    {
        #region Relations
        internal string GroupId { get; set; } = string.Empty;
        internal string ResourceId { get; set; } = string.Empty;
        #endregion
    }
}
