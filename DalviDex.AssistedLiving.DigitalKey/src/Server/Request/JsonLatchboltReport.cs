/*
 * Serializes only the Latchbolt flag of a LatchboltLockReport, with no shared report fields,
 * because it does not derive from JsonLockReportRequest. Only the model-to-JSON direction works:
 * MapFromModel returns false for other types, and MapToModel always throws NotSupportedException.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonLatchboltReport : IMappedModelObject
    {   
        [JsonProperty("Latchbolt")]
        internal Boolean Latchbolt { get; set; }
        
        public Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is LatchboltLockReport request)
            {
                Latchbolt = request.Latchbolt;
                return true;
            }
            return false;
        }
        
        public Boolean MapToModel(Object modelObject)
        {
            throw new NotSupportedException();
        }
    }
}
