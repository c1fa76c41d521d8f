/*
 * Carries a provided service's id, status, estimated time and quantity to and from JSON, copying
 * fields in both directions with no base class step.
 */
using Newtonsoft.Json;
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Server.Model
{
	internal class JsonProvidedService : IMappedModelObject
	{
		[JsonProperty("ServiceId")]
		public string ServiceId { get; set; } = string.Empty;
		[JsonProperty("Status")]
		public int Status { get; set; }
		[JsonProperty("EstimatedTime")]
		public int? EstimatedTime { get; set; }
		[JsonProperty("Quantity")]
		public int? Quantity { get; set; }

		public virtual bool MapFromModel(object modelObject)
		{
			if (modelObject is ProvidedService providedService)
			{
				ServiceId = providedService.ServiceId;
				// Status travels as the enum's integer value. On the way back, any int is cast to
				// ServiceStatus, even one with no named member.
				Status = (int)providedService.Status;
				// The nullable ints are copied as they are, so a null estimate or quantity stays
				// null in both directions.
				EstimatedTime = providedService.EstimatedTime;
				Quantity = providedService.Quantity;
				return true;
			}

			return false;
		}

		public virtual bool MapToModel(object modelObject)
		{
			if (modelObject is ProvidedService providedService)
			{
				providedService.ServiceId = ServiceId;
				providedService.Status = (ServiceStatus)Status;
				providedService.EstimatedTime = EstimatedTime;
				providedService.Quantity = Quantity;
				return true;
			}

			return false;
		}
	}
}
