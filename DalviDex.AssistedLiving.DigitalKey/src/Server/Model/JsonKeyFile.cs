/*
 * Carries a key file's content and version between JSON and the KeyFile model. Each direction maps
 * the JsonIdentifiableObject base part first and returns false if that fails or if the object is
 * not a KeyFile. Content is copied as an opaque string in both directions, with no decoding.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;
using System;
using System.Linq;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Server.Objects;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class JsonKeyFile : JsonIdentifiableObject
    {
        #region JsonProperties

        [JsonProperty("Content")]
        internal string Content { get; set; } = string.Empty;

        /// <summary>
        /// Version is a plain int; with no initializer it is 0 when the JSON leaves it out.
        /// </summary>
        [JsonProperty("Version")]
        internal int Version { get; set; }

        #endregion JsonProperties

        #region Mapping

        /// <summary>
        /// Mapping from model to JSON
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            // Version and Content are copied only after the base mapping has succeeded, so a
            // failed base mapping leaves them at their earlier values.
            if (modelObject is KeyFile keyFile)
            {
                Version = keyFile.Version;
                Content = keyFile.Content;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mapping from JSON to model
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            // The model receives exactly the deserialized values; an absent "Content" arrives as
            // the empty-string default.
            if (modelObject is KeyFile keyFile)
            {
                keyFile.Version = Version;
                keyFile.Content = Content;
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
