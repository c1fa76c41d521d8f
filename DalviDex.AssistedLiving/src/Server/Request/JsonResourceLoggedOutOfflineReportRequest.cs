/*
 * Reports a resource logout that happened offline, mapping to and from
 * ResourceLoggedOutOfflineReport. It implements IMappedModelObject directly, so no base mapping
 * runs, and false means only that the argument was the wrong type.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.Model.Reports;
using SharedCore.Model;
using SharedCore.Model.Mapper;

namespace DalviDex.AssistedLiving.Server.Request
{
    internal class JsonResourceLoggedOutOfflineReportRequest : IMappedModelObject
    {
        #region Properties

        [JsonProperty("ResourceId")]
        internal string ResourceId { get; set; } = string.Empty;
        [JsonProperty("LoggedOutAt")]
        internal string LoggedOutAt { get; set; } = string.Empty;

        #endregion

        public virtual bool MapFromModel(object modelObject)
        {
            if (modelObject is ResourceLoggedOutOfflineReport report)
            {
                ResourceId = report.ResourceId;
                // The logout time is sent as an ISO 8601 string made by DateTimeHandler, and its
                // counterpart parses it back in MapToModel.
                LoggedOutAt = DateTimeHandler.GetISO8601UTCString(report.LoggedOutAt);
                return true;
            }
            return false;
        }

        public virtual bool MapToModel(object modelObject)
        {
            if (modelObject is ResourceLoggedOutOfflineReport report)
            {
                // Overwrites only ResourceId and LoggedOutAt on the report.
                report.ResourceId = ResourceId;
                report.LoggedOutAt = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(LoggedOutAt);
                return true;
            }
            return false;
        }
    }
}
