/*
 * Request body for a password change, carrying the new password and its confirmation as separate
 * fields.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonChangePasswordRequest
    {
        [JsonProperty("NewPassword")]
        public string NewPassword { get; set; } = string.Empty;

        [JsonProperty("ConfirmedNewPassword")]
        public string ConfirmedNewPassword { get; set; } = string.Empty;
    }
}
