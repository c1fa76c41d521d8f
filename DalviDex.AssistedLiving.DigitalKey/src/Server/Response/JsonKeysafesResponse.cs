using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    public class JsonKeysafesResponse
    {
        /// <summary>
        /// Stays an empty list when the reply omits KeySafes; an explicit null replaces it.
        /// </summary>
        [JsonProperty("KeySafes")]
        public List<JsonKeySafe> KeySafes { get; set; } = new List<JsonKeySafe>();
    }
}
