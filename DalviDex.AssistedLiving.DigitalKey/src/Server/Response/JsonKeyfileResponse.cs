using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    internal class JsonKeyfileResponse
    {
        /// <summary>
        /// The lock's key file; null when the reply has none.
        /// </summary>
        [JsonProperty("KeyFile")]
        public JsonKeyFile KeyFile { get; set; }
    }
}
