/*
 * Pairs a group with a client by id, and both ids are internal to this assembly.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class GroupClientMapping : MappingObject
    {
        #region Relations
        internal string GroupId { get; set; } = string.Empty;
        internal string ClientId { get; set; } = string.Empty;
        #endregion
    }
}
