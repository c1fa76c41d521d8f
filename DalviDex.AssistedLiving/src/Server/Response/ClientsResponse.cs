/*
 * Data contract deserialized from the server's client list; the "Clients" list starts empty, never
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class ClientsResponse
    {
        [JsonProperty("Clients")]
        public List<JsonClient> Clients { get; set; } = new List<JsonClient>();
    }
}
