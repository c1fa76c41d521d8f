/*
 * Adds a UsedAt timestamp to the shared lock report fields for a PassthruUsedLockReport, carrying
 * the model's Created DateTime as DateTimeHandler text. Both directions run the base mapping
 * first. They return false without touching UsedAt if that mapping fails or the model is of
 * another type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonPassthruUsedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("UsedAt")]
        internal String UsedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is PassthruUsedLockReport request)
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

            if (modelObject is PassthruUsedLockReport request)
            {
                // Overwrites Created on the model with the value parsed from UsedAt.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(UsedAt);
                return true;
            }

            return false;
        }
    }
}
