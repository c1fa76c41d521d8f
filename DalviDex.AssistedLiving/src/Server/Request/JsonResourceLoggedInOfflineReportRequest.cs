/*
 * Reports a resource login that happened offline, mapping to and from
 * ResourceLoggedInOfflineReport. It implements IMappedModelObject directly, so no base mapping
 * runs, and false means only that the argument was the wrong type.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Model.Reports;
using SharedCore.Model;
using SharedCore.Model.Mapper;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonResourceLoggedInOfflineReportRequest : IMappedModelObject
    {
        #region Properties

        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;
        [JsonProperty("LoggedInAt")]
        internal string LoggedInAt { get; set; } = string.Empty;

        #endregion

        public virtual bool MapFromModel(object modelObject)
        {
            if (modelObject is ResourceLoggedInOfflineReport report)
            {
                ResourceId = report.ResourceId;
                // LoggedInAt travels as an ISO 8601 string made by DateTimeHandler, and its
                // counterpart parses it back in MapToModel.
                LoggedInAt = DateTimeHandler.GetISO8601UTCString(report.LoggedInAt);
                return true;
            }
            return false;
        }

        public virtual bool MapToModel(object modelObject)
        {
            if (modelObject is ResourceLoggedInOfflineReport report)
            {
                // Overwrites only ResourceId and LoggedInAt on the report.
                report.ResourceId = ResourceId;
                report.LoggedInAt = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(LoggedInAt);
                return true;
            }
            return false;
        }
    }
}
