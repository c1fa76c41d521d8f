/*
 * Maps the three numeric parts of a SoftwareVersionLockReport to JSON as strings named Major,
 * Minor and Revision, and parses them back. It stands alone rather than deriving from
 * JsonLockReportRequest, so no shared report fields are sent with it.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonLockSoftWareReportRequest : IMappedModelObject
    {
        [JsonProperty("Major")]
        internal String Major { get; set; } = String.Empty;

        [JsonProperty("Minor")]
        internal String Minor { get; set; } = String.Empty;

        [JsonProperty("Revision")]
        internal String Revision { get; set; } = String.Empty;

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is SoftwareVersionLockReport request)
            {
                // ToString gives the decimal text of each part; for example, 3 becomes "3".
                Major = request.SoftwareVersionMajor.ToString() ?? "";
                Minor = request.SoftwareVersionMinor.ToString() ?? "";
                Revision = request.SoftwareVersionRevision.ToString() ?? "";
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is SoftwareVersionLockReport request)
            {
                // Int32.Parse throws FormatException for text that is not an integer and
                // OverflowException for values outside the Int32 range. A bad field therefore
                // stops the mapping partway, with the earlier parts already set on the model.
                request.SoftwareVersionMajor = Int32.Parse(Major);
                request.SoftwareVersionMinor = Int32.Parse(Minor);
                request.SoftwareVersionRevision = Int32.Parse(Revision);
                return true;
            }

            return false;
        }
    }
}
