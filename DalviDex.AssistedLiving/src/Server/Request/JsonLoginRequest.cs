/*
 * Request body for a name-and-password login. Its internal properties are serialized because they
 * carry JsonProperty.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonLoginRequest
    {
        #region Properties

        [JsonProperty("LoginName")]
        internal string LoginName { get; set; } = string.Empty;
        [JsonProperty("Password")]
        internal string Password { get; set; } = string.Empty;

        #endregion
    }
}
