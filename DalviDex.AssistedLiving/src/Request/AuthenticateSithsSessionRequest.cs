/*
 * Runs a SITHS sign-in that hands the user to an external app and waits for that app to call back.
 * After the base checks, it refuses to start unless the server connection reports Connected.
 * PerformAuthentication begins a server session with an encoded callback URL, registers a core
 * blocker whose callback signals an AutoResetEvent, opens the returned redirect URL, and then
 * waits up to AuthenticationTimeout for that signal. The blocker is unregistered on the failure
 * paths and once the wait ends, before the server login exchanges the session ID for the session
 * token, key and resource ID.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Server.Response;

using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;

namespace DalviDex.AssistedLiving.Request
{
	/// <summary>
	/// Authenticates a user using Siths. Opens URL in third party apps
	/// </summary>
	public class AuthenticateSithsSessionRequest : AbstractAuthenticateTwoFactorSessionRequest<IAssistedLivingSupportedCore>
	{
		private readonly string DEBUG_TAG = "AuthenticateSithsSessionRequest";

		/// <summary>
		/// Blocks core from responding to freezing during SITHS authentication
		/// </summary>
		private const string CORE_BLOCKER_TOKEN = "Muffins";

		/// <summary>
		/// A reset event to signal that the third party Siths authentication has taken / failed to take place
		/// </summary>
		private readonly AutoResetEvent AuthenticationFinished = new AutoResetEvent(false);

		/// <summary>
		/// If SITHS is soft or not
		/// </summary>
		public bool IsSoft
		{
			get;
			set;
		}

		/// <summary>
		/// Runs the base checks first. Any connection state other than Connected aborts with
		/// SithsNotSupportedOffline, so the external app is never opened offline.
		/// </summary>
		protected override async Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			if (await Core.ConnectionStatus.GetConnectionStatus<DalviDex.AssistedLiving.Server.ServerConnection> (true) != ServerConnectionState.Connected)
			{
				throw new SharedCoreException(SharedCoreErrorCode.SithsNotSupportedOffline);
			}
		}

		protected override async Task<AuthenticateTwoFactorSessionResponse> PerformAuthentication()
		{
			Logger.Info(DEBUG_TAG, "Performing SITHS authentication : soft = " + IsSoft, nameof(PerformAuthentication));

			// Begin SITSH session
			string callbackUrl = "dalvidex://callback?token=" + CORE_BLOCKER_TOKEN;
			// Percent-encodes the reserved characters so the callback carries no raw ?, =, / or :.
			// The replacement texts contain none of these characters, so the order of the four
			// calls does not matter. The result is dalvidex%3a%2f%2fcallback%3ftoken%3d followed
			// by the blocker token.
			callbackUrl = callbackUrl.Replace("?", "%3f");
			callbackUrl = callbackUrl.Replace("=", "%3d");
			callbackUrl = callbackUrl.Replace("/", "%2f");
			callbackUrl = callbackUrl.Replace(":", "%3a");

			Logger.Debug(DEBUG_TAG, "Beginning Siths-session with callback URL: " + callbackUrl, nameof(PerformAuthentication));
			// The returned SessionId is reused for the final SithsLogin and in the response. Only
			// a masked form of it is logged.
			JsonSithsBeginSessionResponse begunSessionData = await Core.AssistedLivingManager.Server.SithsBeginSession(callbackUrl, IsSoft);
			Logger.Debug(DEBUG_TAG, "Session begun with redirect URL: " + begunSessionData.RedirectUrl + ", and session ID: " + begunSessionData.SessionId.MaskWithStars(), nameof(PerformAuthentication));

			// Block calls to core so that if user blocks Siths by going to another app, we do not time out.
			Core.Coreblockers.RegisterCoreBlocker(CORE_BLOCKER_TOKEN, (arguments) => {
				Logger.Debug(DEBUG_TAG, "Release SITHS authentication", nameof(PerformAuthentication));
				// Set leaves the event signalled until a wait consumes it, so a callback that
				// arrives before the WaitOne below still counts as finished.
				AuthenticationFinished.Set();
			});
			
			// Open SOFT/SITHS
			OpenAppRequest openSithsAppRequest = new OpenAppRequest(begunSessionData.RedirectUrl);
			// The opener gets the core token from settings and this request's core before it is
			// processed.
			openSithsAppRequest.Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);
			openSithsAppRequest.SetExecutingCore(Core);
			
			NativeResourcesResponse appResponse;
			try
			{
				appResponse = await openSithsAppRequest.Process();
			}
			catch
			{
				// Drops the blocker before rethrowing, so a failed open does not leave it
				// registered.
				Core.Coreblockers.UnregisterCoreblocker(CORE_BLOCKER_TOKEN);
				throw;
			}

			if (!appResponse.URLOpenedSuccessfully)
			{
				Core.Coreblockers.UnregisterCoreblocker(CORE_BLOCKER_TOKEN);
				// A failed open is reported by mode: soft SITHS gives the VardId code, otherwise
				// the NetId code.
				if (IsSoft)
				{
					throw new AssistedLivingException(AssistedLivingErrorCode.MissingExternalAppVardId);
				}
				else
				{
					throw new AssistedLivingException(AssistedLivingErrorCode.MissingExternalAppNetId);
				}
			}

			// Begin listening

			Logger.Debug(DEBUG_TAG, "Awaiting authenticaftion in 3rd party app with timeout: " + AuthenticationTimeout, nameof(PerformAuthentication));
			// WaitOne blocks, so it runs on a pool thread while this method awaits. It returns
			// false when AuthenticationTimeout elapses without Set, hence the negation.
			bool isTimedOut = await Task.Run(() => {
				return !AuthenticationFinished.WaitOne(AuthenticationTimeout);
			});
			Logger.Debug(DEBUG_TAG, "3rd party SITHS authentication done (timeout = " + isTimedOut + ")", nameof(PerformAuthentication));

			// Removed on both outcomes, whether the event was signalled or the wait timed out.
			Core.Coreblockers.UnregisterCoreblocker(CORE_BLOCKER_TOKEN);

			if (!isTimedOut)
			{
				Logger.Debug(DEBUG_TAG, "No timeout -- Proceeding with SITHS authentication...", nameof(PerformAuthentication));

				// Reached only after the callback. It exchanges the begun session ID for the login
				// data, and MustChangePassword is always false for this flow.
				JsonSithsLoginResponse sithsLoginResponse = await Core.AssistedLivingManager.Server.SithsLogin(begunSessionData.SessionId, IsSoft);

				return new AuthenticateTwoFactorSessionResponse()
				{
					DataEncryptionKey = sithsLoginResponse.DataEncryptionKey,
					SessionToken = sithsLoginResponse.SessionToken,
					ResourceId = sithsLoginResponse.ResourceId,
					SessionId = begunSessionData.SessionId,
					MustChangePassword = false
				};
			}
			else
			{
				// No callback within the timeout fails with SithsTimeout, and no server login is
				// attempted.
				throw new SharedCoreException(SharedCoreErrorCode.SithsTimeout);
			}
		}
	}
}
