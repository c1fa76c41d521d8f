/*
 * Adds a WentAt time to the shared lock report fields for a WentLockReport. WentAt holds the
 * model's Created DateTime as text from DateTimeHandler.GetISO8601UTCString and is read back with
 * GetUTCDateTimeFromISO8601UTCString. JsonLockReportRequest maps first in both directions; if it
 * returns false, or the model is of another type, the method returns false without touching WentAt
 * or Created.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonWentLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("WentAt")]
        internal String WentAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is WentLockReport request)
            {
                WentAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is WentLockReport request)
            {
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(WentAt);
                return true;
            }

            return false;
        }
    }
}
