/*
 * Maps a firmware transfer progress report to and from its JSON request body. The base
 * JsonLockReportRequest maps its shared fields first. This class then copies the file identifier,
 * size and bytes transferred. It turns the FirmwareTransferStatus enum into its integer and back,
 * and carries the report's Created time as the ISO 8601 UTC string ReportedAt. A base failure or
 * another report type returns false.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for the progress of a firmware transfer to the lock. The report's creation time is sent as the report time.
    /// </summary>
    internal class JsonFirmwareTransferLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("FileIdentifier")]
        internal String FileIdentifier { get; set; } = String.Empty;

        [JsonProperty("FileSize")]
        internal Int32 FileSize { get; set; }

        /// <summary>
        /// Copied as given. Nothing checks it against FileSize, so 600 transferred of a 500-byte
        /// file passes through unchanged.
        /// </summary>
        [JsonProperty("BytesTransfered")]
        internal Int32 BytesTransfered { get; set; }

        /// <summary>
        /// The FirmwareTransferStatus value as its underlying integer.
        /// </summary>
        [JsonProperty("Status")]
        internal Int32 Status { get; set; }

        [JsonProperty("ReportedAt")]
        internal String ReportedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is FirmwareTransferLockReport request)
            {
                FileIdentifier = request.FileIdentifier;
                FileSize = request.FileSize;
                BytesTransfered = request.BytesTransfered;
                // The enum is sent as a number, not its name, so renaming a member does not change
                // the JSON. Renumbering a member does.
                Status = (Int32)request.Status;
                ReportedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is FirmwareTransferLockReport request)
            {
                request.FileIdentifier = FileIdentifier;
                request.FileSize = FileSize;
                request.BytesTransfered = BytesTransfered;
                // A C# enum cast does not validate: a Status of 99 with no matching member becomes
                // (FirmwareTransferStatus)99 without error.
                request.Status = (FirmwareTransferStatus)Status;
                // ReportedAt is parsed back into Created, the field MapFromModel reads.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(ReportedAt);
                return true;
            }

            return false;
        }
    }
}
