/*
 * Links a client to a resource under a convenience-list type with a creation time. Every member is
 * internal to this assembly.
 */
using SharedCore.Model;
using System;

namespace DalviDex.AssistedLiving.Model
{
    public class ClientConvenienceListMapping : BaseObject
    {
        internal ClientConvenienceListType Type { get; set; }
        internal string ResourceId { get; set; } = string.Empty;
        internal DateTime Created { get; set; }

        #region Relations
        internal string ClientId { get; set; } = string.Empty;
        #endregion
    }
}
