/*
 * Maps one read-by entry between AdministrationMessageReadByMapping and JSON, and copies only
 * ResourceId, which travels as RecipientId. Both directions run the base mapping first and return
 * false if it fails or the object is of another type.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using System;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Communication.Server.Objects
{
    internal class JsonAdministrationMessageReadBy : JsonBaseObject
    {
        #region Exposed Methods
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessageReadByMapping mapping)
            {
                this.ResourceId = mapping.ResourceId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessageReadByMapping mapping)
            {
                mapping.ResourceId = ResourceId;
                return true;
            }
            return false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The receiver entry and the read-by request use the same RecipientId key for their
        /// resource id.
        /// </summary>
        [JsonProperty("RecipientId")]
        public string ResourceId { get; set; } = String.Empty;
        #endregion
    }
}
