/*
 * Data contract for the server's group list; the "Groups" JSON list defaults to an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class GroupsResponse
    {
        [JsonProperty("Groups")]
        public List<JsonGroup> Groups { get; set; } = new List<JsonGroup>();       
    }
}
