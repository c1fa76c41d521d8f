/*
 * Shape of a message-created notification payload, in which the message id is read from the
 * ResourceMessageId JSON key.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Communication.Notifications.MessageContent
{
    class JsonAdministrationMessageCreated
    {

        [JsonProperty("ResourceId")]
        public int ResourceId { get; set; }

        [JsonProperty("ResourceMessageId")]
        public string MessageId { get; set; } = string.Empty;

    }
}
