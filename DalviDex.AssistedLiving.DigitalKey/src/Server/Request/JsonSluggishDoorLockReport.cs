/*
 * Sends the SluggishDoor flag together with the shared lock report fields for a
 * SluggishDoorLockReport. Only the model-to-JSON direction is supported: MapToModel throws
 * NotSupportedException.
 */
using System;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonSluggishDoorLockReport : JsonLockReportRequest
    {
        [JsonProperty("SluggishDoor")]
        internal Boolean SluggishDoor { get; set; }
        
        /// <summary>
        /// Copies the shared report fields and the SluggishDoor flag. Returns false for any other type.
        /// </summary>
        public override Boolean MapFromModel(Object modelObject)
        {
            // Here the type is checked before the base call, so any other object returns false
            // with nothing copied.
            if (modelObject is SluggishDoorLockReport request)
            {
                base.MapFromModel(modelObject);
                SluggishDoor = request.SluggishDoor;
                return true;
            }
            return false;
        }

        public override Boolean MapToModel(Object modelObject)
        {
            throw new NotSupportedException();
        }
    }
}
