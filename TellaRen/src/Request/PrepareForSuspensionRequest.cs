/*
 * Fills the suspension data for the current login so that it can be saved when the app suspends.
 * Suspension is refused with NotAuthenticated unless the user is authorized. Every entry is stored
 * as a string: user id, must-change-password flag, integration mode, two-factor token, session
 * token and the last screen-lock deactivation time.
 */
using TellaRen.Response;
using System.Threading.Tasks;
using SharedCore.Request;
using SharedCore.Helpers;

namespace TellaRen.Request
{
	public class PrepareForSuspensionRequest : AbstractPrepareForSuspensionRequest<PrepareForSuspensionResponse, RenritoPhoneCoreApi>
	{
		protected override Task VerifySuspensionPrecondition()
		{
			if (!Core.AssistedLivingManager.Authorization.IsAuthorized)
			{
				throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.NotAuthenticated);
			}
			return Task.CompletedTask;
		}

		protected override Task<PrepareForSuspensionResponse> CreateResponse()
		{
			return Task.FromResult(new PrepareForSuspensionResponse());
		}

		protected override Task PopulateSuspensionData()
		{
			SuspensionData[GlobalValues.RESOURCE_ID] = Core.AssistedLivingManager.Authorization.CurrentUserId;
			// Booleans are stored through ToString, so they are saved as "True" or "False".
			SuspensionData[SuspendData.MustChangePassword] = Core.AssistedLivingManager.Authorization.MustChangePassword.ToString();
			SuspensionData[SuspendData.IsIntegration] = Core.IsIntegratedMode.ToString();
			SuspensionData[SuspendData.TwoFactorAuthenticationToken] = Core.AssistedLivingManager.Authorization.TwoFactorAuthenticationToken;
			// The key is the literal property name "SessionToken".
			SuspensionData[nameof(AutoLoginRequest.SessionToken)] = Core.AssistedLivingManager.Authorization.SessionToken;
			// The time is formatted by DateTimeHandler so the same format can be parsed back.
			SuspensionData[SuspendData.LastScreenLockDeactivationTime] = DateTimeHandler.GetStringFromDateTime(Core.LastScreenLockDeactivationTime);
			return Task.CompletedTask;
		}
	}
}
