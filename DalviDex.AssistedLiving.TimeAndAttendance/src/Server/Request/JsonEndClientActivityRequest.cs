/*
 * JSON body for ending a client activity. It holds the end time, when the ending was recorded, the
 * double-manned flag, the notes, services and specified times, and the lock, NFC, Bluetooth or QR
 * identifiers that go with it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonEndClientActivityRequest
    {
        [JsonProperty("DoubleManned")]
        public bool DoubleManned { get; set; } = false;
        [JsonProperty("EndTime")]
        public string EndTime { get; set; } = string.Empty;
        [JsonProperty("EndedAt")]
        public string EndedAt { get; set; } = string.Empty;
        [JsonProperty("LockId")]
        public string LockId { get; set; } = string.Empty;
        /// <summary>
        /// The C# names differ from the JSON keys: NFCTag is sent as NFCTagId, BluetoothTag as
        /// BluetoothTagId and QRCode as ClientQRCode.
        /// </summary>
        [JsonProperty("NFCTagId")]
        public string NFCTag { get; set; } = string.Empty;
        [JsonProperty("BluetoothTagId")]
        public string BluetoothTag { get; set; } = string.Empty;
        [JsonProperty("ClientQRCode")]
        public string QRCode { get; set; } = string.Empty;
        [JsonProperty("Notes")]
        public List<JsonNote> Notes { get; set; } = new List<JsonNote>();
        [JsonProperty("ProvidedServices")]
        public List<JsonProvidedService> ProvidedServices { get; set; } = new List<JsonProvidedService>();
        [JsonProperty("SpecifiedTimes")]
        public List<JsonSpecifiedTime> SpecifiedTimes { get; set; } = new List<JsonSpecifiedTime>();
    }
}
