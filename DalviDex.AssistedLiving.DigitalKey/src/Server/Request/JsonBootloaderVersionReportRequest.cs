/*
 * Maps a lock's bootloader version to and from a JSON body of three text fields. The numeric
 * Major, Minor and Revision are written as decimal strings and parsed back into integers. It has
 * no base class, so no shared report fields or creation time are sent.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for the bootloader version of a lock, sent like the software version.
    /// </summary>
    internal class JsonBootloaderVersionReportRequest : IMappedModelObject
    {
        [JsonProperty("Major")]
        internal String Major { get; set; } = String.Empty;

        [JsonProperty("Minor")]
        internal String Minor { get; set; } = String.Empty;

        [JsonProperty("Revision")]
        internal String Revision { get; set; } = String.Empty;

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is BootloaderVersionLockReport request)
            {
                // For example, a version 2.10.3 is sent as "2", "10" and "3".
                Major = request.Major.ToString();
                Minor = request.Minor.ToString();
                Revision = request.Revision.ToString();
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is BootloaderVersionLockReport request)
            {
                // Int32.Parse throws on text that is not an integer, so a bad field ends the
                // mapping with an exception rather than a false return. Fields parsed before it
                // stay set: with Major "2" and Minor "x", request.Major becomes 2 before the
                // exception.
                request.Major = Int32.Parse(Major);
                request.Minor = Int32.Parse(Minor);
                request.Revision = Int32.Parse(Revision);
                return true;
            }

            return false;
        }
    }
}
