/*
 * Adds a digital key section to the shared base configuration for JSON handling.
 */
using Newtonsoft.Json;
using SharedCore.ApplicationConfiguration;
using DalviDex.AssistedLiving.DigitalKey.Configuration;

namespace TellaRen.Configuration
{
    public class DalviDexConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Starts as a new instance, so it is not null unless reassigned.
        /// </summary>
        [JsonProperty]
        public DigitalKeyConfiguration DigitalKey { get; set; } = new DigitalKeyConfiguration();
    }
}
