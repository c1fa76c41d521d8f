/*
 * Converts a went-Bluetooth-tag report between the WentBluetoothTagReport model and its JSON body
 * by implementing the mapper interface directly, without a base step. Ids are copied as they are,
 * and the report's Created time becomes the WentAt string and back. Any other object type makes
 * either method return false and leaves the object unchanged.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Model.Mapper;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonWentBluetoothTagReportRequest : IMappedModelObject
    {
        /// <summary>
        /// Internal members like this are serialized only because they carry JsonProperty.
        /// </summary>
        [JsonProperty("OrganizationId")]
        internal string OrganizationId { get; set; } = string.Empty;
        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;
        /// <summary>
        /// Serialized under DeviceId although the property is MobilePhoneId.
        /// </summary>
        [JsonProperty("DeviceId")]
        internal string MobilePhoneId { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        internal string ClientId { get; set; } = string.Empty;
        [JsonProperty("WentAt")]
        internal string WentAt { get; set; } = string.Empty;

        public bool MapFromModel(object modelObject)
        {
            // The pattern match both checks the type and binds it; a null modelObject also fails
            // it and returns false.
            if (modelObject is TimeAndAttendance.Model.Reports.WentBluetoothTagReport wentBluetoothTag)
            {
                OrganizationId = wentBluetoothTag.OrganizationId;
                ResourceId = wentBluetoothTag.ResourceId;
                MobilePhoneId = wentBluetoothTag.MobilePhoneId;
                ClientId = wentBluetoothTag.ClientId;
                WentAt = DateTimeHandler.GetISO8601UTCString(wentBluetoothTag.Created);
                return true;
            }

            return false;
        }
        public bool MapToModel(object modelObject)
        {
            if (modelObject is TimeAndAttendance.Model.Reports.WentBluetoothTagReport wentBluetoothTag)
            {
                wentBluetoothTag.OrganizationId = OrganizationId;
                wentBluetoothTag.ResourceId = ResourceId;
                wentBluetoothTag.MobilePhoneId = MobilePhoneId;
                wentBluetoothTag.ClientId = ClientId;
                wentBluetoothTag.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(WentAt);
                return true;
            }

            return false;
        }
    }
}
