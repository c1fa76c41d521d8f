/*
 * Holds the major, minor and revision parts of a lock's software or bootloader version as strings
 * for JSON.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonLockSoftwareVersion
    {
        /// <summary>
        /// The parts are strings because JsonLock fills them by interpolating numeric parts and
        /// passes them back to SoftwareVersion.Build.
        /// </summary>
        [JsonProperty("Major")]
        public string Major { get; set; } = string.Empty;

        [JsonProperty("Minor")]
        public string Minor { get; set; } = string.Empty;

        [JsonProperty("Revision")]
        public string Revision { get; set; } = string.Empty;
    }
}
