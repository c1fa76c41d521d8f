/*
 * Carries the parameter data of an UploadParametersLockReport as one Parameters string, copied
 * unchanged to and from the model's ParameterData. It does not derive from JsonLockReportRequest,
 * so the JSON holds only this string. Both methods return false for any other object type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonUploadParametersRequest : IMappedModelObject
    {
        [JsonProperty("Parameters")]
        internal String Parameters { get; set; } = String.Empty;

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is UploadParametersLockReport request)
            {
                Parameters = request.ParameterData;
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is UploadParametersLockReport request)
            {
                request.ParameterData = Parameters;
                return true;
            }

            return false;
        }
    }
}
