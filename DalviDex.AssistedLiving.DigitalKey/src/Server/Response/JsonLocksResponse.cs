using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    public class JsonLocksResponse
    {
        /// <summary>
        /// Stays an empty list when the reply omits Locks; an explicit null replaces it.
        /// </summary>
        [JsonProperty("Locks")]
        public List<JsonLock> Locks { get; set; } = new List<JsonLock>();
    }
}
