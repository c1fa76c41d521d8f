using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    internal class JsonLockKeysResponse
    {
        /// <summary>
        /// Stays an empty list when the reply omits LockKeys; an explicit null replaces it.
        /// </summary>
        [JsonProperty("LockKeys")]
        public List<JsonLockKey> LockKeys { get; set; } = new List<JsonLockKey>();
    }
}
