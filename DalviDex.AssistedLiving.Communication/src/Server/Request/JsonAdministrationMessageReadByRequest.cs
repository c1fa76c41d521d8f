/*
 * Serializes a read report for an administration message. MapFromModel copies the reporting
 * resource's id from an AdministrationMessageReadByReport into RecipientId, and MapToModel copies
 * it back. Each method runs the base mapping first and returns false if it fails or the object is
 * not such a report.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using System;
using DalviDex.AssistedLiving.Communication.Model.Reports;

namespace DalviDex.AssistedLiving.Communication.Server.Request
{
    internal class JsonAdministrationMessageReadByRequest : JsonBaseObject
    {
        #region Exposed Methods
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessageReadByReport req)
            {
                this.ResourceId = req.ResourceId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) { return false; }
            if (modelObject is AdministrationMessageReadByReport req)
            {
                req.ResourceId = ResourceId;
                return true;
            }
            return false;
        }
        #endregion

        #region Properties
        [JsonProperty("RecipientId")]
        public string ResourceId { get; set; } = String.Empty;
        #endregion
    }
}
