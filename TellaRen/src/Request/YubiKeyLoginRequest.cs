/*
 * Performs a YubiKey login that combines a username and password with a hardware key read over
 * NFC. Preconditions are checked in order: a connected server first, then an available NFC
 * manager, and each one fails with its own error code. Authentication is then delegated to a
 * YubiKeyAuthenticationRequest.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Server;
using TellaRen.Response;
using SharedCore.Server;
using DalviDex.AssistedLiving.Exceptions;
using SharedCore.Exceptions;
using SharedResources.Resources;

namespace TellaRen.Request
{
	public class YubiKeyLoginRequest : AbstractLoginRequest
	{
		readonly string DEBUG_TAG = "YubiKeyLoginRequest";

		public string Username { get; set; } = string.Empty;

		public string Password { get; set; } = string.Empty;

		public YubiKeyLoginRequest()
		{
			ForceRefreshDataCache = false;
			RefreshDataCache = true;
			TrackLogin = true;
		}


		protected override async Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			ServerConnectionState result = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>();

			if (result != ServerConnectionState.Connected)
			{
				throw new AssistedLivingException(AssistedLivingErrorCode.LoginOnlineIsRequiredForYubiKey);
			}

			// Checked after connectivity, so a device that is offline reports the connection error
			// even when NFC is also missing.
			if (!Core.NfcManager.IsAvailable)
			{
				throw new SharedCoreException(SharedCoreErrorCode.NfcNotAvailableForYubiKey);
			}
		}

		protected internal override async Task PerformAuthentication(LoginResponse loginResponse)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Performing login");

			UpdateStatus(SharedResource.Authenticating);

			YubiKeyAuthenticationRequest yubiKeyAuthenticationRequest = new YubiKeyAuthenticationRequest
			{
				ExecutingCore = Core,
				Token = Token,
				Username = Username,
				Password = Password,
				AuthenticationTimeout = TimeSpan.FromSeconds(30)
			};

			var response = await yubiKeyAuthenticationRequest.Process();
			// The online state comes straight from the authentication response.
			loginResponse.IsLoggedInOnline = response.IsLoggedInOnline;
		}
	}
}
