/*
 * Carries the counters data of an UploadCountersLockReport as a single Counters string in JSON,
 * copied unchanged in both directions. It does not derive from JsonLockReportRequest, so no shared
 * identifiers are included. Either method returns false when the object is of another type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonUploadCountersRequest : IMappedModelObject
    {
        [JsonProperty("Counters")]
        internal String Counters { get; set; } = String.Empty;

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is UploadCountersLockReport request)
            {
                Counters = request.CountersData;
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is UploadCountersLockReport request)
            {
                request.CountersData = Counters;
                return true;
            }

            return false;
        }
    }
}
