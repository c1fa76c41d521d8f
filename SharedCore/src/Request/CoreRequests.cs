using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.NFC;
using SharedCore.Response;
using SharedCore.Server;
using SharedCore.Server.License;
using SharedCore.Server.License.Response;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using Xamarin.Essentials;

namespace SharedCore.Request
{
    /// <summary>
    /// The start of the core: its settings are read before the app's own initialisation.
    /// </summary>
    public abstract class AbstractInitRequest<R, C> : AbstractCoreRequest<R, C> where R : AbstractResponse where C : ISharedCore
    {
        private const string DEBUG_TAG = "InitRequest";

        /// <summary>
        /// Reads every stored setting (so the app starts with them); returns no response of its
        /// own (null).
        /// </summary>
        protected override async Task<R> ProcessRequest()
        {
            if (Core.Settings is SettingsManager settingsManager && settingsManager.IsInitialized)
            {
                settingsManager.Reload();
            }
            return await Task.FromResult<R>(null);
        }

        /// <summary>
        /// Writes the device and app to the log.
        /// </summary>
        protected void LogDeviceInfo()
        {
            OperatingSystemInfo os = Core.NativeImplementations?.GetOperatingSystem();
            Logger.Info(DEBUG_TAG, $"Device: {SharedEssentials.GetDeviceInfo.Model} ({SharedEssentials.GetDeviceInfo.DeviceType}), " +
                                   $"OS: {os?.ReleaseVer} {os?.Id} {os?.Incremental}, App: {Core.AppVersion}, " +
                                   $"Installed from: {Core.NativeImplementations?.GetInstallationSourceName()}");
        }

        /// <summary>
        /// Records the battery state at start as an analytics event.
        /// </summary>
        protected void TrackBatteryInfo()
        {
            Core.Analytics?.TrackEvent("Battery at start", new Dictionary<string, string>
            {
                { "ChargeLevel", ((int)(SharedEssentials.GetBattery.ChargeLevel * 100)).ToString() },
                { "PowerSource", SharedEssentials.GetBattery.PowerSource.ToString() }
            });
        }
    }

    /// <summary>
    /// The keys of values stored for a suspended session.
    /// </summary>
    public static class GlobalValues
    {
        public const string RESOURCE_ID = "resourceId";
    }

    /// <summary>
    /// The keys of the suspension data, named after the resume request's values.
    /// </summary>
    public static class SuspendData
    {
        public const string IsIntegration = nameof(IResumeFromSuspensionRequest.IsIntegration);
        public const string MustChangePassword = nameof(IResumeFromSuspensionRequest.MustChangePassword);
        public const string TwoFactorAuthenticationToken = nameof(IResumeFromSuspensionRequest.TwoFactorAuthenticationToken);
        public const string LastScreenLockDeactivationTime = nameof(IResumeFromSuspensionRequest.LastScreenLockDeactivationTime);
    }

    /// <summary>
    /// The values a resume restores.
    /// </summary>
    public interface IResumeFromSuspensionRequest
    {
        bool IsIntegration { get; }
        bool MustChangePassword { get; }
        string TwoFactorAuthenticationToken { get; }
        DateTime LastScreenLockDeactivationTime { get; }
    }

    /// <summary>
    /// The suspension data on disk: suspensiondata.json in the app's data folder.
    /// </summary>
    internal static class SuspensionDataStore
    {
        private const string FILE_NAME = "suspensiondata.json";

        private static string FilePath => Path.Combine(SharedEssentials.GetFileSystem.AppDataDirectory, FILE_NAME);

        internal static void Save(Dictionary<string, string> data)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(data));
        }

        internal static Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
        }

        internal static bool Delete()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }
    }

    /// <summary>
    /// Saves what is needed to resume the session when the app goes to the background: the
    /// precondition is checked, the data filled in by the app, then stored.
    /// </summary>
    public abstract class AbstractPrepareForSuspensionRequest<R, C> : AbstractCoreRequest<R, C> where R : AbstractResponse where C : ISharedCore
    {
        protected Dictionary<string, string> SuspensionData { get; } = new Dictionary<string, string>();

        protected abstract Task VerifySuspensionPrecondition();

        protected abstract Task PopulateSuspensionData();

        protected abstract Task<R> CreateResponse();

        protected override async Task<R> ProcessRequest()
        {
            await VerifySuspensionPrecondition();
            await PopulateSuspensionData();
            SuspensionDataStore.Save(SuspensionData);
            Logger.Info(GetType().Name, $"Suspension data saved ({SuspensionData.Count} values)");
            return await CreateResponse();
        }
    }

    /// <summary>
    /// Resumes a saved session: init, login, then the app's setup after login. Without saved
    /// data the resume fails with NoCachedLoginInformation. The data is used once: it is deleted
    /// when the resume is done, whether it worked or not.
    /// </summary>
    public abstract class AbstractResumeFromSuspensionRequest<R, C> : AbstractCoreRequest<R, C> where R : AbstractResponse where C : ISharedCore
    {
        protected Dictionary<string, string> SuspensionData { get; private set; } = new Dictionary<string, string>();

        protected abstract Task<R> CreateResponse();

        protected abstract Task ProcessInit();

        protected abstract Task ProcessLogin();

        protected abstract Task DoPostLoginSetup();

        protected override async Task<R> ProcessRequest()
        {
            Dictionary<string, string> data = SuspensionDataStore.Load();
            if (data == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NoCachedLoginInformation, "No suspended session to resume");
            }

            SuspensionData = data;
            try
            {
                await ProcessInit();
                await ProcessLogin();
                await DoPostLoginSetup();
                return await CreateResponse();
            }
            finally
            {
                SuspensionDataStore.Delete();
            }
        }
    }

    /// <summary>
    /// Deletes a saved suspended session (for example at logout).
    /// </summary>
    public class DeleteSuspensionDataRequest : AbstractRequest<GenericResponse>
    {
        protected override Task<GenericResponse> ProcessRequest()
        {
            bool deleted = SuspensionDataStore.Delete();
            Logger.Info(nameof(DeleteSuspensionDataRequest), deleted ? "Suspension data deleted" : "No suspension data to delete");
            return Task.FromResult(new GenericResponse());
        }
    }

    /// <summary>
    /// A request that opens something outside the app (a URL, the dialer, maps).
    /// </summary>
    public abstract class AbstractNativeResourcesRequest : AbstractRequest<NativeResourcesResponse>
    {
        /// <summary>
        /// Opens the URI; false when the device could not.
        /// </summary>
        protected static async Task<bool> OpenUri(Uri uri)
        {
            try
            {
                await SharedEssentials.GetLauncher.OpenAsync(uri);
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn(nameof(AbstractNativeResourcesRequest), $"Unable to open {uri}: {e.Message}");
                return false;
            }
        }
    }

    /// <summary>
    /// Opens another app through its URL (for example the SITHS app).
    /// </summary>
    public class OpenAppRequest : AbstractCoreRequest<NativeResourcesResponse, ISharedCore>
    {
        private readonly string url;

        public OpenAppRequest(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Only open the URL as a link into another app: web (http, https) URLs are not opened in
        /// a browser then.
        /// </summary>
        public bool DeepLinkOnly { get; set; }

        protected override async Task<NativeResourcesResponse> ProcessRequest()
        {
            NativeResourcesResponse response = new NativeResourcesResponse();
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                Logger.Warn(nameof(OpenAppRequest), "No valid URL to open");
                return response;
            }

            if (DeepLinkOnly && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Logger.Info(nameof(OpenAppRequest), "Web URL not opened, only app links were asked for");
                return response;
            }

            try
            {
                await SharedEssentials.GetLauncher.OpenAsync(uri);
                response.URLOpenedSuccessfully = true;
            }
            catch (Exception e)
            {
                Logger.Warn(nameof(OpenAppRequest), $"Unable to open {uri.Scheme} link: {e.Message}");
            }
            return response;
        }
    }

    /// <summary>
    /// Opens the phone's dialer with the number.
    /// </summary>
    public abstract class StartPhoneDialerRequest : AbstractNativeResourcesRequest
    {
        public abstract string Phonenumber { get; }

        protected override async Task<NativeResourcesResponse> ProcessRequest()
        {
            if (string.IsNullOrWhiteSpace(Phonenumber))
            {
                throw new SharedCoreException(SharedCoreErrorCode.MissingRequestParameter, "No phone number to call");
            }

            return new NativeResourcesResponse
            {
                URLOpenedSuccessfully = await OpenUri(new Uri("tel:" + Phonenumber))
            };
        }
    }

    /// <summary>
    /// Waits for the user to hold an NFC tag to the phone, up to ScanTimeout; cancellable.
    /// </summary>
    public class StartPrecisionNfcScanRequest : AbstractCoreRequest<NfcScanResponse, ISharedCore>
    {
        public TimeSpan ScanTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public override Dependency.RequestDependency[] GetRequestDependencies()
        {
            return new[] { new Dependency.RequestDependency(Dependency.RequestDependencyType.NFC) };
        }

        public override bool IsCancellable()
        {
            return true;
        }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();
            if (!Core.NfcManager.IsAvailable)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NFC_NOT_SUPPORTED, "This device has no NFC reader");
            }
        }

        protected override async Task<NfcScanResponse> ProcessRequest()
        {
            UpdateStatus(string.Empty, true);
            NfcScannedTag tag = await Core.NfcManager.WaitForTag(ScanTimeout, CancellationToken);
            return new NfcScanResponse
            {
                NfcScannedTag = tag
            };
        }
    }

    /// <summary>
    /// A URL another app (or a web sign-in) opened the app with: the core blocker named by its
    /// "token" parameter is released with all the URL's parameters.
    /// </summary>
    public abstract class AbstractParseInterAppCommUrlRequest<C> : AbstractCoreRequest<ParseInterAppCommUrlResponse, C> where C : ISharedCore
    {
        public string InterAppUrl { get; set; } = string.Empty;

        protected Uri ParseInterAppUrl()
        {
            if (!Uri.TryCreate(InterAppUrl, UriKind.Absolute, out Uri uri))
            {
                throw new SharedCoreException(SharedCoreErrorCode.InvalidParameter, "Not a URL the app can handle");
            }
            return uri;
        }

        protected override Task<ParseInterAppCommUrlResponse> ProcessRequest()
        {
            Uri uri = ParseInterAppUrl();
            Dictionary<string, string> parameters = WebParseHelpers.DecodeQueryParameters(uri);
            if (parameters.TryGetValue("token", out string token))
            {
                Core.Coreblockers.ReleaseCoreBlocker(token, parameters);
            }
            else
            {
                Logger.Debug(GetType().Name, $"URL {uri.Scheme}://{uri.Host} names no waiting session");
            }
            return Task.FromResult(new ParseInterAppCommUrlResponse());
        }
    }

    public class ParseInterAppCommUrlRequest : AbstractParseInterAppCommUrlRequest<ISharedCore>
    {
    }

    /// <summary>
    /// Signing in through a second factor outside the app (SITHS, SAML): the subclass runs the
    /// sign-in and waits at most AuthenticationTimeout for it.
    /// </summary>
    public abstract class AbstractAuthenticateTwoFactorSessionRequest<C> : AbstractActivatedLicenseRequest<AuthenticateTwoFactorSessionResponse, C> where C : ISharedCore
    {
        public TimeSpan AuthenticationTimeout { get; set; } = TimeSpan.FromSeconds(120);

        /// <summary>
        /// The resource already signed in, if any (empty for a new sign-in).
        /// </summary>
        public string CurrentResourceId { get; set; } = string.Empty;

        protected abstract Task<AuthenticateTwoFactorSessionResponse> PerformAuthentication();

        protected override Task<AuthenticateTwoFactorSessionResponse> ProcessRequest()
        {
            return PerformAuthentication();
        }
    }

    /// <summary>
    /// SAML sign-in: the identity provider's page (the InitiateSamlSsoUrl setting, with the app's
    /// callback) is handed to the app through SessionStartedEvent; the provider then opens the
    /// callback "{appScheme}://callback?token=SamlSession&amp;samlToken=..." and the SAML token is
    /// exchanged with the server through FinalizeSamlServerAuthentication.
    /// </summary>
    public abstract class AbstractAuthenticateSamlSessionRequest : AbstractAuthenticateTwoFactorSessionRequest<ISharedCore>
    {
        public const string CORE_BLOCKER_TOKEN = "SamlSession";
        public const string SAML_TOKEN_PARAMETER = "samlToken";

        public class FinalizeSamlServerAuthenticationResponse
        {
            public string ResourceId { get; set; } = string.Empty;
            public string SessionToken { get; set; } = string.Empty;
            public string DataEncryptionKey { get; set; } = string.Empty;
        }

        private readonly string appScheme;

        protected AbstractAuthenticateSamlSessionRequest(string appScheme)
        {
            this.appScheme = appScheme;
        }

        /// <summary>
        /// Exchanges the SAML token with the server.
        /// </summary>
        public Func<string, Task<FinalizeSamlServerAuthenticationResponse>> FinalizeSamlServerAuthentication { get; set; }

        /// <summary>
        /// The provider page to show (for example in a web view).
        /// </summary>
        public event Action<string> SessionStartedEvent;

        /// <summary>
        /// The sign-in ended; true when it succeeded.
        /// </summary>
        public event Func<object, bool, Task> SessionStoppedEvent;

        protected abstract Task<ServerConnectionState> VerifyServerContact();

        protected override async Task<AuthenticateTwoFactorSessionResponse> PerformAuthentication()
        {
            if (await VerifyServerContact() != ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCoreErrorCode.NoServerContactError, "SAML sign-in needs the server");
            }

            string initiateUrl = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.InitiateSamlSsoUrl);
            if (string.IsNullOrWhiteSpace(initiateUrl))
            {
                throw new SharedCoreException(SharedCoreErrorCode.NotSet, "No SAML sign-in address is set");
            }

            string callbackUrl = $"{appScheme}://callback?token={CORE_BLOCKER_TOKEN}";
            string serviceProviderUrl = initiateUrl + (initiateUrl.Contains("?") ? "&" : "?") + "callbackUrl=" + Uri.EscapeDataString(callbackUrl);

            TaskCompletionSource<string> samlToken = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Core.Coreblockers.RegisterCoreBlocker(CORE_BLOCKER_TOKEN, arguments =>
            {
                arguments.TryGetValue(SAML_TOKEN_PARAMETER, out string token);
                samlToken.TrySetResult(token);
            });

            bool success = false;
            try
            {
                SessionStartedEvent?.Invoke(serviceProviderUrl);

                Task finished = await Task.WhenAny(samlToken.Task, Task.Delay(AuthenticationTimeout, CancellationToken));
                if (finished != samlToken.Task)
                {
                    throw new SharedCoreException(HasBeenCancelled ? SharedCoreErrorCode.Cancelled : SharedCoreErrorCode.Timeout, "The SAML sign-in did not finish");
                }

                string token = samlToken.Task.Result;
                if (string.IsNullOrWhiteSpace(token))
                {
                    throw new SharedCoreException(SharedCoreErrorCode.LOGIN_FAILED, "The identity provider returned no SAML token");
                }

                if (FinalizeSamlServerAuthentication == null)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.NotImplemented, "No way to finish the SAML sign-in with the server");
                }

                FinalizeSamlServerAuthenticationResponse finalized = await FinalizeSamlServerAuthentication(token);
                if (finalized == null || string.IsNullOrWhiteSpace(finalized.SessionToken))
                {
                    throw new SharedCoreException(SharedCoreErrorCode.LOGIN_FAILED, "The server did not accept the SAML token");
                }

                success = true;
                return new AuthenticateTwoFactorSessionResponse
                {
                    ResourceId = finalized.ResourceId,
                    SessionToken = finalized.SessionToken,
                    DataEncryptionKey = finalized.DataEncryptionKey,
                    MustChangePassword = false
                };
            }
            finally
            {
                Core.Coreblockers.UnregisterCoreblocker(CORE_BLOCKER_TOKEN);
                Func<object, bool, Task> stopped = SessionStoppedEvent;
                if (stopped != null)
                {
                    await stopped(this, success);
                }
            }
        }

        public override bool IsCancellable()
        {
            return true;
        }
    }

    /// <summary>
    /// Checks this app version against the allowed versions last fetched from the licence server
    /// (UpdateAllowedSoftwareVersionsRequest).
    /// </summary>
    public class CheckAllowedSoftwareVersionsRequest : AbstractCoreRequest<AllowedSoftwareVersionsResponse, ISharedCore>
    {
        protected override Task<AllowedSoftwareVersionsResponse> ProcessRequest()
        {
            return Task.FromResult(AllowedSoftwareVersions.Evaluate(Core));
        }
    }

    /// <summary>
    /// Fetches the allowed app versions from the licence server and stores them; when the server
    /// cannot be asked, the versions stored before are used.
    /// </summary>
    public class UpdateAllowedSoftwareVersionsRequest : AbstractCoreRequest<AllowedSoftwareVersionsResponse, ISharedCore>
    {
        protected override async Task<AllowedSoftwareVersionsResponse> ProcessRequest()
        {
            try
            {
                JsonAllowedSoftwareVersionsResponse versions = await new LicenseServerConnector().GetAllowedSoftwareVersions(Core.AppVersion);
                await Core.Settings.UpdateCoreSetting(AllowedSoftwareVersions.MinimumVersion, versions.MinimumVersion ?? string.Empty);
                await Core.Settings.UpdateCoreSetting(AllowedSoftwareVersions.RecommendedVersion, versions.RecommendedVersion ?? string.Empty);
            }
            catch (SharedCoreException e)
            {
                Logger.Warn(nameof(UpdateAllowedSoftwareVersionsRequest), $"Allowed versions not updated: {e.Message}");
            }
            return AllowedSoftwareVersions.Evaluate(Core);
        }
    }

    internal static class AllowedSoftwareVersions
    {
        internal static readonly CoreSettingType MinimumVersion = new CoreSettingType("RenritoSystems_MinimumSoftwareVersion", "MinimumSoftwareVersion", string.Empty, typeof(string));
        internal static readonly CoreSettingType RecommendedVersion = new CoreSettingType("RenritoSystems_RecommendedSoftwareVersion", "RecommendedSoftwareVersion", string.Empty, typeof(string));

        internal static AllowedSoftwareVersionsResponse Evaluate(ISharedCore core)
        {
            SoftwareVersion current = SoftwareVersion.Build(core.AppVersion);
            SoftwareVersion minimum = SoftwareVersion.Build(core.Settings.GetCoreSetting<string>(MinimumVersion));
            SoftwareVersion recommended = SoftwareVersion.Build(core.Settings.GetCoreSetting<string>(RecommendedVersion));

            return new AllowedSoftwareVersionsResponse
            {
                HasObsoleteVersion = current.IsValid && minimum.IsValid && minimum.IsHigher(current),
                HasDeprecatedVersion = current.IsValid && recommended.IsValid && recommended.IsHigher(current)
            };
        }
    }
}

namespace SharedCore
{
    /// <summary>
    /// Asks the installation source (app store) whether a newer app version is offered.
    /// </summary>
    public class CheckApplicationSoftwareUpdateRequest : Request.AbstractCoreRequest<CheckApplicationSoftwareUpdateResponse, ISharedCore>
    {
        protected override async Task<CheckApplicationSoftwareUpdateResponse> ProcessRequest()
        {
            if (Core.NativeImplementations == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.GeneralNotSupported, "No installation source to ask");
            }

            return new CheckApplicationSoftwareUpdateResponse
            {
                UpgradeInformation = await Core.NativeImplementations.CheckForSoftwareUpgrade()
            };
        }
    }
}

namespace SharedCore.Device
{
    /// <summary>
    /// Starts installing the offered app version through the installation source.
    /// </summary>
    public class UpdateApplicationSoftwareRequest : Request.AbstractCoreRequest<UpdateApplicationSoftwareResponse, ISharedCore>
    {
        public SoftwareUpgradeInformation SoftwareUpgradeInformation { get; set; }

        protected override async Task<UpdateApplicationSoftwareResponse> ProcessRequest()
        {
            if (SoftwareUpgradeInformation == null || !SoftwareUpgradeInformation.VersionAvailable)
            {
                throw new SharedCoreException(SharedCoreErrorCode.MissingRequestParameter, "No offered version to install");
            }
            if (Core.NativeImplementations == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.GeneralNotSupported, "No installation source");
            }

            await Core.NativeImplementations.StartSoftwareUpgrade(SoftwareUpgradeInformation);
            return new UpdateApplicationSoftwareResponse();
        }
    }
}
