/*
 * Maps a client comment's subject and body between the ClientComment model and JSON. Both mappers
 * run the base mapping first, and return false if it fails or if the object is not a
 * ClientComment.
 */
using SharedCore.Server.Json.Objects;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Server.Objects
{
    public class JsonClientComment : JsonBaseObject
    {
        #region Internal

        /// <summary>
        /// Internal and not marked JsonProperty, so Newtonsoft skips it, and the mappers never set
        /// it.
        /// </summary>
        internal string ClientId { get; set; } = string.Empty;
        [JsonProperty("Subject")]
        internal string Subject { get; set; } = string.Empty;
        [JsonProperty("Body")]
        internal string Body { get; set; } = string.Empty;

        #endregion

        #region Override - SharedCore.Server.Json.JsonBaseObject

        public override bool MapFromModel(object modelObject)
        {
            // Base
            if (base.MapFromModel(modelObject) == false)
                return false;

            // ClientComment of this ClientComment
            if (modelObject is ClientComment clientComment)
            {
                // Subject and Body are the only fields this override copies, in either direction.
                Subject = clientComment.Subject;
                Body = clientComment.Body;
                return true;
            }

            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            // Base
            if (base.MapToModel(modelObject) == false)
                return false;

            // ClientComment of this ClientComment
            if (modelObject is ClientComment clientComment)
            {
                // The inverse of MapFromModel, writing the JSON subject and body onto the model.
                clientComment.Subject = Subject;
                clientComment.Body = Body;

                return true;
            }

            return false;
        }

        #endregion
    }
}
