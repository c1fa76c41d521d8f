/*
 * Holds one validation failure message, serialized as the JSON property "Message" and defaulting
 * to empty.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonValidationFailure
    {
        [JsonProperty("Message")]
        public string Message
        {
            set;
            get;
        } = string.Empty;
    }
}
