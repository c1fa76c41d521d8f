/*
 * Carries a key file version report, which adds InstalledVersion and a timestamp to the shared
 * lock report fields. The model keeps the time as a DateTime in Created, while the JSON carries it
 * as text under UpdatedAt. DateTimeHandler converts the value in each direction.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonKeyFileVersionReportRequest:JsonLockReportRequest
    {
        [JsonProperty("InstalledVersion")]
        internal Int32 InstalledVersion { get; set; }

        [JsonProperty("UpdatedAt")]
        internal String UpdatedAt { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is KeyFileVersionLockReport request)
            {
                InstalledVersion = request.InstalledVersion;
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

            if (modelObject is KeyFileVersionLockReport request)
            {
                request.InstalledVersion = InstalledVersion;
                // Reads UpdatedAt back into Created, the field that MapFromModel wrote it from, so
                // the two methods pair up in a round trip.
                request.Created = DateTimeHandler.GetUTCDateTimeFromISO8601UTCString(UpdatedAt);
                return true;
            }
            return false;
        }
    }
}
