/*
 * Builds the JSON body of an arrived-via-NFC report from the ArrivedNfcReport model and reads it
 * back, implementing the mapper interface directly with no base step. Every field is a plain copy
 * except the time, which is the report's Created value written as a string under ArrivedAt. Any
 * other object type makes both methods return false.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Model.Mapper;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonArrivedNfcReportRequest : IMappedModelObject
    {
        /// <summary>
        /// Internal members like this are serialized only because they carry JsonProperty.
        /// </summary>
        [JsonProperty("OrganizationId")]
        internal string OrganizationId { get; set; } = string.Empty;
        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;
        /// <summary>
        /// The JSON key is DeviceId but the property is MobilePhoneId, so the phone id travels as
        /// DeviceId.
        /// </summary>
        [JsonProperty("DeviceId")]
        internal string MobilePhoneId { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        internal string ClientId { get; set; } = string.Empty;
        [JsonProperty("ArrivedAt")]
        internal string ArrivedAt { get; set; } = string.Empty;


        public bool MapFromModel(object modelObject)
        {
            if (modelObject is TimeAndAttendance.Model.Reports.ArrivedNfcReport arrivedNfc)
            {
                OrganizationId = arrivedNfc.OrganizationId;
                ResourceId = arrivedNfc.ResourceId;
                MobilePhoneId = arrivedNfc.MobilePhoneId;
                ClientId = arrivedNfc.ClientId;
                ArrivedAt = DateTimeHandler.GetISO8601UTCString(arrivedNfc.Created);
                return true;
            }

            return false;
        }
        public bool MapToModel(object modelObject)
        {
            if (modelObject is TimeAndAttendance.Model.Reports.ArrivedNfcReport arrivedNfc)
            {
                arrivedNfc.OrganizationId = OrganizationId;
                arrivedNfc.ResourceId = ResourceId;
                arrivedNfc.MobilePhoneId = MobilePhoneId;
                arrivedNfc.ClientId = ClientId;
                arrivedNfc.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(ArrivedAt);
                return true;
            }

            return false;
        }
    }
}
