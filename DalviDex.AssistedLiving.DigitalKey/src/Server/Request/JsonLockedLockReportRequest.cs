/*
 * Adds the time a lock was locked to the shared lock report fields. The model's Created DateTime
 * travels as text under LockedAt: it is written with DateTimeHandler.GetISO8601UTCString and read
 * back with GetUTCDateTimeFromISO8601UTCString. The shared fields map first, and a false from the
 * base returns before LockedAt is touched.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonLockedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("LockedAt")]
        internal String LockedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is LockedLockReport request)
            {
                LockedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            // Reached only after the base has copied the shared identifiers into the model.
            if (modelObject is LockedLockReport request)
            {
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(LockedAt);
                return true;
            }

            return false;
        }
    }
}
