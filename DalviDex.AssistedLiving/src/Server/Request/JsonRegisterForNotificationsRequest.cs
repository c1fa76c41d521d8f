/*
 * Request body that registers a device for push notifications. It carries an int DeviceId, the
 * push registration identifier, the Platform enum from SharedCore.Helpers, and a channel name.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonRegisterForNotificationsRequest
    {
        #region Properties

        [JsonProperty("DeviceId")]
        internal int DeviceId { get; set; }
        [JsonProperty("RegistrationIdentifier")]
        internal string RegistrationIdentifier { get; set; } = string.Empty;
        [JsonProperty("Platform")]
        internal Platform Platform { get; set; }
        [JsonProperty("PushChannel")]
        internal string PushChannel { get; set; } = string.Empty;

        #endregion
    }
}
