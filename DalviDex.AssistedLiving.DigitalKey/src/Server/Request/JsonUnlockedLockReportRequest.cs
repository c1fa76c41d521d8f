/*
 * Adds an UnlockedAt time to the shared lock report fields for an UnlockedLockReport, carrying the
 * model's Created DateTime as DateTimeHandler ISO 8601 UTC text. The shared fields map first. If
 * that mapping returns false, or the model is of another type, either method returns false without
 * touching UnlockedAt or Created.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonUnlockedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("UnlockedAt")]
        internal String UnlockedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is UnlockedLockReport request)
            {
                // The JSON name UnlockedAt differs from the model's Created, though both hold the
                // same value.
                UnlockedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is UnlockedLockReport request)
            {
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(UnlockedAt);
                return true;
            }

            return false;
        }
    }
}
