using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    internal class JsonBlacklistResponse
    {
        /// <summary>
        /// Stays an empty list when the reply omits Blacklists; an explicit null replaces it.
        /// </summary>
        [JsonProperty("Blacklists")]
        public List<JsonBlacklistItem> Blacklists { get; set; } = new List<JsonBlacklistItem>();
    }
}
