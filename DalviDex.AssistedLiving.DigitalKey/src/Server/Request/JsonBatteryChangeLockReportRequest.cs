/*
 * Maps a battery change report to and from its JSON request body. The base JsonLockReportRequest
 * maps its shared fields first. This class then formats the report's Created time into ChangedAt
 * as an ISO 8601 UTC string, and parses it back the same way.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for a battery change. The change time is the report's Created time.
    /// </summary>
    internal class JsonBatteryChangeLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("ChangedAt")]
        internal String ChangedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            // A base failure returns false before ChangedAt is written.
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is BatteryChangeLockReport request)
            {
                // The change time is taken from Created; the report has no separate change-time
                // field.
                ChangedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is BatteryChangeLockReport request)
            {
                // ChangedAt is parsed back into Created, the field MapFromModel reads.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(ChangedAt);
                return true;
            }

            return false;
        }
    }
}
