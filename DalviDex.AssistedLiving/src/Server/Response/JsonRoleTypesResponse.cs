/*
 * Response body that wraps JsonRoleType entries under RoleTypes, empty until filled.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class JsonRoleTypesResponse
    {
        #region Properties

        [JsonProperty("RoleTypes")]
        public List<JsonRoleType> RoleTypes { get; set; } = new List<JsonRoleType>();

        #endregion
    }
}
