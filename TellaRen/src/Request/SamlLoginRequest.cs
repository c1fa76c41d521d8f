/*
 * Runs a SAML login through an inner SamlAuthenticationRequest and relays its start and stop
 * events to this request's own subscribers. The precondition check requires a connected server
 * connection. PerformAuthentication subscribes to the inner request's events before processing it,
 * and Dispose removes those handlers.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server;
using TellaRen.Response;
using SharedCore.Server;
using DalviDex.AssistedLiving.Exceptions;
using SharedResources.Resources;

namespace TellaRen.Request
{
	public class SamlLoginRequest : AbstractLoginRequest
	{
		readonly string DEBUG_TAG = "SamlLoginRequest";

		public delegate void LoginStarted(string serviceProviderUrl, string callback);
		/// <summary>
		/// Raised when the inner request starts authentication, with the service provider URL and a
		/// callback.
		/// </summary>
		public event LoginStarted? LoginStartedEvent;

		public delegate Task AsyncEventHandler(object sender, bool thirdPartySucess);
		/// <summary>
		/// An asynchronous event, which is awaited so that subscribers can finish their work before
		/// the stop handler returns.
		/// </summary>
		public event AsyncEventHandler? LoginStoppedEvent;

		/// <summary>
		/// Passed to the inner request. The default is 120 seconds.
		/// </summary>
		public TimeSpan SamlTimeout { get; set; } = TimeSpan.FromSeconds(120);

		private DalviDex.AssistedLiving.Request.SamlAuthenticationRequest? samlAuthenticationRequest;

		public SamlLoginRequest()
		{
			ForceRefreshDataCache = false;
			RefreshDataCache = true;
			TrackLogin = true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Handlers are only detached during explicit disposal, not from a finalizer.
			if (!disposing)
			{
				return;
			}

			// Null when PerformAuthentication never ran, so there is nothing to unsubscribe.
			if (samlAuthenticationRequest != null)
			{
				samlAuthenticationRequest.AuthenticationStartedEvent -= SamlAuthenticationRequest_AuthenticationStartedEvent;
				samlAuthenticationRequest.AuthenticationStoppedEvent -= SamlAuthenticationRequest_AuthenticationStoppedEvent;
			}
		}

		protected override async Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			ServerConnectionState result = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>();

			if (result != ServerConnectionState.Connected)
			{
				throw new AssistedLivingException(AssistedLivingErrorCode.LoginOnlineIsRequiredForSaml);
			}
		}

		protected internal override async Task PerformAuthentication(LoginResponse loginResponse)
		{
			SharedCore.Logging.Logger.Debug(DEBUG_TAG, "Performing login");

			UpdateStatus(SharedResource.Authenticating);

			samlAuthenticationRequest = new DalviDex.AssistedLiving.Request.SamlAuthenticationRequest
			{
				Token = Token,
				ExecutingCore = Core
			};

			// The handlers are attached before Process, so events raised during authentication
			// reach this request.
			samlAuthenticationRequest.AuthenticationStartedEvent += SamlAuthenticationRequest_AuthenticationStartedEvent;
			samlAuthenticationRequest.AuthenticationStoppedEvent += SamlAuthenticationRequest_AuthenticationStoppedEvent;

			samlAuthenticationRequest.SamlTimeout = SamlTimeout;

			var response = await samlAuthenticationRequest.Process();
			loginResponse.IsLoggedInOnline = response.IsLoggedInOnline;
		}

		private async Task SamlAuthenticationRequest_AuthenticationStoppedEvent(object sender, bool thirdPartySucess)
		{
			// With no subscribers, the stop notification is simply dropped.
			if (LoginStoppedEvent != null)
			{
				await LoginStoppedEvent?.Invoke(this, thirdPartySucess)!;
			}
		}

		private void SamlAuthenticationRequest_AuthenticationStartedEvent(string serviceProviderUrl, string callback)
		{
			// The callback from the inner request is dropped and replaced with the fixed "dalvidex"
			// scheme.
			LoginStartedEvent?.Invoke(serviceProviderUrl, "dalvidex");
		}
	}
}
