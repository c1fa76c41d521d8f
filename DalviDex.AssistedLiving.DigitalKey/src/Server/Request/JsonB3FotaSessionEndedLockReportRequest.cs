/*
 * Maps the report sent when a B3FOTA distribution session ends to and from its JSON request body.
 * The base JsonLockReportRequest maps its shared fields first. This class then copies the sync id,
 * firmware length, offset and distribution status field by field. The report's Created time is
 * carried as the ISO 8601 UTC string EndedAt. A base failure or a different report type returns
 * false.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for the end of a bit-by-bit firmware distribution (B3FOTA) session. The report's creation time is sent as the end time.
    /// </summary>
    internal class JsonB3FotaSessionEndedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("SyncId")]
        internal String SyncId { get; set; } = String.Empty;

        /// <summary>
        /// FirmwareLength and FirmwareOffset are copied unchanged. Nothing checks that the offset
        /// stays within the length, so an offset of 900 with a length of 500 passes through as
        /// given.
        /// </summary>
        [JsonProperty("FirmwareLength")]
        internal Int32 FirmwareLength { get; set; }

        [JsonProperty("FirmwareOffset")]
        internal Int32 FirmwareOffset { get; set; }

        /// <summary>
        /// An integer status, passed through without interpretation.
        /// </summary>
        [JsonProperty("FirmwareDistributionStatus")]
        internal Int32 FirmwareDistributionStatus { get; set; }

        [JsonProperty("EndedAt")]
        internal String EndedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is B3FotaSessionEndedLockReport request)
            {
                SyncId = request.SyncId;
                FirmwareLength = request.FirmwareLength;
                FirmwareOffset = request.FirmwareOffset;
                FirmwareDistributionStatus = request.FirmwareDistributionStatus;
                // The end time is not a field of its own on the report. Created is formatted into
                // EndedAt.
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

            if (modelObject is B3FotaSessionEndedLockReport request)
            {
                request.SyncId = SyncId;
                request.FirmwareLength = FirmwareLength;
                request.FirmwareOffset = FirmwareOffset;
                request.FirmwareDistributionStatus = FirmwareDistributionStatus;
                // EndedAt is parsed back into Created, the field MapFromModel reads.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(EndedAt);
                return true;
            }

            return false;
        }
    }
}
