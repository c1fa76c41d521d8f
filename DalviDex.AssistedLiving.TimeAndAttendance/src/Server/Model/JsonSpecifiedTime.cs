/*
 * Maps a performed specified time's category id and duration between the model and JSON, with no
 * base class step.
 */
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
	internal class JsonSpecifiedTime : IMappedModelObject
	{
		[JsonProperty("SpecifiedTimeCategoryId")]
		public string SpecifiedTimeCategoryId { get; set; } = string.Empty;
		[JsonProperty("Duration")]
		public int Duration { get; set; }

		/// <summary>
		/// Returns true only for a PerformedSpecifiedTime, copying both fields from it. Any other
		/// object returns false and leaves this instance's fields as they were.
		/// </summary>
		public virtual bool MapFromModel(object modelObject)
		{
			if (modelObject is PerformedSpecifiedTime performedSpecifiedTime)
			{
				SpecifiedTimeCategoryId = performedSpecifiedTime.SpecifiedTimeCategoryId;
				Duration = performedSpecifiedTime.Duration;
				return true;
			}
			return false;
		}

		public virtual bool MapToModel(object modelObject)
		{
			if (modelObject is PerformedSpecifiedTime performedSpecifiedTime)
			{
				performedSpecifiedTime.SpecifiedTimeCategoryId = SpecifiedTimeCategoryId;
				return true;
			}
			return false;
		}
	}
}
