using System;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for a report on whether the lock measures its battery with a resistor. The flag is sent under the JSON name Supported.
    /// </summary>
    internal class JsonBatteryResistorSupportedLockReportRequest : JsonLockReportRequest
    {
        [JsonProperty("Supported")]
        internal Boolean IsResistorSupported { get; set; }

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is BatteryResistorSupportedLockReport request)
            {
                IsResistorSupported = request.IsResistorSupported;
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

            if (modelObject is BatteryResistorSupportedLockReport request)
            {
                request.IsResistorSupported = IsResistorSupported;
                return true;
            }

            return false;
        }
    }
}
