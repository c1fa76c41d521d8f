/*
 * Carries the lock data of an UploadLockDataLockReport as one Data string, copied unchanged to and
 * from the model's LockData. No shared report identifiers are part of this shape, and both methods
 * return false for any other object type.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonUploadLockDataRequest : IMappedModelObject
    {
        [JsonProperty("Data")]
        internal String Data { get; set; } = String.Empty;

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is UploadLockDataLockReport request)
            {
                Data = request.LockData;
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is UploadLockDataLockReport request)
            {
                request.LockData = Data;
                return true;
            }

            return false;
        }
    }
}
