/*
 * Maps one receiver of an administration message between AdministrationMessageReceiverMapping and
 * JSON, and copies only the resource id. Both directions run the base mapping first and return
 * false if it fails or the object is not a receiver mapping.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using System;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Server.Objects;


namespace DalviDex.AssistedLiving.Communication.Server.Objects
{
    internal class JsonAdministrationMessageReceiver : JsonBaseObject
    {
        #region Exposed Methods
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) { return false; }

            if (modelObject is AdministrationMessageReceiverMapping mapping)
            {
                this.ResourceId = mapping.ResourceId;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessageReceiverMapping mapping)
            {
                mapping.ResourceId = ResourceId;
                return true;
            }

            return false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// ResourceId is internal, but the JsonProperty attribute makes Json.NET read and write it
        /// like a public property.
        /// </summary>
        [JsonProperty("RecipientId")]
        internal string ResourceId { get; set; } = String.Empty;
        #endregion
    }
}
