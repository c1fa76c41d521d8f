/*
 * Logs a user in by pairing a username and password with a one-time code read from a YubiKey over
 * NFC, and it requires a live server connection. VerifyPreconditions runs first and checks the
 * server link and NFC support. PerformLogin then scans for the code if none is held yet, sends all
 * three values to the server, and runs the shared online-login steps. It then finds the matching
 * user in the locally cached resources, refreshing that cache once if no match is found. YubicoOTP
 * lives on the instance, so once it is filled, later calls skip the scan.
 */
using SharedCore.Request;
using DalviDex.AssistedLiving.Response;
using System;
using DalviDex.AssistedLiving.Model;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Exceptions;
using SharedCore.Exceptions;
using SharedCore.NFC;
using SharedCore.Response;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Helpers;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Request
{
    public class YubiKeyAuthenticationRequest : AbstractAuthenticateRequest
    {
        private readonly string DEBUG_TAG = "YubiKeyAuthenticationRequest";

        public String Username { get; set; } = string.Empty;
        public String Password { get; set; } = string.Empty;
        /// <summary>
        /// Passed to the NFC scan as ScanTimeout, so a missing key is given up on after 20 seconds
        /// by default.
        /// </summary>
        public TimeSpan AuthenticationTimeout { get; set; } = TimeSpan.FromSeconds(20);
        /// <summary>
        /// The setter is internal, so code inside this assembly can preset the code, and
        /// PerformLogin then skips the NFC scan.
        /// </summary>
        public String YubicoOTP { get; internal set; } = string.Empty;

        public YubiKeyAuthenticationRequest()
        {
            // Cache policy for this login type: the data cache may be up to 48 hours old and the
            // access cache up to 24 hours, with neither refreshed up front, and the login must
            // happen online.
            RefreshDataCache = false;
            MaxDataCacheAgeHours = 48;
            RefreshAccessCache = false;
            MaxAccessCacheAgeHours = 24;
            OnlineLoginRequired = true;
        }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            //Login requires the client to be logged into server!
            ServerConnectionState serverStatus =
                    await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>();

            // Any state other than Connected fails here, because the YubiKey code can only be
            // checked by the server.
            if (serverStatus != ServerConnectionState.Connected)
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.LoginOnlineIsRequiredForYubiKey);
            }

            if (!Core.NfcManager.IsAvailable)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NFC_NOT_SUPPORTED);
            }

        }

        internal override async Task<Resource> PerformLogin(AuthenticateResponse response)
        {
            Logger.Debug(DEBUG_TAG, "Performing login");

            if (string.IsNullOrEmpty(YubicoOTP))
            {
                Logger.Debug(DEBUG_TAG, "Awaiting YubiKey NFC reading");
                UpdateStatus(SharedResource.AwaitingYubiKeyAuthentication);
                try
                {
                    // NFC is switched on only for the scan; the finally block switches it off
                    // again on success, cancellation or error.
                    Core.NfcManager.IsActivated = true;
                    Logger.Debug(DEBUG_TAG, "Launched NFC scan request");
                    StartPrecisionNfcScanRequest request = new StartPrecisionNfcScanRequest
                    {
                        ScanTimeout = AuthenticationTimeout
                    };
                    request.SetExecutingCore(Core);

                    NfcScanResponse response_ = await request.Process();
                    
                    Logger.Debug(DEBUG_TAG, "NFC reading authentication done");
                    Uri nfcTagUri = response_.NfcScannedTag?.Uri;
                    if (nfcTagUri != null)
                    {
                        Logger.Debug(DEBUG_TAG, "NFC tag was read with URI: " + nfcTagUri.ToString().MaskWithStars());

                        // Keeps only the text after the last '/', then removes every '#'. For
                        // example, a URI ending in "/x/ABC#" gives "ABC#" and then "ABC".
                        YubicoOTP = nfcTagUri.ToString()[(nfcTagUri.ToString().LastIndexOf('/') + 1)..];
                        YubicoOTP = YubicoOTP.Replace("#", "");
                    }
                    else if (response_.HasBeenCancelled)
                    {
                        Logger.Info(DEBUG_TAG, "Nfc request was cancelled");
                    }
                    else
                    {
                        Logger.Debug(DEBUG_TAG, "No NFC tag was scanned.");
                    }
                }
                catch (Exception ex)
                {
                    // Every scan failure, including a timeout, is logged and reported to the
                    // caller as FailedToReadYubiKey.
                    Logger.Error(DEBUG_TAG, $"Failed to scan Yubikey. Ex: {ex}", ex);
                    if (ex is TimeoutException)
                    {
                        Logger.Debug(DEBUG_TAG, "We failed to do NFC reading in time -- cancel and die");
                    }

                    throw new AssistedLivingException(AssistedLivingErrorCode.FailedToReadYubiKey);
                }
                finally
                {
                    Core.NfcManager.IsActivated = false;
                }

                // A cancelled scan, or one that read no tag, leaves the code empty and ends up
                // here with the same error.
                if (string.IsNullOrEmpty(YubicoOTP))
                {
                    throw new AssistedLivingException(AssistedLivingErrorCode.FailedToReadYubiKey);
                }
            }

            UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);

            Logger.Debug(DEBUG_TAG, "Logging in with YubiKey data");
            var loginResp = await Core.AssistedLivingManager.Server.YubiKeyLogin(Username, Password, YubicoOTP);
            // A null reply from the server is treated as the server being unreachable.
            if (loginResp == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.SERVER_UNREACHABLE);
            }

            await PerformCommonPostOnlineLoginActions(loginResp.SessionToken, loginResp.DataEncryptionKey);
            // Set only after the server accepted the credentials and the shared online-login steps
            // finished.
            response.IsLoggedInOnline = true;

            Logger.Debug(DEBUG_TAG, "Verifying user against existing cache...");
            Resource? loggedInResource = CheckLogin(await Core.AssistedLivingManager.Model.GetAllResources());

            // A user who is missing from the cache or has a stale password hash gets exactly one
            // basic-data refresh and a second lookup. If that lookup also fails, the error raised
            // is SERVER_UNREACHABLE.
            if (loggedInResource == null)
            {
                Logger.Debug(DEBUG_TAG, "Failed user verification against existing cache, Syncing BasicData before second login attempt...");
                
                UpdateStatus(SharedResource.CoreStatusSynchronizing);

                bool basicDataSynced = await RefreshBasicDataCache();

                if (!basicDataSynced)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.SERVER_UNREACHABLE);
                }

                Logger.Debug(DEBUG_TAG, "Verifying user against new cache...");
                UpdateStatus(SharedResource.CoreStatusAuthenticatingUser);

                loggedInResource = CheckLogin(await Core.AssistedLivingManager.Model.GetAllResources());

                if (loggedInResource == null)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.SERVER_UNREACHABLE);
                }
            }

            Logger.Debug(DEBUG_TAG, "Valid resource found -- store YubicoOTP in resource for future integration purpose.");
            // Copies the server's must-change-password flag onto the cached resource before the
            // shared post-login steps receive it.
            loggedInResource.MustChangePassword = loginResp.MustChangePassword;

            await PerformCommonPostLoginActions(loggedInResource, loginResp.SessionToken, loginResp.SessionToken);

            return loggedInResource;
        }

        /// <summary>
        /// Returns the first resource whose login name matches Username, ignoring case through
        /// ToUpper, and whose stored hash equals Password hashed with that resource's salt. An
        /// empty collection, or one with no match, gives null.
        /// </summary>
        private Resource? CheckLogin(ResourceCollection collection)
        {
            Resource? resource = null;

            foreach (Resource res in collection)
            {
                if (res.LoginName.ToUpper().Equals(Username.ToUpper()) &&
                        res.PasswordValue.Equals(HashHelper.HashPassword(Password, res.PasswordSalt)))
                {
                    Logger.Debug(DEBUG_TAG, "Login successful");

                    //This is our account!
                    resource = res;
                    break;
                }
            }

            return resource;
        }
    }
}
