/*
 * Records one reader of a client message as a resource id. It maps to and from ClientMessageReadBy
 * after the base mapping succeeds.
 */
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonClientMessageReadBy : JsonBaseObject
    {
        #region Properties

        [JsonProperty("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;

        #endregion

        #region Override - SharedCore.Server.Json.JsonBaseObject

        public override bool MapFromModel(object modelObject)
        {
            // Base
            if (base.MapFromModel(modelObject) == false)
                return false;

            // ClientMessageReadBy
            if (modelObject is ClientMessageReadBy readBy)
            {
                // ResourceId is the only field this override copies. A false return means the base
                // mapping failed or the argument was another type.
                ResourceId = readBy.ResourceId;

                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            // Base
            if (base.MapToModel(modelObject) == false)
                return false;

            // ClientMessageReadBy
            if (modelObject is ClientMessageReadBy readBy)
            {
                // Writes the JSON reader id back onto the model, the inverse of MapFromModel.
                readBy.ResourceId = ResourceId;

                return true;
            }
            return false;
        }

        #endregion
    }
}
