/*
 * Data contract for the server's client message list; "ClientMessages" starts as an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    public class JsonClientMessagessResponse
    {
        [JsonProperty("ClientMessages")]
        public List<JsonClientMessage> ClientMessages { get; set; } = new List<JsonClientMessage>();
    }
}
