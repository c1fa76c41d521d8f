/*
 * Pairs a key file with an offline passthru under one Id, as a plain JSON holder with no mapping
 * logic of its own.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class JsonKeyFileOfflinePassthruPair
    {
        [JsonProperty("Id")]
        internal string Id { get; set; } = string.Empty;

        /// <summary>
        /// Both nested objects have no initializer and are null when their JSON property is absent
        /// or null.
        /// </summary>
        [JsonProperty("KeyFile")]
        internal JsonKeyFile KeyFile { get; set; }

        [JsonProperty("Passthru")]
        internal JsonOfflinePassthru Passthru { get; set; }
    }
}
