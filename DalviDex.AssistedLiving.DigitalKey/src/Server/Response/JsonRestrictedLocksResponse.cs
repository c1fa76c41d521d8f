using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    /// <summary>
    /// The restricted locks, grouped by organization and by the permission that opens them.
    /// </summary>
    internal class JsonRestrictedLocksResponse
    {
        [JsonProperty("Organizations")]
        public List<JsonRestrictedLocksOrganization> Organizations { get; set; } = new List<JsonRestrictedLocksOrganization>();
    }
}
