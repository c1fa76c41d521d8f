/*
 * Adds a StartedAt time to the shared lock report fields for a SoftwareUpdateStartedLockReport.
 * The value is the model's Created DateTime, written as text by
 * DateTimeHandler.GetISO8601UTCString and parsed back with GetUTCDateTimeFromISO8601UTCString.
 * Apart from the JSON name, this follows the same pattern as the Ended and Aborted report classes.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonSoftwareUpdateStartedLockReport : JsonLockReportRequest
    {
        [JsonProperty("StartedAt")]
        internal String StartedAt { get; set; } = String.Empty;

        /// <summary>
        /// Returns false after the shared fields are set if the object is a LockReport of another
        /// kind.
        /// </summary>
        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is SoftwareUpdateStartedLockReport request)
            {
                StartedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is SoftwareUpdateStartedLockReport request)
            {
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(StartedAt);
                return true;
            }
            return false;
        }
    }
}
