/*
 * JSON body for editing a client activity: the double-manned flag, new start and end times, when
 * the edit happened, and lists of notes, provided services and specified times. It is a plain
 * container with no mapping code of its own.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.TimeAndAttendance.Server.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonEditClientActivityRequest
    {
        [JsonProperty("DoubleManned")]
        public bool DoubleManned { get; set; } = false;
        [JsonProperty("StartTime")]
        public string StartTime { get; set; } = string.Empty;
        [JsonProperty("EndTime")]
        public string EndTime { get; set; } = string.Empty;
        [JsonProperty("EditedAt")]
        public string EditedAt { get; set; } = string.Empty;
        [JsonProperty("Notes")]
        public List<JsonNote> Notes { get; set; } = new List<JsonNote>();
        [JsonProperty("ProvidedServices")]
        public List<JsonProvidedService> ProvidedServices { get; set; } = new List<JsonProvidedService>();
        [JsonProperty("SpecifiedTimes")]
        public List<JsonSpecifiedTime> SpecifiedTimes { get; set; } = new List<JsonSpecifiedTime>();
    }
}
