/*
 * Shows the firmware files already downloaded and those still available, and lets the user delete
 * or download one by sending a request to the core. Both lists are taken from the core's firmware
 * manager, and this class never refreshes or edits them itself. Each command runs an async handler
 * that sets IsBusy, sends a request carrying coreToken, and then clears IsBusy. OnIsBusyChanged
 * re-evaluates both commands, so neither can start while the other is running.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.Resources;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using TellaRen;

namespace QuabeLio.Viewmodels.Locksmith {
    public class LocksmithHandleFirmwareViewModel : HomeCareViewModel {
        private const string DEBUG_TAG = nameof(LocksmithHandleFirmwareViewModel);
        
        public LocksmithHandleFirmwareViewModel(INavigationService navigation, RenritoPhoneCoreApi core,
            string coreToken = "") :
            base(navigation, core, coreToken) {
            Title = SharedResource.TabFirmware;
            PageAutomationId = SharedResources.AutomationIds.AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.Page;
            // The handlers are started without being awaited, so the `!IsBusy` can-execute check
            // is what keeps a second tap from starting another request while one is still in
            // flight.
            RemoveFirmwareCommand = new Command(parameter => { RemoveFirmware(parameter).ForgetOrThrow(); },
                parameter => !IsBusy);
            DownloadFirmwareCommand = new Command(parameter => { DownloadFirmware(parameter).ForgetOrThrow(); },
                parameter => !IsBusy);
            DownloadedFirmwares = core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares;
            FirmwaresToDownload = core.DigitalKeyManager.FirmwareManager.FirmwaresToDownload;
        }

        public ConcurrentObservableList<FirmwareFile> DownloadedFirmwares { get; protected set; }
        public ConcurrentObservableList<FirmwareFile> FirmwaresToDownload { get; protected set; }

        public Command RemoveFirmwareCommand { get; }
        public Command DownloadFirmwareCommand { get; }

        public string PageAutomationId { get; protected set; }

        public virtual bool ShowRemoveButton { get; protected set; } = true;

        /// <summary>
        /// Without these ChangeCanExecute calls, bound buttons would keep the enabled state they
        /// had before IsBusy changed.
        /// </summary>
        protected override async Task OnIsBusyChanged() {
            await base.OnIsBusyChanged();
            RemoveFirmwareCommand.ChangeCanExecute();
            DownloadFirmwareCommand.ChangeCanExecute();
        }

        /// <summary>
        /// A parameter that is not a FirmwareFile does nothing. IsBusy is set before the
        /// confirmation question, so both commands stay disabled while the dialog is open.
        /// Declining skips the request but still clears IsBusy.
        /// </summary>
        private async Task RemoveFirmware(object parameter) {
            if(parameter is FirmwareFile file) {
                IsBusy = true;
                if(await navigation.AskQuestion(SharedResource.TextQuestion, $"{SharedResource.TextDelete}: {file.Name}")) {
                    try {
                        RemoveFirmwareContentRequest request = new(){FileUUID = file.UUID};
                        request.Token = coreToken;
                        await core.ProcessRequest<RemoveFirmwareContentRequest, RemoveFirmwareContentResponse>(request);
                    } catch(Exception ex) {
                        Logger.Error(DEBUG_TAG, $"Failed to remove firmware, Message: {ex}", ex);
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// The response is not used here. Both success and failure end in the finally block, so the
        /// progress indicator is hidden and IsBusy is cleared whichever way the request ends.
        /// </summary>
        private async Task DownloadFirmware(object parameter) {
            if(parameter is FirmwareFile file) {
                IsBusy = true;
                await navigation.ShowProgress($"{SharedResource.TextGettingFirmware} {file.Name}", false);
                try {
                    DownloadFirmwareContentRequest request = new(){FirmwareFileId = file.UUID};
                    request.Token = coreToken;
                    await core.ProcessRequest<DownloadFirmwareContentRequest, GetFirmwareResponse>(request);
                } catch(Exception ex) {
                    Logger.Error(DEBUG_TAG, $"Failed to download firmware, Message: {ex}", ex);
                    // The exception is logged and also shown to the user before the finally block
                    // runs.
                    await navigation.ShowErrorAlert(ex);
                } finally {
                    await navigation.HideProgress();
                    IsBusy = false;
                }
            }
        }
    }
}
