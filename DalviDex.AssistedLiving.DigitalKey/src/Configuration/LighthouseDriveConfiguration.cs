/*
 * Holds an API key from JSON, empty until deserialization sets it.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Configuration
{
    public class LighthouseDriveConfiguration
    {
        [JsonProperty]
        public string ApiKey { get; internal set; } = string.Empty;
    }
}
