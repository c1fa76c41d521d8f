/*
 * Carries an offline passthru's content between JSON and the OfflinePassthru model. Both
 * directions map the JsonIdentifiableObject base part first and return false if that fails or if
 * the object is not an OfflinePassthru. Mapping into the model also resets its LockId and ObjectId
 * to empty strings.
 */
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class JsonOfflinePassthru : JsonIdentifiableObject
    {
        #region JsonProperties

        /// <summary>
        /// The content is copied as an opaque string in both directions and is not parsed here.
        /// </summary>
        [JsonProperty("Content")]
        internal string Content { get; set; } = string.Empty;

        #endregion JsonProperties

        #region Mapping

        /// <summary>
        /// Mapping from Model to jSON
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Only Content is read from the model; the model's LockId and ObjectId are not written
            // to the JSON.
            if (modelObject is OfflinePassthru offlinePassThru)
            {
                Content = offlinePassThru.Content;
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is OfflinePassthru offlinePassThru)
            {
                offlinePassThru.Content = Content;
                // Both ids are always reset to empty strings and are not carried in this JSON.
                // Anything the model held in them before this call is lost, so a caller that needs
                // them must set them after mapping.
                offlinePassThru.LockId = string.Empty;
                offlinePassThru.ObjectId = string.Empty;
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
