/*
 * Maps a blacklist installed-version report to and from its JSON request body.
 * JsonBlacklistAlreadyUpdatedRequest reuses this body unchanged. The base JsonLockReportRequest
 * maps its shared fields first. This class then copies the installed version and carries the
 * report's Created time as the ISO 8601 UTC string UpdatedAt. A base failure, or a model other
 * than LockBlacklistInstalledVersionLockReport, returns false.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for a blacklist the lock was updated with. The report's creation time is sent as the update time.
    /// </summary>
    internal class JsonBlacklistReportUpdateRequest : JsonLockReportRequest
    {
        /// <summary>
        /// A 64-bit integer, copied without change or range check.
        /// </summary>
        [JsonProperty("InstalledVersion")]
        internal Int64 InstalledVersion { get; set; }

        [JsonProperty("UpdatedAt")]
        internal String UpdatedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is LockBlacklistInstalledVersionLockReport request)
            {
                InstalledVersion = request.InstalledVersion;
                // The update time is taken from Created; for an already-updated blacklist, that is
                // the time of the report.
                UpdatedAt = DateTimeHandler.GetISO8601UTCString(request.Created);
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

            if (modelObject is LockBlacklistInstalledVersionLockReport request)
            {
                request.InstalledVersion = InstalledVersion;
                // UpdatedAt is parsed back into Created.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(UpdatedAt);
                return true;
            }

            return false;
        }
    }
}
