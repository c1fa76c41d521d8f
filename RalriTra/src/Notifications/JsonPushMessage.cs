using Newtonsoft.Json;

namespace RalriTra.Notifications
{
    /// <summary>
    /// A push message whose data holds it as JSON under the "message" key.
    /// </summary>
    public class JsonPushMessage
    {
        [JsonProperty]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// The NotificationContentType number, as text.
        /// </summary>
        [JsonProperty]
        public string ContentType { get; set; } = string.Empty;

        /// <summary>
        /// The message's own content (JSON).
        /// </summary>
        [JsonProperty]
        public string JsonContent { get; set; } = string.Empty;
    }
}
