using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    /// <summary>
    /// The lock parameter files, one per lock protocol; a file is null when the reply omits it.
    /// </summary>
    internal class JsonParameterFileResponse
    {
        [JsonProperty("Harald")]
        public JsonParameterFile Harald { get; set; }

        [JsonProperty("Tyra")]
        public JsonParameterFile Tyra { get; set; }
    }
}
