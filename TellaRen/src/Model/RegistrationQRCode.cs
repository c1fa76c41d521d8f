/*
 * Plain data holder whose seven string properties each map, through Newtonsoft.Json attributes, to
 * a JSON key of the same name; every property starts as an empty string, so a key absent from the
 * JSON leaves its property empty rather than null.
 */
using System;
using Newtonsoft.Json;

namespace TellaRen.Model
{
    public class RegistrationQRCode
    {
        [JsonProperty("Version")]
        public string Version { get; set; } = string.Empty;
        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; } = string.Empty;
        [JsonProperty("LicenseKey")]
        public string LicenseKey { get; set; } = string.Empty;
        [JsonProperty("DeviceName")]
        public string DeviceName { get; set; } = string.Empty;
        [JsonProperty("DevicePhonenumber")]
        public string DevicePhonenumber { get; set; } = string.Empty;
        [JsonProperty("AssistedLivingBackendURL")]
        public string AssistedLivingBackendURL { get; set; } = string.Empty;
        [JsonProperty("AssistedLivingAPIKey")]
        public string AssistedLivingAPIKey { get; set; } = string.Empty;
    }
}
