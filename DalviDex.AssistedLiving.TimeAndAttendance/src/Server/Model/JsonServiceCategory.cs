/*
 * Maps a service category's name between model and JSON. The base mapping runs first, and a base
 * failure or an object that is not a ServiceCategory returns false with the name untouched.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
	internal class JsonServiceCategory : JsonIdentifiableObject
	{
		[JsonProperty("Name")]
		internal string Name { get; set; } = string.Empty;

		public override bool MapFromModel(object modelObject)
		{
			if (!base.MapFromModel(modelObject))
			{
				return false;
			}

			if (modelObject is ServiceCategory model)
			{
				Name = model.Name;
				return true;
			}

			return false;
		}

		public override bool MapToModel(object modelObject)
		{
			if (!base.MapToModel(modelObject))
			{
				return false;
			}

			if (modelObject is ServiceCategory model)
			{
				model.Name = Name;
				return true;
			}

			return false;
		}
	}
}
