/*
 * Response body that wraps JsonPermission entries under Permissions, an empty list when none are
 * assigned.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    internal class JsonPermissionsResponse
    {
        #region Properties

        [JsonProperty("Permissions")]
        public List<JsonPermission> Permissions { get; set; } = new List<JsonPermission>();

        #endregion
    }
}
