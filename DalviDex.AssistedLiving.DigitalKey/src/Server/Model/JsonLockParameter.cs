/*
 * Maps one lock parameter, made of a key, a value, options and a position, between JSON and the
 * LockParameter model. It implements IMappedModelObject directly, so no base mapping runs first,
 * and a non-LockParameter object makes either method return false. The numeric value is sent as
 * text and read back from text, and the text "true" is also accepted as 1.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class JsonLockParameter : IMappedModelObject
    {
        #region JsonProperties
        [JsonProperty("Key")]
        internal string Key { get; set; } = string.Empty;

        /// <summary>
        /// The value is kept as text in JSON even though the model holds a short; MapToModel parses
        /// it back.
        /// </summary>
        [JsonProperty("Value")]
        internal string Value { get; set; } = string.Empty;

        [JsonProperty("Options")]
        internal int Options { get; set; }

        [JsonProperty("Position")]
        internal int Position { get; set; }
        #endregion JsonProperties

        #region Mapping

        /// <summary>
        /// Mapping from model to jSON
        /// </summary>
        /// <param name="modelObject">Model object</param>
        /// <returns>True on success</returns>
        public virtual bool MapFromModel(object modelObject)
        {
            if (modelObject is LockParameter lockParameter)
            {
                Key = lockParameter.Key;
                // The model value is formatted through interpolation, so 5 becomes "5".
                Value = $"{lockParameter.Value}";
                Options = lockParameter.Options;
                Position = lockParameter.Position;
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual bool MapToModel(object modelObject)
        {
            if (modelObject is LockParameter lockParameter)
            {
                lockParameter.Key = Key;
                lockParameter.Options = Options;
                lockParameter.Position = Position;
                // "true" in any letter case gives 1, text that parses as a short gives that
                // number, and anything else gives 0. For example, "TRUE" gives 1, "42" gives 42,
                // "false" gives 0, and "40000" gives 0 because it is outside the short range.
                lockParameter.Value = Value.Equals("true", StringComparison.CurrentCultureIgnoreCase) ? (short)1 : short.TryParse(Value, out var tempValue) ? tempValue : (short)0;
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
