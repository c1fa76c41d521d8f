/*
 * Adds a JSON "Id" string to the battery status response shape, so that a battery status can be
 * tied to one object.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonIdentifiableBatteryStatus : JsonBatteryStatusResponse
    {
        [JsonProperty("Id")]
        public string Id { get; set; } = string.Empty;
    }
}
