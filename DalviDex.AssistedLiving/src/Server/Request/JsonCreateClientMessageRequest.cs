/*
 * Request body for a new client message. It carries the author's resource id, the client id, the
 * text and WrittenAt as a string, and has no mapping to a model.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonCreateClientMessageRequest
    {
        [JsonProperty("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        public string ClientId { get; set; } = string.Empty;
        [JsonProperty("WrittenAt")]
        public string WrittenAt { get; set; } = string.Empty;
        [JsonProperty("Text")]
        public string Text { get; set; } = string.Empty;
    }
}
