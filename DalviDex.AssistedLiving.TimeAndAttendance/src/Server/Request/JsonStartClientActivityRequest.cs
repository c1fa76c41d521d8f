/*
 * JSON body for starting a client activity. It names the client, organization and planned
 * activity, gives the start times as strings, and adds the lock, NFC, Bluetooth or QR identifier.
 * Fields not set default to empty strings rather than null.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonStartClientActivityRequest
    {
        [JsonProperty("StartTime")]
        public string StartTime { get; set; } = string.Empty;
        [JsonProperty("StartedAt")]
        public string StartedAt { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        public string ClientId { get; set; } = string.Empty;
        [JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;
        [JsonProperty("PlannedActivityId")]
        public string PlannedActivityId { get; set; } = string.Empty;
        [JsonProperty("LockId")]
        public string LockId { get; set; } = string.Empty;
        /// <summary>
        /// Sent under the keys NFCTagId, BluetoothTagId and ClientQRCode, not under the property
        /// names.
        /// </summary>
        [JsonProperty("NFCTagId")]
        public string NFCTag { get; set; } = string.Empty;
        [JsonProperty("BluetoothTagId")]
        public string BluetoothTag { get; set; } = string.Empty;
        [JsonProperty("ClientQRCode")]
        public string QRCode { get; set; } = string.Empty;
    }
}
