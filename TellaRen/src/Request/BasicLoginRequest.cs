/*
 * Logs in with a username and password by passing them, with the request token and core, to a
 * BasicAuthenticateRequest. The constructor asks the base login flow to refresh the data cache,
 * without forcing it, and to track the login.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using TellaRen.Response;
using SharedResources.Resources;

namespace TellaRen.Request
{
	public class BasicLoginRequest : AbstractLoginRequest
	{
		readonly string DEBUG_TAG = "BasicLoginRequest";

		public string Username { get; set; } = string.Empty;

		public string Password { get; set; } = string.Empty;

		public BasicLoginRequest()
		{
			ForceRefreshDataCache = false;
			RefreshDataCache = true;
			TrackLogin = true;
		}


		protected override async Task VerifyPreconditions()
		{
			// Adds no checks beyond the base preconditions.
			await base.VerifyPreconditions();
		}

		protected internal override async Task PerformAuthentication(LoginResponse loginResponse)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Performing login");

			UpdateStatus(SharedResource.Authenticating);

			BasicAuthenticateRequest basicAuthenticateRequest = new BasicAuthenticateRequest
			{
				ExecutingCore = Core,
				Token = Token,
				Username = Username,
				Password = Password
			};

			var response = await basicAuthenticateRequest.Process();
			// The online state comes straight from the authentication response.
			loginResponse.IsLoggedInOnline = response.IsLoggedInOnline;
		}
	}
}
