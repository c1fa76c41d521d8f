/*
 * Holds an administration message's signer details as a nested JSON object. It maps the signer's
 * name, role type name and organization name to and from the same AdministrationMessage model that
 * JsonAdministrationMessage maps, so one model's fields are split across two JSON objects. Each
 * method runs the base mapping first and returns false if it fails or the object is not a message.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using System;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.Communication.Server.Objects
{
    internal class JsonAdministrationMessageSignature : JsonBaseObject
    {
        #region Exposed Methods
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessage message)
            {
                this.ResourceName = message.ResourceName;
                this.RoleTypeName = message.RoleTypeName;
                this.OrganizationName = message.OrganizationName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites all three signer fields on the model. A signature missing from the JSON
        /// leaves the initial empty strings, which then replace any existing values.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessage message)
            {
                message.ResourceName = this.ResourceName;
                message.RoleTypeName = this.RoleTypeName;
                message.OrganizationName = this.OrganizationName;
                return true;
            }
            return false;
        }
        #endregion

        #region Properties
        [JsonProperty("SignedName")]
        public string ResourceName { get; set; } = String.Empty;

        [JsonProperty("RoleTypeName")]
        public string RoleTypeName { get; set; } = String.Empty;

        [JsonProperty("OrganizationName")]
        public string OrganizationName { get; set; } = String.Empty;
        #endregion
    }
}
