/*
 * Opens a client's documentation in an external Valmedor app, for users logged in with Siths,
 * SoftSiths, YubiKey or Saml only. ProcessRequest first checks the configured login method, then
 * requires a two-factor token and a client external id. It builds links keyed by app type from
 * those values, the login method and the installation id read from the app token JWT. The
 * ValmedorOmsorg link is opened first, and the ValmedorMobile link is tried only if that reports
 * failure. If both fail, an AssistedLivingException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Helpers;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.Request
{
    /// <summary>
    /// Opens a client's record in an external documentation app, trying the ValmedorOmsorg link first
    /// and the ValmedorMobile link only if that one does not open.
    /// </summary>
    public class OpenValmedorDocumentationRequest : AbstractLoggedInRequest<OpenValmedorDocumentationResponse>
    {
        private const string DEBUG_TAG = "OpenValmedorDocumentationRequest";

        /// <summary>
        /// Set by the caller before processing; the empty default, or null, makes ProcessRequest
        /// throw the session-expired error.
        /// </summary>
        public string ClientExternalId { get; set; } = string.Empty;

        protected override async Task<OpenValmedorDocumentationResponse> ProcessRequest()
        {
            // Verify used login
            if (Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType) != LoginMethod.Siths
                && Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType) != LoginMethod.SoftSiths
                && Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType) != LoginMethod.YubiKey
                && Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType) != LoginMethod.Saml)
            {
                // Reached when the stored login method is none of the four allowed ones, so the
                // request is denied before any token is read or link is built.
                Logger.Warn(DEBUG_TAG, $"Login method is NOT Siths, SoftSiths or Yubico!");
                throw new SharedCoreException(SharedCoreErrorCode.OperationDenied);
            }

            var twoFactorAuthenticationToken = Core.AssistedLivingManager.Authorization.TwoFactorAuthenticationToken;
            var encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            var clientExternalId = ClientExternalId;
            // A missing token and a missing client id raise the same expired-session error, so the
            // caller cannot tell the two cases apart.
            if (string.IsNullOrEmpty(twoFactorAuthenticationToken) || string.IsNullOrEmpty(clientExternalId))
            {
                Logger.Warn(DEBUG_TAG, $"Missing SITHS session id or client's external id");
                throw new SharedCoreException(SharedCoreErrorCode.TwofactorAuthenticationCodeSessionExpired);
            }

            // The installation id placed in the links is taken from this parsed app token's
            // payload.
            RenritoCareJwt renritoCareJwt = new(Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.AppToken));

            var valmedorUrls = ValmedorSecurity.GenerateLink(encryptionKey, twoFactorAuthenticationToken, clientExternalId, Core.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType), renritoCareJwt.Payload.InstallationId);

            foreach (var valmedorURL in valmedorUrls)
            {
                // URLs are written to the log only in star-masked form.
                Logger.Debug(DEBUG_TAG, $"Generated Valmedor-integration AppType: {valmedorURL.Key} URL: {valmedorURL.Value.MaskWithStars()}");
            }

            // If the dictionary has no ValmedorOmsorg entry, GetValueOrDefault hands the value
            // type's default to OpenAppRequest.
            OpenAppRequest openAppRequest = new(valmedorUrls.GetValueOrDefault(ValmedorSecurity.CombineAppType.ValmedorOmsorg))
            {
                Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
            };
            // Binds the nested request to this request's Core before Process is awaited.
            openAppRequest.SetExecutingCore(Core);

            Logger.Info(DEBUG_TAG, $"Launching Valmedor-app: {ValmedorSecurity.CombineAppType.ValmedorOmsorg}");

            NativeResourcesResponse response = await openAppRequest.Process();

            // Success is judged only by URLOpenedSuccessfully, and false leads to the fallback
            // rather than an error.
            if (!response.URLOpenedSuccessfully)
            {
                Logger.Warn(DEBUG_TAG, $"Open Valmedor-app: {ValmedorSecurity.CombineAppType.ValmedorOmsorg} failed, using fallback");

                // Try with Valmedor Mobile
                OpenAppRequest openAppRequestFallback = new(valmedorUrls.GetValueOrDefault(ValmedorSecurity.CombineAppType.ValmedorMobile))
                {
                    Token = Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
                };
                openAppRequestFallback.SetExecutingCore(Core);

                Logger.Info(DEBUG_TAG, $"Launching Valmedor-app: {ValmedorSecurity.CombineAppType.ValmedorMobile}");

                NativeResourcesResponse responseFallback = await openAppRequestFallback.Process();

                if (!responseFallback.URLOpenedSuccessfully)
                {
                    // Thrown only when both links have failed; the first failure was only logged.
                    throw new AssistedLivingException(AssistedLivingErrorCode.MissingExternalAppDocumentation);
                }
            }

            // An empty response; reaching here means one of the two links opened.
            return new OpenValmedorDocumentationResponse();
        }
    }
}
