/*
 * Carries a lock location between JSON and the Location model: where the lock sits, a description,
 * an address, a zip code and a city. Both directions map the JsonIdentifiableObject base part
 * first and fail on a base failure or on a non-Location object. Mapping into the model also builds
 * the model's Fullname from the placement and the address.
 */
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonLocation : JsonIdentifiableObject
    {

        #region JsonProperties

        /// <summary>
        /// All five location strings default to empty, so a field missing from the JSON reaches the
        /// model as "" rather than null.
        /// </summary>
        [JsonProperty("LockPlacement")]
        internal string LockPlacement { get; set; } = string.Empty;

        [JsonProperty("Description")]
        internal string Description { get; set; } = string.Empty;

        [JsonProperty("Address")]
        internal string Address { get; set; } = string.Empty;

        [JsonProperty("ZipCode")]
        internal string ZipCode { get; set; } = string.Empty;

        [JsonProperty("City")]
        internal string City { get; set; } = string.Empty;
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

            // Fullname is not read here, because MapToModel rebuilds it from the other fields.
            if (modelObject is Location Location)
            {
                LockPlacement = Location.LockPlacement;
                Description = Location.Description;
                Address = Location.Address;
                ZipCode = Location.ZipCode;
                City = Location.City;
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

            if (modelObject is Location location)
            {
                location.LockPlacement = LockPlacement;
                location.Description = Description;
                location.Address = Address;
                location.ZipCode = ZipCode;
                location.City = City;
                // For example, LockPlacement "Entrance" with Address "B12" gives "Entrance (B12)";
                // an empty Address gives "Entrance ()".
                location.Fullname = $"{LockPlacement} ({Address})";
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
