/*
 * Logs in from freshly refreshed caches with a maximum age of zero, without any server login and
 * without checking the password, so a matching login name is enough; afterwards it sets the status
 * to "Ready!".
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.Response;

namespace DalviDex.AssistedLiving.Request
{
	public class BasicIntegrationAuthenticateRequest : BasicAuthenticateRequest
	{
		private readonly string DEBUG_TAG = "BasicIntegrationAuthenticateRequest";

		public BasicIntegrationAuthenticateRequest()
		{
			RefreshDataCache = true;
			MaxDataCacheAgeHours = 0;
			RefreshAccessCache = true;
			MaxAccessCacheAgeHours = 0;
			ShouldAttemptOnlineLogin = false;
			LoginRequiresPassword = false;
		}

		protected override async Task<AuthenticateResponse> ProcessRequest()
		{
			Logger.Debug(DEBUG_TAG, "Processing Integration-login");
			var response = await base.ProcessRequest();

			UpdateStatus("Ready!");
			return response;
		}
	}
}
