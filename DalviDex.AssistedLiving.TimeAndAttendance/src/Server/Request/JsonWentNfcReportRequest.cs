/*
 * Converts a went-NFC report between the WentNfcReport model and its JSON body, implementing the
 * mapper interface directly with no base call. The ids are copied unchanged, and Created is
 * written to and read from the WentAt string. A null or differently typed object makes either
 * method return false without changes.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Model.Mapper;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Request
{
    internal class JsonWentNfcReportRequest : IMappedModelObject
    {
        [JsonProperty("OrganizationId")]
        internal string OrganizationId { get; set; } = string.Empty;
        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;
        /// <summary>
        /// Travels as DeviceId in JSON and is named MobilePhoneId here and in the model.
        /// </summary>
        [JsonProperty("DeviceId")]
        internal string MobilePhoneId { get; set; } = string.Empty;
        [JsonProperty("ClientId")]
        internal string ClientId { get; set; } = string.Empty;
        [JsonProperty("WentAt")]
        internal string WentAt { get; set; } = string.Empty;


        public bool MapFromModel(object modelObject)
        {
            if (modelObject is TimeAndAttendance.Model.Reports.WentNfcReport wentNfc)
            {
                OrganizationId = wentNfc.OrganizationId;
                ResourceId = wentNfc.ResourceId;
                MobilePhoneId = wentNfc.MobilePhoneId;
                ClientId = wentNfc.ClientId;
                WentAt = DateTimeHandler.GetISO8601UTCString(wentNfc.Created);
                return true;
            }

            return false;
        }
        public bool MapToModel(object modelObject)
        {
            if (modelObject is TimeAndAttendance.Model.Reports.WentNfcReport wentNfc)
            {
                wentNfc.OrganizationId = OrganizationId;
                wentNfc.ResourceId = ResourceId;
                wentNfc.MobilePhoneId = MobilePhoneId;
                wentNfc.ClientId = ClientId;
                // Reads WentAt back into Created, the same field MapFromModel wrote it from.
                wentNfc.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(WentAt);
                return true;
            }

            return false;
        }
    }
}
