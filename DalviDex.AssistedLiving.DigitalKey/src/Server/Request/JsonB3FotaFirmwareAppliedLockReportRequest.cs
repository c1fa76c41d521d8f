/*
 * Maps a B3FOTA firmware-applied report to and from its JSON request body. The base
 * JsonLockReportRequest maps its shared fields first. This class then copies the sync id and
 * applied status unchanged. The report's Created time travels as the ISO 8601 UTC string
 * AppliedAt. Each direction returns false if the base fails or the model is another report type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for a firmware applied through bit-by-bit firmware distribution (B3FOTA). The report's creation time is sent as the apply time.
    /// </summary>
    internal class JsonB3FotaFirmwareAppliedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("SyncId")]
        internal String SyncId { get; set; } = String.Empty;

        /// <summary>
        /// A plain integer, copied as-is in both directions with no range check.
        /// </summary>
        [JsonProperty("FirmwareAppliedStatus")]
        internal Int32 FirmwareAppliedStatus { get; set; }

        [JsonProperty("AppliedAt")]
        internal String AppliedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is B3FotaFirmwareAppliedLockReport request)
            {
                SyncId = request.SyncId;
                FirmwareAppliedStatus = request.FirmwareAppliedStatus;
                // No separate apply time exists on the report. Created is formatted into
                // AppliedAt.
                AppliedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is B3FotaFirmwareAppliedLockReport request)
            {
                request.SyncId = SyncId;
                request.FirmwareAppliedStatus = FirmwareAppliedStatus;
                // AppliedAt is parsed back into Created, so a round trip keeps the time in the
                // same UTC format.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(AppliedAt);
                return true;
            }

            return false;
        }
    }
}
