/*
 * Signing status reply holding a TimesheetSignStatus and a QR code string. Code outside the class
 * cannot set QRCode, but Newtonsoft.Json fills it through JsonProperty.
 */
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using SharedCore.Server.Json;
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server.Response
{
    public class JsonTimesheetSignStatusResponse
    {
        [JsonProperty("SigningStatus")]
        public TimesheetSignStatus SigningStatus { get; set; }

        [JsonProperty("QRCode")]
        public string QRCode { get; private set; } = string.Empty;
    }
}
