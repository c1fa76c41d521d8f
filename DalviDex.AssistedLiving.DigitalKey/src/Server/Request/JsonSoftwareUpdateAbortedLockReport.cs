/*
 * Adds an AbortedAt time to the shared lock report fields for a SoftwareUpdateAbortedLockReport.
 * AbortedAt holds the model's Created DateTime as text from DateTimeHandler.GetISO8601UTCString
 * and is read back with GetUTCDateTimeFromISO8601UTCString. The base mapping runs first in both
 * directions, and the method returns false if that mapping fails or the model is of another type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonSoftwareUpdateAbortedLockReport : JsonLockReportRequest
    {
        [JsonProperty("AbortedAt")]
        internal String AbortedAt { get; set; } = String.Empty;
        
        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is SoftwareUpdateAbortedLockReport request)
            {
                AbortedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is SoftwareUpdateAbortedLockReport request)
            {
                // Beyond the shared fields, Created is the only model value written.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(AbortedAt);
                return true;
            }
            return false;
        }
    }
}
