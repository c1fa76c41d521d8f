/*
 * Accepts deep links to the client locks screen, checks them, and opens the client's digital key
 * tab. A link can be handled at once with HandleDeepLink or stored with SetPendingDeepLink and run
 * later by HandlePendingDeepLink, which holds one link at a time so a newer one replaces the
 * older. Handling checks the domain and path, then the user's permissions and whether the core is
 * busy, clears the navigation stack, looks the client up by the clientid query value, and builds
 * and pushes the detail page.
 */
using System;
using System.Threading.Tasks;
using SharedCore.ApplicationConfiguration;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.Navigation;
using DalviDex;
using DalviDex.AssistedLiving.Model;
using TellaRen;
using QuabeLio.Pages.DigitalKey;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.DigitalKey;

namespace QuabeLio.Deeplinks
{
    public class DeepLinkManager
    {
        private const string DEBUG_TAG = "DeepLinkManager";
        private const string HOMECARE_CLIENT_LOCKS = "/homecare/client/locks";
        private const string CLIENT_LOCKS = "/client/locks";

        private readonly INavigationService navigation;
        private readonly RenritoPhoneCoreApi core;
        private readonly string baseUrl;

        private Uri? pendingUri;

        internal DeepLinkManager(INavigationService navigation, RenritoPhoneCoreApi core)
        {
            this.navigation = navigation;
            this.core = core;
            // Read once here, so a later change to the configured domain does not affect this
            // instance.
            baseUrl = core.Configuration.DeepLink.DeepLinkDomain;
        }

        /// <summary>
        /// Verify that the deep link is supported and valid
        /// </summary>
        /// <param name="url">The deep link url</param>
        /// <returns>True if the deep link is supported, false otherwise</returns>
        public bool VerifyDeepLink(Uri url)
        {
            // Compares the full string form, scheme included, against the configured domain as a
            // prefix.
            if (!url.ToString().StartsWith(baseUrl))
            {
                Logger.Warn(DEBUG_TAG, "Base url is not supported");
                return false;
            }

            var absolutePath = url.AbsolutePath;

            // Only these two exact paths pass; the query is not inspected here.
            if (absolutePath == HOMECARE_CLIENT_LOCKS || absolutePath == CLIENT_LOCKS)
            {
                return true;
            }

            Logger.Warn(DEBUG_TAG, "Absolute path is not supported");
            return false;
        }

        public void SetPendingDeepLink(Uri uri)
        {
            // The query is passed through MaskWithStars before logging, while scheme, host and
            // path are logged as they are.
            Logger.Info(DEBUG_TAG,
                "Setting pending deep link. Uri: " + uri.Scheme + "://" +
                uri.Host + uri.AbsolutePath + uri.Query.MaskWithStars());
            pendingUri = uri;
        }

        public async Task HandlePendingDeepLink()
        {
            if (pendingUri == null)
            {
                Logger.Debug(DEBUG_TAG, "No pending deep link to handle");
                return;
            }

            await HandleDeepLink(pendingUri);
            // Cleared only after handling finishes, so if HandleDeepLink throws the link stays
            // pending for the next call.
            pendingUri = null;
        }

        /// <summary>
        /// Handles the provided deep link
        /// </summary>
        /// <param name="uri">The deep link uri</param>
        public Task HandleDeepLink(Uri uri)
        {
            if (!VerifyDeepLink(uri)) return Task.CompletedTask;

            Logger.Info(DEBUG_TAG,
                "Deep link received. Uri: " + uri.Scheme + "://" +
                uri.Host + uri.AbsolutePath + uri.Query.MaskWithStars());

            // Both accepted paths contain "/client", so after verification this branch is always
            // taken.
            if (uri.AbsolutePath.Contains("/client"))
            {
                return HandleClient(uri);
            }

            Logger.Warn(DEBUG_TAG, "Absolute path is supported but we don't handle it. Should never happen.");
            return Task.CompletedTask;
        }

        private async Task HandleClient(Uri uri)
        {
            if (uri.AbsolutePath.Equals(HOMECARE_CLIENT_LOCKS) || uri.AbsolutePath.Equals(CLIENT_LOCKS))
            {
                // The user must be authorized for assisted living and have digital key management
                // enabled; a locksmith user is turned away even when both hold.
                if (!core.AssistedLivingManager.Authorization.IsAuthorized ||
                    !core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled ||
                    core.DigitalKeyManager.Authorization.Permissions.IsLocksmithEnabled)
                {
                    Logger.Info(DEBUG_TAG, "Not authorized for deep link");
                    return;
                }

                // A busy core shows an alert and the link is dropped, not stored as pending.
                if (core.IsProcessingForegroundRequest)
                {
                    Logger.Info(DEBUG_TAG, "Busy processing foreground request, aborting");
                    await navigation.ShowAlert(SharedResource.TextHomeCareIsBusy);
                    return;
                }

                try
                {
                    // Popups and the stack are cleared before the client id is checked, so a link
                    // missing clientid still leaves the user at the root page with an alert.
                    await navigation.PopAllPopupAsync();
                    await navigation.PopToRootAsync();

                    var parameters = WebParseHelpers.DecodeQueryParameters(uri);

                    // Example: path "/client/locks" with query clientid=abc yields clientId "abc";
                    // an absent, empty or whitespace value aborts.
                    if (!parameters.TryGetValue("clientid", out var clientId) || string.IsNullOrWhiteSpace(clientId))
                    {
                        Logger.Debug(DEBUG_TAG, "SyncId is missing, aborting");
                        await navigation.ShowAlert(SharedResource.ExceptionMissingVitalInformation);
                        return;
                    }

                    var client =
                        await core.AssistedLivingManager.Model.GetClientBySyncId(
                            clientId);

                    if (client == null)
                    {
                        Logger.Debug(DEBUG_TAG, "Client is missing, aborting");
                        await navigation.ShowAlert(SharedResource.ExceptionMissingVitalInformation);
                        return;
                    }

                    var coreToken = await SharedUI.SharedAppUI.AppToken();

                    // Both view models finish initializing before the page is built and its own
                    // initialization awaited, so the page is complete when pushed.
                    var model = new ClientDetailViewModel(navigation, core, coreToken, client,
                        VelriVex.Enums.ClientDetailTab.DigitalKey);
                    await model.Init();
                    var clientModel = new LockViewModel(client, navigation, core, coreToken);
                    await clientModel.Init();

                    var page = new ClientDetailPage(navigation, core, model, clientModel);
                    await page.InitializePage();

                    await navigation.PushAsync(page);
                }
                catch (Exception ex)
                {
                    // Failures from any step inside the try are only logged; the user gets no
                    // alert.
                    Logger.Error(DEBUG_TAG, $"Unhandled exception when handling client deep link. Message: {ex}",
                        ex);
                }
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "Absolute path is not supported");
            }
        }
    }
}
