using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Response
{
    internal class JsonPassThruResponse
    {
        /// <summary>
        /// Base64 passthru answer to the lock's challenge; empty when the reply has none.
        /// </summary>
        [JsonProperty("Passthru")]
        public string Passthru { get; set; } = string.Empty;
    }
}
