/*
 * Carries an access item between its model and JSON form: Index and Content are copied from and to
 * an AccessItem only after JsonBaseObject's own mapping succeeds. Either direction returns false
 * without copying Index or Content when the base mapping fails or the object is not an AccessItem.
 */
using System;
using Newtonsoft.Json;
using SharedCore.Server.Json.Objects;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    internal class JsonAccessItem:JsonBaseObject
    {
        /// <summary>
        /// Serialized under the name Index, but filled from and written back to the model's
        /// AccessItemIndex.
        /// </summary>
        [JsonProperty("Index")]
        internal Int32 Index { get; set; }

        [JsonProperty("Content")]
        internal String Content { get; set; } = String.Empty;

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is AccessItem item)
            {
                Index = item.AccessItemIndex;
                Content = item.Content;
                return true;
            }

            return false;
        }

        public override Boolean MapToModel(Object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }
            
            if (modelObject is AccessItem item)
            {
                item.AccessItemIndex = Index;
                item.Content = Content;
                return true;
            }

            return false;
        }
    }
}
