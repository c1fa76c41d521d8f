using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    internal class JsonGetKeyFilesResponse
    {
        /// <summary>
        /// One key file and offline passthru pair per lock; stays an empty list when the reply omits Locks.
        /// </summary>
        [JsonProperty("Locks")]
        public List<JsonKeyFileOfflinePassthruPair> Locks { get; set; } = new List<JsonKeyFileOfflinePassthruPair>();
    }
}
