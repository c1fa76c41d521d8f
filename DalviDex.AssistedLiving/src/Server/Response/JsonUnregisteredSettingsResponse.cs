/*
 * Response body that wraps one JsonUnregisteredSettings object, which stays null until assigned.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Server.Response
{
    internal class JsonUnregisteredSettingsResponse
    {
        [JsonProperty("Settings")]
        public JsonUnregisteredSettings Settings { get; set; }
    }
}
