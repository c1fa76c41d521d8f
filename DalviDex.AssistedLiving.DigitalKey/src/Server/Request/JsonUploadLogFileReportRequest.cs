/*
 * Carries the log file of an UploadLogFileLockReport as a LogFile string in JSON, copied unchanged
 * in each direction. It stands apart from JsonLockReportRequest, so no organization, resource,
 * device or location ids go with it. An object of another type makes either method return false.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonUploadLogFileReportRequest : IMappedModelObject
    {
        [JsonProperty("LogFile")]
        internal String LogFile { get; set; } = String.Empty;

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is UploadLogFileLockReport request)
            {
                LogFile = request.LogFile;
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is UploadLogFileLockReport request)
            {
                request.LogFile = LogFile;
                return true;
            }

            return false;
        }
    }
}
