/*
 * Holds one domain string from JSON, empty until deserialization sets it.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Configuration
{
    public class FenrarenConfiguration
    {
        [JsonProperty]
        public string FenrarenDomain { get; internal set; } = string.Empty;
    }
}
