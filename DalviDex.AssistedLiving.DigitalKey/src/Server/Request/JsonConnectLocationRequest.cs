using System;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for connecting a lock to a location.
    /// </summary>
    internal class JsonConnectLocationRequest
    {
        [JsonProperty("ConnectedAt")]
        public DateTime ConnectedAt { get; set; }

        [JsonProperty("LocationId")]
        public int LocationId { get; set; }
    }
}
