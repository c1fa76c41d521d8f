/*
 * Maps a resource task category's name between model and JSON. The base class maps its own part
 * first, and either a base failure or an object that is not a ResourceTaskCategory returns false
 * without writing the name.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
	internal class JsonResourceTaskCategory : JsonIdentifiableObject
	{
		[JsonProperty("Name")]
		internal string Name { get; set; } = string.Empty;

		public override bool MapFromModel(object modelObject)
		{
			if (!base.MapFromModel(modelObject))
			{
				return false;
			}

			if (modelObject is ResourceTaskCategory model)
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

			if (modelObject is ResourceTaskCategory model)
			{
				model.Name = Name;
				return true;
			}

			return false;
		}
	}
}
