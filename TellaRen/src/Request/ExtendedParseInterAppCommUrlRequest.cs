/*
 * Handles an inter-app URL and re-authenticates the SITHS session when another app reports that it
 * expired, then hands over to the base class's URL handling. The URL is parsed first. Extra work
 * happens only for the host "pulsenmobile", and re-authentication happens only when the query has
 * a sessionExpired key and the user is authorized. The old two-factor token is cleared, a nested
 * AuthenticateSithsSessionRequest on the same core is awaited, and its SessionId becomes the new
 * token. Offline-type failures force a logout, other exceptions propagate, and every other path
 * ends in base.ProcessRequest.
 */
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Request;
using System;

namespace TellaRen.Request
{
    public class ExtendedParseInterAppCommUrlRequest : AbstractParseInterAppCommUrlRequest<IModuleSupportedCore>
    {
        /// <summary>
        /// Execute the request.
        /// </summary>
        protected override async Task<ParseInterAppCommUrlResponse> ProcessRequest()
        {
            Uri uri = this.ParseInterAppUrl();

            // Any other host skips straight to the base handling at the end.
            if (uri.Host == "pulsenmobile")
            {
                const string DEBUG_TAG = "ParseInterAppCommUrlRequest";
                Logger.Debug(DEBUG_TAG, $"Valmedor woke us up with host: {uri.Host}", "ProcessRequest", 23);

                var parameters = WebParseHelpers.DecodeQueryParameters(uri);

                // Only the key's presence matters because the value is never read, so even
                // sessionExpired=false starts re-authentication.
                if (parameters.TryGetValue("sessionExpired", out string value))
                {
                    // we want to remove the SITHS session id from our logged in resource.
                    Logger.Debug(DEBUG_TAG, $"Valmedor just told us that our (SITHS) session has expired!!!", "ProcessRequest", 30);

                    if (this.Core.AssistedLivingManager.Authorization.IsAuthorized)
                    {
                        // just remove the SITHS session id, we're still logged in try to re-authenticate the resource on SITHS!
                        Logger.Debug(DEBUG_TAG, $"Removing current, obselete, session id from logged in resource", "ProcessRequest", 35);
                        // Cleared before the network call, so the expired id is gone even if
                        // re-authentication then fails.
                        this.Core.AssistedLivingManager.Authorization.TwoFactorAuthenticationToken = string.Empty;

                        Logger.Debug(DEBUG_TAG, $"Attempting to re-authenticate SITHS session!", "ProcessRequest", 38);
                        // IsSoft is true only when the stored login method equals SoftSiths.
                        AuthenticateSithsSessionRequest request = new AuthenticateSithsSessionRequest
                        {
                            Token = this.Core.Settings.GetCoreSetting<string>(SharedCore.Settings.SharedSettingTypes.CoreToken),
                            CurrentResourceId = this.Core.AssistedLivingManager.Authorization.CurrentUserId,
                            IsSoft = this.Core.Settings.GetCoreSetting<DalviDex.AssistedLiving.Settings.LoginMethod>(DalviDex.AssistedLiving.Settings.AssistedLivingSettingTypes.LoginMethodType) == DalviDex.AssistedLiving.Settings.LoginMethod.SoftSiths,
                        };
                        // Binds the nested request to this request's core before it is processed.
                        request.SetExecutingCore(this.Core);

                        try
                        {
                            var result = await request.Process();
                            Logger.Debug(DEBUG_TAG, $"Re-authentication DONE -- update logged in resource", "ProcessRequest", 52);
                            this.Core.AssistedLivingManager.Authorization.TwoFactorAuthenticationToken = result.SessionId;
                        }
                        catch (Exception ex)
                        {
                            // Both tests check SharedCoreException, and either error code counts
                            // as being offline; the exception is then swallowed, the token stays
                            // empty and base processing still runs.
                            if (ex is SharedCoreException sharedCoreException && sharedCoreException.IsErrorCode(SharedCoreErrorCode.NetworkConnectionFailed)
                                || ex is SharedCoreException offlineException && offlineException.IsErrorCode(SharedCoreErrorCode.SithsNotSupportedOffline))
                            {
                                Logger.Debug(DEBUG_TAG, $"We're not online, unable to re-authenticate, force user logout.", "ProcessRequest", 60);
                                // Only flags the core; the logout itself is carried out wherever
                                // these values are read.
                                this.Core.ForceResourceLogout = true;
                                this.Core.ForceResourceLogoutReson = SharedResource.UsernameOrPasswordNoLongerValid;
                            }
                            else
                            {
                                Logger.Error(DEBUG_TAG, $"Caught other exception: {ex}", ex, "ProcessRequest", 66);
                                // Rethrowing keeps the original stack trace and skips
                                // base.ProcessRequest.
                                throw;
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug(DEBUG_TAG, $"Ignored -- not logged in", "ProcessRequest", 75);
                    }
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, $"No params provided from Valmedor -- assume all is good", "ProcessRequest", 80);
                }
            }

            // Reached on every path except the rethrow above.
            return await base.ProcessRequest();
        }
    }
}
