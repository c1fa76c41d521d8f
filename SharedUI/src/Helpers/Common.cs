/*
 * Runs a manual check for an application update: it shows progress, asks the core for upgrade
 * information, and then either opens the update page modally or tells the user that none is
 * available. Any exception is caught and classified into an outcome. It is then logged and shown
 * as an error alert once the progress indicator is hidden, so the caller never receives it. Every
 * run reports one analytics event with the outcome and the installation source.
 */
using System;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using SharedResources.Resources;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;

namespace SharedUI.Helpers
{
    public static class Common
    {
        private const string DEBUG_TAG = nameof(Common);

        public static async Task CheckSoftwareUpdate(INavigationService navigation, ISharedCore core)
        {
            Exception softwareLookupException = null;
            var checkApplicationSoftwareRequest = new CheckApplicationSoftwareUpdateRequest();
            var checkApplicationSoftwareDict = new System.Collections.Generic.Dictionary<string, string>();

            try
            {
                await navigation.ShowProgress(SharedResource.TextCheckingForAppUpdates);

                var upgradeResponse =
                    await core.ProcessRequest<CheckApplicationSoftwareUpdateRequest,
                        CheckApplicationSoftwareUpdateResponse>(checkApplicationSoftwareRequest);

                // A null UpgradeInformation counts as no update, because the null-conditional
                // result equals true only when a version is flagged as available.
                if (upgradeResponse.UpgradeInformation?.VersionAvailable == true)
                {
                    checkApplicationSoftwareDict.Add("Outcome", "Version available");

                    Logger.Info(DEBUG_TAG, $"New software found, pushing update page...");

                    var newViewModel = new SoftwareUpdateViewModel(navigation, core);
                    // The view model and the page are both initialized before the push, so the
                    // modal page opens already initialized.
                    await newViewModel.Init();
                    var softwarePage = new SoftwareUpdatePage(navigation, newViewModel,
                        upgradeResponse.UpgradeInformation);
                    await softwarePage.InitializePage();
                    await navigation.PushModalAsync(softwarePage);
                }
                else
                {
                    checkApplicationSoftwareDict.Add("Outcome", "No version available");

                    Logger.Info(DEBUG_TAG, $"No new software found...");

                    await navigation.ShowAlert(SharedResource.TextNoUpdateAvailable);
                }
            }
            catch (Exception ex)
            {
                //Depending on the error code Software Updates can return different errors
                if (ex is SharedCoreException sharedCoreException && sharedCoreException.GetEnumErrorCode() ==
                    SharedCoreErrorCode.NetworkConnectionServerTimeoutError)
                {
                    // The indexer is used instead of Add because Outcome may already be set when
                    // the failure happens after the success branch began, for example during Init;
                    // Add would throw on the duplicate key.
                    checkApplicationSoftwareDict["Outcome"] = "No server contact";
                }
                else if (ex is SharedCoreException notSupportedCoreException && notSupportedCoreException.GetEnumErrorCode() ==
                    SharedCoreErrorCode.GeneralNotSupported)
                {
                    checkApplicationSoftwareDict["Outcome"] = "Function not supported";
                }
                else
                {
                    checkApplicationSoftwareDict["Outcome"] = "Unexpected error";
                }

                Logger.Error(DEBUG_TAG, $"Unhandled exception during UpdateApplicationRequest. {ex}", ex);
                softwareLookupException = ex;
            }
            finally
            {
                // InstallationSource is added only here, once per run, so Add cannot collide; the
                // event is sent on success and failure alike.
                checkApplicationSoftwareDict.Add("InstallationSource", core.NativeImplementations.GetInstallationSourceType().ToString());
                core.Analytics.TrackEvent("Manual check for Update", checkApplicationSoftwareDict);

                await navigation.HideProgress();
                //Alert is delayed because we want to open it when the progress popup is closed
                if (softwareLookupException != null)
                {
                    await navigation.ShowErrorAlert(softwareLookupException);
                }
            }
        }
    }
}
