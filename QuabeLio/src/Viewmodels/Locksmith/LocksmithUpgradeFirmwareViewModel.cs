/*
 * Lets a locksmith pick a firmware file for one selected lock and start its upgrade. The
 * constructor builds filtered views of the firmware manager's downloaded and to-download lists.
 * Each view keeps only entries that FilterLockCompliantFirmware accepts for SelectedLock. The
 * constructor also subscribes to update events for that lock. Init refuses the screen when the
 * current workspace's lock access schedules deny it. The upgrade command asks for confirmation,
 * then picks a helper method by lock protocol, B3 FOTA availability and firmware content type,
 * while OnLockUpdated refetches the lock so the shown versions refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using VelriVex.Helpers;
using SharedCore;
using SharedCore.Helpers;
using SharedCore.Model;
using EventManager = SharedCore.Model.EventManager;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Popup;
using TellaRen;

namespace QuabeLio.Viewmodels.Locksmith
{
    public class LocksmithUpgradeFirmwareViewModel : LocksmithHandleFirmwareViewModel
    {
        /// <summary>
        /// Built from the same lock, holder id, navigation, core and token as this view model;
        /// every upgrade path in PerformFirmwareUpgrade runs through it.
        /// </summary>
        protected readonly FirmwareUpgradeHelpers firmwareUpgradeHelpers;

        private Lock _selectedLock;

        public LocksmithUpgradeFirmwareViewModel(Lock selectedLock, string objectHolderId, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "")
            : base(navigation, core, coreToken)
        {
            this.firmwareUpgradeHelpers = new FirmwareUpgradeHelpers(selectedLock, objectHolderId, navigation, core, coreToken);
            this._selectedLock = selectedLock;
            this.SelectedObjectHolderId = objectHolderId;
            this.Title = SharedResource.TextSelectFirmvare;
            this.PageAutomationId = AutomationIds.HomeCare.Locksmith.UpgradeFirmwarePage.Page;

            // The action returns a task that Command cannot await, so it is handed to
            // ForgetOrThrow; the second lambda blocks execution while IsBusy is true.
            PerformFirmwareUpgradeCommand = new Command(
                (parameter) => PerformFirmwareUpgrade(parameter).ForgetOrThrow(),
                (parameter) => !this.IsBusy
            );

            // Firmwares are filtered based on Lock here.
            DownloadedFirmwares = new ConcurrentObservableSubsetList<FirmwareFile>(core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares, (firmware) => FirmwareHelpers.FilterLockCompliantFirmware(firmware, SelectedLock))
            {
                Name = core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares.Name,
                Comparer = core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares.Comparer
            };
            // Same lock filter as the downloaded list; Name and Comparer are copied from the
            // source list so the subset presents and orders itself like it.
            FirmwaresToDownload = new ConcurrentObservableSubsetList<FirmwareFile>(core.DigitalKeyManager.FirmwareManager.FirmwaresToDownload, (firmware) => FirmwareHelpers.FilterLockCompliantFirmware(firmware, SelectedLock))
            {
                Name = core.DigitalKeyManager.FirmwareManager.FirmwaresToDownload.Name,
                Comparer = core.DigitalKeyManager.FirmwareManager.FirmwaresToDownload.Comparer
            };

            // Only Updated events for this lock's ObjectId reach OnLockUpdated.
            core.DigitalKeyManager.Model.EventManager.ListenFor<Lock>(this, EventManager.EventType.Updated, SelectedLock.ObjectId, OnLockUpdated, false);

            this.ShowRemoveButton = false;
        }

        public Command PerformFirmwareUpgradeCommand { get; }

        public Lock SelectedLock
        {
            get
            {
                return _selectedLock;
            }
            // Only this view model can replace the lock, which it does in OnLockUpdated.
            private set
            {
                _selectedLock = value;
                // The two version properties are computed from SelectedLock, so they need explicit
                // notifications here or bound views keep showing the old versions.
                OnPropertyChanged(nameof(this.SelectedLockSoftwareVersion));
                OnPropertyChanged(nameof(this.SelectedLockBootloaderVersion));
            }
        }

        public SoftwareVersion SelectedLockSoftwareVersion => SelectedLock.SoftwareVersion;
        public SoftwareVersion SelectedLockBootloaderVersion => SelectedLock.BootloaderVersion;

        public string SelectedObjectHolderId { get; }

        /// <summary>
        /// Base initialisation runs first. Any schedule state other than the two denied values lets
        /// Init finish normally.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();

            // The current workspace's active schedules decide whether this screen may be used. The
            // two denied results abort Init with an exception.
            var state = await core.DigitalKeyManager.CurrentWorkspace.EvaluateLockAccessSchedule(core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules);

            if (state == LockAccessScheduleState.DeniedAccordningToSchedule)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccessByLockAccessSchedule);
            }

            if (state == LockAccessScheduleState.DeniedUnableToVerifyTime)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccessByLockAccessScheduleTimeValidationFailed);
            }
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            // Makes bound controls re-query the !IsBusy predicate; without it a button would keep
            // its old enabled state.
            PerformFirmwareUpgradeCommand.ChangeCanExecute();
        }

        /// <summary>
        /// A parameter that is not a FirmwareFile, including null, does nothing and leaves IsBusy
        /// untouched.
        /// </summary>
        private async Task PerformFirmwareUpgrade(object parameter)
        {
            if (parameter is FirmwareFile selectedFirmware)
            {
                // Set before the question is shown, so the command stays disabled while the popup
                // and the upgrade are in progress.
                this.IsBusy = true;

                // The message pairs the firmware name with the lock's serial number, for example
                // "<firmware name> --> <serial>?".
                bool shouldUpgrade = await navigation.AskQuestion(SharedResource.TextDoYouWantToUpdate, $"{selectedFirmware.Name} --> {SelectedLock.SerialNumber}?",
                    hightlightedButtons: QuestionPopupPage.Buttons.Both);

                if (shouldUpgrade)
                {
                    // Branches are tried in order. A Tyra lock with B3 FOTA enabled in CoreInfo
                    // and supported by the lock lets the user choose a transfer type for full
                    // Firmware content. A null CoreInfo counts as disabled, because the ?. result
                    // must equal true.
                    if (SelectedLock.Protocol == DalviDex.AssistedLiving.DigitalKey.Model.LockProtocolType.Tyra
                        && core.CoreInfo?.IsB3FotaEnabled == true && SelectedLock.B3FotaSupported && selectedFirmware.ContentType ==
                          FirmwareContentType.Firmware)
                    {
                        var actionSheet = new ActionsheetPopupPage(navigation, SharedResource.TextSelectFirmwareTransferType, "", "");

                        var b3FotaFirmwareUpgradeOption = new ActionsheetSegment(SharedResource.TextFirmwareTransferTypeB3Fota, () => firmwareUpgradeHelpers.DoB3FOTAFirmwareUpgrade(selectedFirmware), null);
                        b3FotaFirmwareUpgradeOption.SetAutomationId(AutomationIds.HomeCare.Locksmith.UpgradeFirmwarePage.B3FotaFirmwareUpgradeOption);
                        actionSheet.AddSegment(b3FotaFirmwareUpgradeOption);

                        var legacyFirmwareUpgradeOption = new ActionsheetSegment(SharedResource.TextFirmwareTransferTypeLegacy, () => firmwareUpgradeHelpers.DoLegacyFirmwareUpgrade(selectedFirmware), null);
                        legacyFirmwareUpgradeOption.SetAutomationId(AutomationIds.HomeCare.Locksmith.UpgradeFirmwarePage.LegacyFirmwareUpgradeOption);
                        actionSheet.AddSegment(legacyFirmwareUpgradeOption);

                        await navigation.PushActionsheetAsync(actionSheet, true);
                    }
                    else if (SelectedLock.Protocol == DalviDex.AssistedLiving.DigitalKey.Model.LockProtocolType.Tyra
                        && core.CoreInfo?.IsB3FotaEnabled == true && SelectedLock.B3FotaSupported && selectedFirmware.ContentType == FirmwareContentType.BootloaderOnly)
                    {
                        await firmwareUpgradeHelpers.DoB3FOTAFirmwareUpgrade(selectedFirmware);
                    }
                    else if (SelectedLock.Protocol == DalviDex.AssistedLiving.DigitalKey.Model.LockProtocolType.Gunhild)
                    {
                        await firmwareUpgradeHelpers.DoGunhildFirmwareUpgrade(selectedFirmware);
                    }
                    else
                    {
                        // Reached by every remaining case, including Tyra locks without B3 FOTA
                        // and Tyra content types not matched above.
                        await firmwareUpgradeHelpers.DoLegacyFirmwareUpgrade(selectedFirmware);
                    }
                }
                // Also reached when the user declines the question.
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// The model type and event type are ignored; the lock is fetched again by objectId with
        /// coreToken. When the response holds no lock, the current SelectedLock is kept.
        /// </summary>
        private async Task OnLockUpdated(Type modelType, EventManager.EventType eventType, string objectId)
        {

            var request = new GetLockByObjectIdRequest { Token = coreToken, LockId = objectId };
            var response = await core.ProcessRequest<GetLockByObjectIdRequest, GetLocksResponse>(request);
            var newLock = response.Locks.FirstOrDefault();

            if (newLock != null)
            {
                this.SelectedLock = newLock;
            }
        }
    }
}
