/*
 * Maps the battery-powered flag of a lock to and from its JSON request body. Unlike the report
 * requests beside it, it has no base class, so only this one flag is carried and no creation time
 * is sent. Both methods return false for any model that is not an IsBatteryPoweredLockReport.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body telling whether the lock runs on battery.
    /// </summary>
    internal class JsonBatteryPoweredLockReportRequest : IMappedModelObject
    {
        [JsonProperty("IsBatteryPowered")]
        internal Boolean IsBatteryPowered { get; set; }

        /// <summary>
        /// Virtual, so a subclass can extend the mapping.
        /// </summary>
        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is IsBatteryPoweredLockReport request)
            {
                IsBatteryPowered = request.IsBatteryPowered;
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is IsBatteryPoweredLockReport request)
            {
                request.IsBatteryPowered = IsBatteryPowered;
                return true;
            }

            return false;
        }
    }
}
