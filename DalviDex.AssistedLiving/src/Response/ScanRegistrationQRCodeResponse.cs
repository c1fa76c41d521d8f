/*
 * Registration payload of version, customer, license, device and backend fields, which Newtonsoft
 * binds to the exact key names in the JsonProperty attributes. Each field starts as an empty
 * string, so a key that is absent from the payload stays empty rather than null.
 */
using SharedCore.Response;
using System;

namespace DalviDex.AssistedLiving.Response
{
    public class ScanRegistrationQRCodeResponse : AbstractResponse
    {
        [Newtonsoft.Json.JsonProperty("Version")]
        public string Version { get; set;  } = String.Empty;

        [Newtonsoft.Json.JsonProperty("CustomerName")]
        public string CustomerName { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("LicenseKey")]
        public string LicenseKey { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("DeviceName")]
        public string DeviceName { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("DevicePhonenumber")]
        public string DevicePhonenumber { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("AssistedLivingBackendURL")]
        public string AssistedLivingBackendURL { get; set; } = String.Empty;

        [Newtonsoft.Json.JsonProperty("AssistedLivingAPIKey")]
        public string AssistedLivingAPIKey { get; set; } = String.Empty;
    }
}
