using System;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    /// <summary>
    /// Battery status of a lock as the server knows it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonBatteryStatusResponse
    {
        /// <summary>
        /// The <see cref="DigitalKey.Model.BatteryStatus"/> value as its integer.
        /// </summary>
        [JsonProperty("BatteryStatus")]
        public int BatteryStatus { get; set; }

        /// <summary>
        /// When the battery became critical or worse; null when it is not.
        /// </summary>
        [JsonProperty("BatteryCriticalSinceUtc")]
        public DateTime? BatteryCriticalSince { get; set; }

        public override string ToString()
        {
            return $"{(DigitalKey.Model.BatteryStatus)BatteryStatus} (critical since: {BatteryCriticalSince})";
        }
    }
}
