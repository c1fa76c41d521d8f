/*
 * Maps an arrived report to and from its JSON request body. The base JsonLockReportRequest maps
 * its shared fields first. This class then converts the report's Created time to and from an ISO
 * 8601 UTC string.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for an arrived event. The event time is the report's Created time.
    /// </summary>
    internal class JsonArrivedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("ArrivedAt")]
        internal String ArrivedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            // If the base mapping fails, this returns false before ArrivedAt is set.
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // A model that passes the base mapping but is not an ArrivedLockReport still makes
            // this return false.
            if (modelObject is ArrivedLockReport request)
            {
                ArrivedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is ArrivedLockReport request)
            {
                // The arrival time is parsed back into Created, the same field MapFromModel reads.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(ArrivedAt);
                return true;
            }

            return false;
        }
    }
}
