/*
 * Carries a key safe's description between JSON and the KeySafe model. Both directions run the
 * JsonIdentifiableObject base mapping first and return false if that fails or the object is not a
 * KeySafe. When mapping into the model, the description also becomes the model's Fullname.
 */
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonKeySafe : JsonIdentifiableObject
    {

        #region JsonProperties

        /// <summary>
        /// This is the only field of the key safe that the JSON carries beyond what the base class
        /// maps.
        /// </summary>
        [JsonProperty("Description")]
        internal string Description { get; set; } = string.Empty;
        #endregion JsonProperties

        #region Mapping

        /// <summary>
        /// Mapping from model to jSON
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Only Description is read from the model; Fullname is not sent back to JSON.
            if (modelObject is KeySafe KeySafe)
            {
                Description = KeySafe.Description;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// mapping from jSON to model
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is KeySafe key)
            {
                key.Description = Description;
                // Fullname is derived from Description, so a key safe with an empty description
                // also gets an empty Fullname.
                key.Fullname = Description;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Mapping
    }
}
