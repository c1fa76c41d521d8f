/*
 * Maps a specified time category between model and JSON, sending its type and duration precision
 * as enum integers, once the base class has mapped its part.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
	internal class JsonSpecifiedTimeCategory : JsonIdentifiableObject
	{
		[JsonProperty("Name")]
		internal string Name { get; set; } = string.Empty;
		[JsonProperty("SortOrder")]
		internal int SortOrder { get; set; }
		[JsonProperty("SpecifiedTimeType")]
		internal int SpecifiedTimeType { get; set; }
		[JsonProperty("DurationPrecision")]
		internal int DurationPrecision { get; set; }

		public override bool MapFromModel(object modelObject)
		{
			if (!base.MapFromModel(modelObject))
			{
				return false;
			}

			if (modelObject is SpecifiedTimeCategory model)
			{
				Name = model.Name;
				SortOrder = model.SortOrder;
				// Both enums are cast to int here and cast back in MapToModel. The cast back does
				// not check the value, so an unknown number reaches the model as an unnamed enum
				// value.
				SpecifiedTimeType = (int)model.SpecifiedTimeType;
				DurationPrecision = (int)model.DurationPrecision;
				return true;
			}

			return false;
		}

		public override bool MapToModel(object modelObject)
		{
			// A false from the base mapping returns before any model field is set.
			if (!base.MapToModel(modelObject))
			{
				return false;
			}

			if (modelObject is SpecifiedTimeCategory model)
			{
				model.Name = Name;
				model.SortOrder = SortOrder;
				model.SpecifiedTimeType = (SpecifiedTimeType)SpecifiedTimeType;
				model.DurationPrecision = (DurationPrecision)DurationPrecision;
				return true;
			}

			return false;
		}
	}
}
