/*
 * Adds a flag telling whether a lock supports measuring energy cost to the shared lock report
 * fields, mapped to and from a MeasuringEnergyCostSupportedLockReport. JsonLockReportRequest
 * handles the shared fields first. Either method returns false if that step fails or the type does
 * not match.
 */
using System;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonMeasuringEnergyCostSupportedLockReportRequest : JsonLockReportRequest
    {
        /// <summary>
        /// Serialized under the shorter name Supported, not under the property name.
        /// </summary>
        [JsonProperty("Supported")]
        internal Boolean IsMeasuringEnergyCostSupported { get; set; }


        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is MeasuringEnergyCostSupportedLockReport request)
            {
                IsMeasuringEnergyCostSupported = request.IsMeasuringEnergyCostSupported;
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

            if (modelObject is MeasuringEnergyCostSupportedLockReport request)
            {
                request.IsMeasuringEnergyCostSupported = IsMeasuringEnergyCostSupported;
                return true;
            }

            return false;
        }
    }
}
