/*
 * Carries a medicine cabinet's description between JSON and the MedicineCabinet model. Both
 * directions map the JsonIdentifiableObject base part first and return false if that fails or if
 * the object is not a MedicineCabinet. Mapping into the model also copies the description into
 * Fullname.
 */
using SharedCore.Helpers;
using SharedCore.Server.Json.Objects;
using System.Linq;
using Newtonsoft.Json;

using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonMedicineCabinet : JsonIdentifiableObject
    {
        #region JsonProperties
        /// <summary>
        /// Apart from what the base class maps, this description is the only cabinet data that
        /// travels in the JSON.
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

            // Only Description goes into the JSON; the model's Fullname is not written to it.
            if (modelObject is MedicineCabinet MedicineCabinet)
            {
                Description = MedicineCabinet.Description;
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

            if (modelObject is MedicineCabinet medicineCabinet)
            {
                medicineCabinet.Description = Description;
                // Fullname mirrors Description, so a cabinet with an empty description gets an
                // empty Fullname as well.
                medicineCabinet.Fullname = Description;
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
