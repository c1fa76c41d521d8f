/*
 * Partially updates one stored provided service while a workshift is started. The service is
 * loaded by ProvidedServiceId, and a missing one raises MissingService. Each nullable property
 * that has a value overwrites the matching field, and then the service is stored and returned in
 * the response.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	public class UpdateProvidedServiceRequest : Request.AbstractWorkshiftStartedRequest<UpdateProvidedServiceResponse, ITimeAndAttendanceSupportedCore>
	{
		public string ProvidedServiceId { get; set; } = string.Empty;

		public ServiceStatus? Status { get; set; }

		public int? Quantity { get; set; }

		public int? EstimatedTime { get; set; }

		protected override async Task<UpdateProvidedServiceResponse> ProcessRequest()
		{
			var providedService = await Core.TimeAndAttendance.Model.GetProvidedServicesById(ProvidedServiceId);
			if (providedService == null)
			{
				throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingService);
			}

			// Null means "leave unchanged". For example, if only Quantity is 3, only Quantity
			// changes, and Status and EstimatedTime keep their stored values.
			if (Status.HasValue)
			{
				providedService.Status = Status.Value;
			}

			if (EstimatedTime.HasValue)
			{
				providedService.EstimatedTime = EstimatedTime.Value;
			}

			if (Quantity.HasValue)
			{
				providedService.Quantity = Quantity.Value;
			}

			// The service is stored even when all three properties are null.
			await Core.TimeAndAttendance.Model.StoreProvidedService(providedService);

			return new UpdateProvidedServiceResponse(providedService);
		}
	}
}
