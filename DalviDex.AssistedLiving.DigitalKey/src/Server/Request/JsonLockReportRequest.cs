/*
 * Base JSON shape for lock reports, holding the organization, resource, device and location
 * identifiers plus a list of client ids. Derived request classes call these virtual methods first
 * and add their own fields only when they return true, so a change here affects every report built
 * on this class. Mapping works in either direction only on a LockReport and returns false for any
 * other object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonLockReportRequest : IMappedModelObject
    {   
        /// <summary>
        /// These internal properties are still serialized, because Newtonsoft.Json includes
        /// non-public members marked with JsonProperty.
        /// </summary>
        [JsonProperty("OrganizationId")]
        internal String OrganizationId { get; set; } = String.Empty;
        
        [JsonProperty("ResourceId")]
        internal String ResourceId { get; set; } = String.Empty;
        
        /// <summary>
        /// The JSON name is DeviceId, while both this property and the model call it MobilePhoneId.
        /// </summary>
        [JsonProperty("DeviceId")]
        internal String MobilePhoneId { get; set; } = String.Empty;

        [JsonProperty("LocationId")]
        internal String LocationId { get; set; } = String.Empty;
        
        [JsonProperty("ClientIds")] 
        internal List<String> ClientIds { get; set; } = new List<String>();

        public virtual Boolean MapFromModel(Object modelObject)
        {
            if (modelObject is LockReport request)
            {
                OrganizationId = request.OrganizationId;
                ResourceId = request.ResourceId;
                MobilePhoneId = request.MobilePhoneId;
                LocationId = request.LocationId;
                return true;
            }

            return false;
        }

        public virtual Boolean MapToModel(Object modelObject)
        {
            if (modelObject is LockReport request)
            {
                request.OrganizationId = OrganizationId;
                request.ResourceId = ResourceId;
                request.MobilePhoneId = MobilePhoneId;
                request.LocationId = LocationId;
                return true;
            }

            return false;
        }
    }
}
