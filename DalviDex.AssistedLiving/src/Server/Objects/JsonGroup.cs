/*
 * Describes a group in JSON: its organization, plus lists of member ids for resources, clients,
 * locks, locations, key safes and medicine cabinets. Both mappers run the base
 * JsonIdentifiableObject mapping first, then copy only OrganizationId between this object and a
 * Group model. The id lists are serialized, but neither mapper assigns them.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonGroup : JsonIdentifiableObject
	{
        #region Properties

        [JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; } = string.Empty;

        /// <summary>
        /// Member ids are strings. Each list starts empty, so a list nobody fills serializes as an
        /// empty array rather than null.
        /// </summary>
        [JsonProperty("ResourceIds")]
        public List<string> ResourceIds { get; set; } = new List<string>();

        [JsonProperty("ClientIds")]
        public List<string> ClientIds { get; set; } = new List<string>();

        [JsonProperty("LockIds")]
        public List<string> LockIds { get; set; } = new List<string>();

        [JsonProperty("LocationIds")]
        public List<string> LocationIds { get; set; } = new List<string>();

        [JsonProperty("KeySafeIds")]
        public List<string> KeySafeIds { get; set; } = new List<string>();

        [JsonProperty("MedicineCabinetIds")]
        public List<string> MedicineCabinetIds { get; set; } = new List<string>();

        #endregion
        #region Override - SharedCore.Server.Json.JsonBaseObject

        public override bool MapFromModel(object modelObject)
        {
            // Base
            if (base.MapFromModel(modelObject) == false)
                return false;

            // Group of this Group
            if (modelObject is Group group)
            {
                // OrganizationId is the only field copied. A false return comes from a failed base
                // mapping or an argument that is not a Group.
                OrganizationId = group.OrganizationId;

                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            // Base
            if (base.MapToModel(modelObject) == false)
                return false;

            // Group of this Group
            if (modelObject is Group group)
            {
                // The inverse step, writing the JSON organization id onto the Group.
                group.OrganizationId = OrganizationId;

                return true;
            }
            return false;
        }
        #endregion
	}
}
