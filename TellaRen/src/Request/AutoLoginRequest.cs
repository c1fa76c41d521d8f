/*
 * Logs in from stored tokens (resource id, session token and two-factor token) rather than user
 * credentials. The constructor turns off online functionality during login, both cache refreshes
 * and login tracking before the base login flow runs.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using TellaRen.Response;
using SharedResources.Resources;

namespace TellaRen.Request
{
	class AutoLoginRequest : AbstractLoginRequest
	{
		readonly string DEBUG_TAG = "AutoLoginRequest";

		public string ResourceId { get; set; } = string.Empty;

		/// <summary>
		/// PrepareForSuspensionRequest saves the session token under a key taken from this
		/// property's name.
		/// </summary>
		public string SessionToken { get; set; } = string.Empty;

		public string TwofactorToken { get; set; } = string.Empty;

		public AutoLoginRequest()
		{
			EnableOnlineFunctionallityDuringLogin = false;
			ForceRefreshDataCache = false;
			RefreshDataCache = false;
			TrackLogin = false;
		}

		protected internal override async Task PerformAuthentication(LoginResponse loginResponse)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Performing login");

			loginResponse.IsLoggedInOnline = false;

			SharedCore.Logging.Logger.Debug(DEBUG_TAG,
				$"Verifying resource against existing cache...");

			UpdateStatus(SharedResource.Authenticating);

			var response = new AutoAuthenticateRequest
			{
				Token = Token,
				ResourceId = ResourceId,
				SessionToken = SessionToken,
				TwofactorToken = TwofactorToken,
				ExecutingCore = Core
			};

			// The authentication result is discarded, so the login response keeps IsLoggedInOnline
			// set to false.
			await response.Process();
		}
	}
}
