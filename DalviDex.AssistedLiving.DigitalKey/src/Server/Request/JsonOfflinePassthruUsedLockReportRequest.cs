/*
 * Adds a UsedAt timestamp to the shared lock report fields for an OfflinePassthruUsedLockReport.
 * UsedAt is the model's Created DateTime, turned into text by DateTimeHandler.GetISO8601UTCString
 * and turned back by GetUTCDateTimeFromISO8601UTCString. The shared fields map first; if that
 * fails, UsedAt is left alone and false is returned.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonOfflinePassthruUsedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("UsedAt")]
        internal String UsedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // The JSON shape is the same as JsonPassthruUsedLockReportRequest; only the model type
            // checked here tells the two apart.
            if (modelObject is OfflinePassthruUsedLockReport request)
            {
                UsedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
                return true;
            }

            return false;
        }

        public override Boolean MapToModel(Object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is OfflinePassthruUsedLockReport request)
            {
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(UsedAt);
                return true;
            }

            return false;
        }
    }
}
