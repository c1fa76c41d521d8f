/*
 * Push payload naming a removed client message and its client, with JSON keys that match the
 * property names.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Notifications.MessageContent
{
    internal class JsonClientMessageRemoved
    {
        [JsonProperty("ClientId")]
        public string ClientId { get; set; } = string.Empty;

        [JsonProperty("ClientMessageId")]
        public string ClientMessageId { get; set; } = string.Empty;
    }
}
