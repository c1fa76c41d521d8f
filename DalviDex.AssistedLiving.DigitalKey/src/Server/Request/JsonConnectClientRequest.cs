using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for connecting a lock to clients.
    /// </summary>
    internal class JsonConnectClientRequest
    {
        [JsonProperty("ConnectedAt")]
        public DateTime ConnectedAt { get; set; }

        [JsonProperty("ClientIds")]
        public List<int> ClientIds { get; set; } = new List<int>();
    }
}
