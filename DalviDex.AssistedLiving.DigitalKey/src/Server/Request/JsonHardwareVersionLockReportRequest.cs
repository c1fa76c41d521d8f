/*
 * Adds a HardwareVersion string to the shared lock report JSON, mapped to and from a
 * HardwareVersionLockReport. The shared fields are handled first by JsonLockReportRequest, so for
 * a LockReport that is not a HardwareVersionLockReport they are already copied when false is
 * returned.
 */
using System;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonHardwareVersionLockReportRequest:JsonLockReportRequest
    {
        /// <summary>
        /// Starts empty so that JSON built from an object whose mapping never reached this field
        /// holds an empty string rather than null.
        /// </summary>
        [JsonProperty("HardwareVersion")]
        internal String HardwareVersion { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }
            if (modelObject is HardwareVersionLockReport request)
            {
                HardwareVersion = request.HardwareVersion;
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
            if (modelObject is HardwareVersionLockReport request)
            {
                request.HardwareVersion = HardwareVersion;
                return true;
            }
            return false;
        }
    }
}
