using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    public class JsonLocksBatteryStatusResponse
    {
        /// <summary>
        /// Battery status per lock; stays an empty list when the reply omits Locks.
        /// </summary>
        [JsonProperty("Locks")]
        public List<JsonIdentifiableBatteryStatus> Locks { get; set; } = new List<JsonIdentifiableBatteryStatus>();
    }
}
