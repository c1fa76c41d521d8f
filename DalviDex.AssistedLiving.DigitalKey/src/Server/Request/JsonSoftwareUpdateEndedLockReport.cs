/*
 * Adds an EndedAt time to the shared lock report fields for a SoftwareUpdateEndedLockReport. The
 * value is taken from, and written back to, the model's Created DateTime through DateTimeHandler's
 * ISO 8601 UTC helpers. Both methods defer to JsonLockReportRequest first and return false when it
 * does, or when the model is of another type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonSoftwareUpdateEndedLockReport : JsonLockReportRequest
    {
        [JsonProperty("EndedAt")]
        internal String EndedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is SoftwareUpdateEndedLockReport request)
            {
                // EndedAt stays empty if this line is not reached.
                EndedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is SoftwareUpdateEndedLockReport request)
            {
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(EndedAt);
                return true;
            }
            return false;
        }
    }
}
