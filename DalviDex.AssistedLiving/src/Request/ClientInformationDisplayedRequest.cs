/*
 * Records that a client's information was shown on a page. Preconditions run the logged-in checks,
 * may activate the screen lock, and then require a client id and a page. Processing builds a
 * viewed report stamped with the current UTC time, a fresh object id, the device id, and the
 * current organization and user ids. It then submits that report through the cached report handler
 * and returns an empty response.
 */
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Settings.Model;
using SharedCore.Settings;
using SharedCore.Time;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Response;
using System.Runtime.CompilerServices;

namespace DalviDex.AssistedLiving.Request
{
	public class ClientInformationDisplayedRequest : AbstractLoggedInRequest<ClientInformationDisplayedResponse>
	{
		public ClientInformationDisplayedRequest()
		{

		}
		public string ClientId { get; set; } = string.Empty;
		public string Page { get; set; } = string.Empty;
		public bool IgnoreScreenLock { get; set; } = false;

		protected async override Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			// The lock is activated before the parameter checks, so an invalid request still locks
			// the screen. Setting IgnoreScreenLock skips this step.
			if (Core.ShouldApplicationLockBeActive() && !IgnoreScreenLock)
			{
				await Core.ActivateScreenLockInternal();
			}

			// Null, empty or whitespace-only values all count as missing and stop the request
			// before any report is built.
			if (String.IsNullOrWhiteSpace(ClientId))
			{
				throw new SharedCoreException(SharedCoreErrorCode.MissingRequestParameter, "ClientId is required for this request");
			}

			if (String.IsNullOrWhiteSpace(Page))
			{
				throw new SharedCoreException(SharedCoreErrorCode.MissingRequestParameter, "Page is required for this request");
			}
		}

		protected override async Task<ClientInformationDisplayedResponse> ProcessRequest()
		{
            ClientInformaionViewedReport report = new ClientInformaionViewedReport()
            {
                Created = TimeManager.GetTimeUTC(),
                ObjectId = Guid.NewGuid().ToString(),
                ClientId = ClientId,
                DeviceId = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId),
                OrganizationId = Core.AssistedLivingManager.Authorization.CurrentOrganizationId,
                ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                PagePath = Page,
            };

            await Core.AssistedLivingManager.cacheManager.ReportHandler.SubmitReport(report, false);

            return new ClientInformationDisplayedResponse();
        }
    }
}
