/*
 * Performs a SITHS login by delegating to an inner SithsAuthenticationRequest with the request
 * token, the core and a timeout. It refuses to start unless the server connection reports
 * Connected. The constructor asks the base login flow to refresh the data cache without forcing it
 * and to track the login.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Server;
using TellaRen.Response;
using SharedCore.Server;
using DalviDex.AssistedLiving.Exceptions;
using SharedResources.Resources;

namespace TellaRen.Request
{
	public class SithsLoginRequest : AbstractLoginRequest
	{
		readonly string DEBUG_TAG = "SithsLoginRequest";

		/// <summary>
		/// Passed to the inner request. The default is 120 seconds.
		/// </summary>
		public TimeSpan SithsTimeout { get; set; } = TimeSpan.FromSeconds(120);

		public SithsLoginRequest()
		{
			ForceRefreshDataCache = false;
			RefreshDataCache = true;
			TrackLogin = true;
		}


		protected override async Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			ServerConnectionState result = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>();

			// Any state other than Connected fails, because this login has no offline path.
			if (result != ServerConnectionState.Connected)
			{
				throw new AssistedLivingException(AssistedLivingErrorCode.LoginOnlineIsRequiredForSiths);
			}
		}

		protected internal override async Task PerformAuthentication(LoginResponse loginResponse)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Performing login");

			UpdateStatus(SharedResource.Authenticating);

			DalviDex.AssistedLiving.Request.SithsAuthenticationRequest sithsAuthenticationRequest = new DalviDex.AssistedLiving.Request.SithsAuthenticationRequest
			{
				Token = Token,
				SithsTimeout = SithsTimeout,
				ExecutingCore = Core
			};

			var response = await sithsAuthenticationRequest.Process();
			// The online state comes straight from the inner response.
			loginResponse.IsLoggedInOnline = response.IsLoggedInOnline;
		}
	}
}
