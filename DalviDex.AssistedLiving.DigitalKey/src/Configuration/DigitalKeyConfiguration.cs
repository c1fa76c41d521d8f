/*
 * Root settings object that Newtonsoft.Json fills through internal setters; each section starts as
 * a default instance, so neither begins null.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Configuration;

namespace DalviDex.AssistedLiving.DigitalKey.Configuration
{
    public class DigitalKeyConfiguration
    {
        [JsonProperty]
        public LighthouseDriveConfiguration LighthouseDrive { get; internal set; } = new LighthouseDriveConfiguration();
        [JsonProperty]
        public FenrarenConfiguration Fenraren { get; internal set; } = new FenrarenConfiguration();
    }
}
