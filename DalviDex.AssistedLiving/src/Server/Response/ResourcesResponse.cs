/*
 * Response body that wraps JsonResource entries under Resources, an empty list when none are
 * added.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class ResourcesResponse
    {
        #region Properties

        [JsonProperty("Resources")]
        public List<JsonResource> Resources { get; set; } = new List<JsonResource>();
        #endregion
    }
}
