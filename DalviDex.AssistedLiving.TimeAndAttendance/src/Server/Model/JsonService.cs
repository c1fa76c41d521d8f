/*
 * Maps a service between model and JSON, sending its type and usage enums as integers and its
 * other fields as they are, once the base mapping succeeds.
 */
using Newtonsoft.Json;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
	internal class JsonService : JsonIdentifiableObject
	{
		[JsonProperty("Name")]
		internal string Name { get; set; } = string.Empty;
		[JsonProperty("SortOrder")]
		internal int SortOrder { get; set; }
		[JsonProperty("ServiceType")]
		internal int ServiceType { get; set; }
		[JsonProperty("ServiceCategoryId")]
		internal string ServiceCategoryId { get; set; } = string.Empty;
		[JsonProperty("Abbreviation")]
		internal string Abbreviation { get; set; } = string.Empty;
		[JsonProperty("Usage")]
		internal int Usage { get; set; }

		public override bool MapFromModel(object modelObject)
		{
			if (!base.MapFromModel(modelObject))
			{
				return false;
			}

			if (modelObject is Service model)
			{
				Name = model.Name;
				SortOrder = model.SortOrder;
				// The enums become their integer values here and are cast back in MapToModel. The
				// cast back accepts a number with no matching member, so the integers in the JSON
				// must stay in step with the ServiceType and ServiceUsage members.
				ServiceType = (int)model.Type;
				ServiceCategoryId = model.ServiceCategoryId;
				Abbreviation = model.Abbreviation;
				Usage = (int)model.Usage;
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

			if (modelObject is Service model)
			{
				model.Name = Name;
				model.SortOrder = SortOrder;
				model.Type = (ServiceType)ServiceType;
				model.ServiceCategoryId = ServiceCategoryId;
				model.Abbreviation = Abbreviation;
				model.Usage = (ServiceUsage)Usage;
				return true;
			}

			return false;
		}
	}
}
