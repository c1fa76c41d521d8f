/*
 * Maps a resource task's name, sort order, selectability and optional category id between the
 * model and JSON, once the base class has mapped its part.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
	internal class JsonResourceTask : JsonIdentifiableObject
	{
		[JsonProperty("Name")]
		internal string Name { get; set; } = string.Empty;
		[JsonProperty("SortOrder")]
		internal int SortOrder { get; set; }
		[JsonProperty("ResourceActivitySelectable")]
		internal bool ResourceActivitySelectable { get; set; }
		/// <summary>
		/// The JSON key is TaskCategoryId while the property is ResourceTaskCategoryId. The key,
		/// not the property name, is what appears in the JSON, and null means the task has no
		/// category.
		/// </summary>
		[JsonProperty("TaskCategoryId")]
		internal int? ResourceTaskCategoryId { get; set; }

		public override bool MapFromModel(object modelObject)
		{
			// A false from the base mapping returns here with no field copied, so the caller sees
			// the same false as for an object that is not a ResourceTask.
			if (!base.MapFromModel(modelObject))
			{
				return false;
			}

			if (modelObject is ResourceTask model)
			{
				Name = model.Name;
				SortOrder = model.SortOrder;
				ResourceActivitySelectable = model.ResourceActivitySelectable;
				ResourceTaskCategoryId = model.ResourceTaskCategoryId;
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

			if (modelObject is ResourceTask model)
			{
				model.Name = Name;
				model.SortOrder = SortOrder;
				model.ResourceActivitySelectable = ResourceActivitySelectable;
				model.ResourceTaskCategoryId = ResourceTaskCategoryId;
				return true;
			}

			return false;
		}
	}
}
