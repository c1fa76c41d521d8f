using System;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for a report on whether the lock supports bit-by-bit firmware distribution (B3FOTA). The flag is sent under the JSON name Supported.
    /// </summary>
    internal class JsonB3FotaSupportedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("Supported")]
        internal Boolean IsB3FotaSupported { get; set; }

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is B3FotaSupportedLockReport request)
            {
                IsB3FotaSupported = request.IsB3FotaSupported;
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

            if (modelObject is B3FotaSupportedLockReport request)
            {
                request.IsB3FotaSupported = IsB3FotaSupported;
                return true;
            }

            return false;
        }
    }
}
