using System.Collections.Generic;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    /// <summary>
    /// One lock parameter file: its name, version and parameters.
    /// </summary>
    internal class JsonParameterFile
    {
        [JsonProperty("Name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("Version")]
        public int Version { get; set; }

        /// <summary>
        /// Stays an empty list when the reply omits Parameters; an explicit null replaces it.
        /// </summary>
        [JsonProperty("Parameters")]
        public List<JsonLockParameter> Parameters { get; set; } = new List<JsonLockParameter>();
    }
}
