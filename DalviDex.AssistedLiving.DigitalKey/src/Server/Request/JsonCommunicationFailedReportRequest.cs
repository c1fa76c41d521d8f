/*
 * Maps a failed lock session report to and from its JSON request body. The base
 * JsonLockReportRequest maps its shared fields first. This class then copies the major and minor
 * error codes unchanged, and carries the report's Created time as the ISO 8601 UTC string
 * FailedAt. Either direction returns false if the base fails or the model is not a
 * CommunicationFailedLockReport.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for a failed lock session: the error codes and the time of failure (the report's Created time).
    /// </summary>
    internal class JsonCommunicationFailedReportRequest : JsonLockReportRequest
    {
        /// <summary>
        /// ErrorCode and MinorErrorCode are passed through as integers. Nothing here translates
        /// them or checks their range.
        /// </summary>
        [JsonProperty("ErrorCode")]
        internal Int32 ErrorCode { get; set; }

        [JsonProperty("MinorErrorCode")]
        internal Int32 MinorErrorCode { get; set; }

        [JsonProperty("FailedAt")]
        internal String FailedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is CommunicationFailedLockReport request)
            {
                ErrorCode = request.ErrorCode;
                MinorErrorCode = request.MinorErrorCode;
                // The failure time is taken from Created; the report has no separate field for it.
                FailedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is CommunicationFailedLockReport request)
            {
                request.ErrorCode = ErrorCode;
                request.MinorErrorCode = MinorErrorCode;
                // FailedAt is parsed back into Created, the field MapFromModel reads.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(FailedAt);
                return true;
            }

            return false;
        }
    }
}
