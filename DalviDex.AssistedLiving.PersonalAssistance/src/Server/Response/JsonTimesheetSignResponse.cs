/*
 * Reply to a signing request, holding a session id and a QR code. QRCode has a private setter,
 * which Newtonsoft.Json uses because of JsonProperty.
 */
using SharedCore.Server.Json;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Response
{
    public class JsonTimesheetSignResponse
    {
        [JsonProperty("SessionId")]
        public string SessionId { get; set; } = string.Empty;

        [JsonProperty("QRCode")]
        public string QRCode { get; private set; } = string.Empty;
    }
}
