/*
 * Request body describing a device being registered. It carries the device identifier, app type
 * and version, device name, phone number, Bluetooth address, external id, and operating system
 * name and version. It holds data only and has no mapping methods.
 */
using Newtonsoft.Json;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonDeviceRegistrationRequest
    {
        #region Properties

        [JsonProperty("Identifier")]
        public string Identifier { get; set; } = string.Empty;
        /// <summary>
        /// AppType is a SharedCore.Model enum with no initializer, so it keeps the zero value when
        /// the key is absent.
        /// </summary>
        [JsonProperty("AppType")]
        public AppType AppType { get; set; }
        [JsonProperty("DeviceName")]
        public string DeviceName { get; set; } = string.Empty;
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; } = string.Empty;
        [JsonProperty("BluetoothAddress")]
        public string BluetoothAddress { get; set; } = string.Empty;
        [JsonProperty("AppVersion")]
        public string AppVersion { get; set; } = string.Empty;
        [JsonProperty("ExternalId")]
        public string ExternalId { get; set; } = string.Empty;
        [JsonProperty("OperatingSystemName")]
        public string OperatingSystemName { get; set; } = string.Empty;
        [JsonProperty("OperatingSystemVersion")]
        public string OperatingSystemVersion { get; set; } = string.Empty;

        #endregion
    }
}
