/*
 * Carries the seeds of an UploadSeedsLockReport as one Seeds string, copied as is to and from the
 * model. It has no shared report fields, since it does not derive from JsonLockReportRequest.
 * Either method returns false when given any other object type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonUploadSeedsRequest : IMappedModelObject
    {
        [JsonProperty("Seeds")]
        internal String Seeds { get; set; } = String.Empty;

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is UploadSeedsLockReport request)
            {
                Seeds = request.Seeds;
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is UploadSeedsLockReport request)
            {
                request.Seeds = Seeds;
                return true;
            }

            return false;
        }
    }
}
