/*
 * Logs in for integrated use with a username only, through a BasicIntegrationAuthenticateRequest.
 * Unlike the credential logins, it forces a data cache refresh and does not track the login.
 * ProcessRequest wraps the base flow to log the login kind and post a "Ready!" status.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using TellaRen.Response;
using SharedResources.Resources;

namespace TellaRen.Request
{
	public class IntegrationLoginRequest : AbstractLoginRequest
	{
		readonly string DEBUG_TAG = "IntegrationLoginRequest";

		public string Username { get; set; } = string.Empty;

		public IntegrationLoginRequest()
		{
			ForceRefreshDataCache = true;
			RefreshDataCache = true;
			TrackLogin = false;
		}

		protected internal override async Task PerformAuthentication(LoginResponse loginResponse)
		{
			UpdateStatus(SharedResource.Authenticating);

			BasicIntegrationAuthenticateRequest basicIntegrationAuthenticateRequest = new BasicIntegrationAuthenticateRequest
			{
				ExecutingCore = Core,
				Token = Token,
				Username = Username
			};

			var response = await basicIntegrationAuthenticateRequest.Process();
			loginResponse.IsLoggedInOnline = response.IsLoggedInOnline;
		}

		protected override Task<LoginResponse> ProcessRequest()
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Processing Integration-login");

			var result = base.ProcessRequest();
			// Runs once the base has returned its task, and that task is passed back unchanged.
			UpdateStatus("Ready!");
			return result;
		}
	}
}
