/*
 * Restores a logged-in session from a dictionary of strings saved at suspension. The overrides
 * supply the steps the base class calls. An init request runs in core-only mode. An automatic
 * login reuses the saved session and two-factor tokens. The last screen-lock deactivation time is
 * read back from its saved text. Most saved values are looked up by the name of an interface
 * member. Boolean.Parse throws if a stored flag is not the text true or false.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.Exceptions;
using SharedCore.Helpers;
using SharedCore.Request;
using SharedCore.Response;
using TellaRen.Response;

namespace TellaRen.Request
{
    public class ResumeFromSuspensionRequest : AbstractResumeFromSuspensionRequest<ResumeFromSuspensionResponse, RenritoPhoneCoreApi>
    {
        readonly string DEBUG_TAG = "ResumeFromSuspensionRequest";

        #region implemented abstract members of AbstractRequest

        protected override Task<ResumeFromSuspensionResponse> CreateResponse()
        {
            return Task.FromResult(new ResumeFromSuspensionResponse());
        }

        protected override async Task ProcessInit()
        {
			// The integration flag comes back from its saved string form, and the nested init
			// request is bound to this request's core before it is processed.
			var initRequest = new InitRequest { IsIntegration = Boolean.Parse(SuspensionData[nameof(IResumeFromSuspensionRequest.IsIntegration)]), CoreOnlyMode = true };
            initRequest.SetExecutingCore(Core);
            await initRequest.Process();
        }

        protected override Task DoPostLoginSetup()
        {
            Core.LastScreenLockDeactivationTime = DateTimeHandler.GetDateTimeFromString(SuspensionData[nameof(IResumeFromSuspensionRequest.LastScreenLockDeactivationTime)]);

            return Task.CompletedTask;
        }

        protected override async Task ProcessLogin()
        {
            // A pending password change ends the resume with MustChangePassword before any login
            // is attempted.
            bool mustChangePassword = Boolean.Parse(SuspensionData[nameof(IResumeFromSuspensionRequest.MustChangePassword)]);
			if (mustChangePassword) {
				throw new AssistedLivingException(AssistedLivingErrorCode.MustChangePassword);
			}
			// The resource id is the only value checked with ContainsKey before reading. When it
			// is absent or empty, the method throws NoCachedLoginInformation instead of trying to
			// log in.
			string resourceLoginId = SuspensionData.ContainsKey("resourceId") ? SuspensionData["resourceId"] : string.Empty;
			if (!string.IsNullOrEmpty(resourceLoginId))
            {
				Logger.Info(DEBUG_TAG, $"Found resourceId ({resourceLoginId}) in susp-data -> attempting to login!");
				// Uses the stored session and two-factor tokens together with the core token from
				// settings; the user is not asked for credentials.
				var loginRequest = new AutoLoginRequest
				{
					TwofactorToken = SuspensionData[nameof(IResumeFromSuspensionRequest.TwoFactorAuthenticationToken)],
					ResourceId = resourceLoginId,
					SessionToken = SuspensionData[nameof(AutoLoginRequest.SessionToken)],
					Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken) };
				// Binding the login request to the same core means the login acts on the core that
				// the init step prepared.
				loginRequest.SetExecutingCore(Core);
				await loginRequest.Process();
			} else{
				throw new SharedCoreException(SharedCoreErrorCode.NoCachedLoginInformation);
            }
        }
        #endregion

    }
}
