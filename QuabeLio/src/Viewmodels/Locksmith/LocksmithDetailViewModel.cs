/*
 * Backs a detail screen for one lock in locksmith mode. The constructor sets visibility flags from
 * the lock's protocol, firmware version, battery resistor support and special features. It also
 * subscribes to workspace schedule and battery events and to model Updated events for locks, and
 * builds commands that are disabled while IsBusy is true. Init fills the connection status. Lock
 * and unlock pick one of three operation helpers from Disconnected and Category, then run the
 * critical Gunhild firmware check. Event handlers replace SelectedLock, whose setter re-raises the
 * derived properties, and Dispose removes the three subscriptions the constructor made.
 */
using SharedUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.EventManager;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using static SharedUI.SharedControls;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using TellaRen;
using TellaRen.Exceptions;
using VelriVex.Appearance;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using VelriVex.Helpers;
using QuabeLio.Pages.LockSmith;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace QuabeLio.Viewmodels.Locksmith
{
    using Common = VelriVex.Helpers.Common;
    /// <summary>
    /// navigation, core and coreToken are not declared here; they are handed to HomeCareViewModel
    /// by the constructor and used from there, as are IsBusy and OnIsBusyChanged.
    /// </summary>
    public class LocksmithDetailViewModel : HomeCareViewModel
    {
        /// <summary>
        /// Built for the same lock and holder as this view model;
        /// CheckAndHandleCriticalFirmwareUpgrade uses it after every lock and unlock.
        /// </summary>
        protected readonly FirmwareUpgradeHelpers firmwareUpgradeHelpers;
        
        #region Fields

        /// <summary>
        /// Tag passed to every Logger call in this class, so log lines from this screen can be
        /// grouped.
        /// </summary>
        private const string DEBUG_TAG = "LocksmithDetailViewModel";

        /// <summary>
        /// The item placed in DeviceControlItems by the constructor; OnLockUpdated refreshes it
        /// with the lock that was read again from core.
        /// </summary>
        private readonly DeviceControlItem deviceControlItem;
        /// <summary>
        /// Backing field for SelectedLock; assign through the property so the derived properties
        /// are re-raised.
        /// </summary>
        private Lock selectedLock;
        private bool batteryPowered;
        private bool showDepassivation;
        private bool showReferenceDrive;
        private bool showEnableUsbInterface;
        private bool showLockSettings;
        private bool showFactoryReset;
        /// <summary>
        /// Empty until UpdateConnectionStatus runs, which keeps ShowConnectionStatus false until
        /// Init completes.
        /// </summary>
        private string connectionStatus;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here: SelectedLock must be assigned before SerialNumber, the flags and the
        /// device control item read from it, and the commands are created last, after all state
        /// they touch exists.
        /// </summary>
        public LocksmithDetailViewModel(Lock selectedLock, string objectHolderId, INavigationService navigation, TellaRen.RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {
            // Written to the field, not the property, so no change notification is raised before
            // the page binds.
            connectionStatus = string.Empty;
            firmwareUpgradeHelpers = new FirmwareUpgradeHelpers(selectedLock, objectHolderId, navigation, core, coreToken);
            // The setter raises FirmwareVersion, HardwareVersion, connect/disconnect visibility
            // and the other lock-derived properties for the first time.
            this.SelectedLock = selectedLock;
            this.SelectedObjectHolderId = objectHolderId;
            // Captured once; later replacements of SelectedLock by events do not change
            // SerialNumber or Title.
            this.SerialNumber = this.SelectedLock.SerialNumber;
            this.Title = this.SerialNumber;
            this.ShowLockSettings = true;
            this.BatteryPowered = this.SelectedLock.BatteryPowered;
            // Shown only for firmware major version 13 on locks without battery resistor support;
            // for example 13.x with BatteryResistorSupported false gives true, while 14.x or a
            // 13.x lock with the resistor gives false.
            this.ShowDepassivation = this.SelectedLock.SoftwareVersion.Major is 13 && !this.SelectedLock.BatteryResistorSupported;
            LockModelType lockModel = LockHelpers.GetLockModel(selectedLock);
            // Reference drive is offered for Gunhild and Tyra protocols and hidden for every other
            // protocol.
            this.ShowReferenceDrive = this.SelectedLock.Protocol == LockProtocolType.Gunhild || this.SelectedLock.Protocol == LockProtocolType.Tyra;
            // USB enabling needs both a Gunhild lock and special features switched on in
            // SpecialFeaturesContext.
            this.ShowEnableUsbInterface = this.SelectedLock.Protocol == LockProtocolType.Gunhild &&
                                          this.SpecialFeaturesContext.SpecialFeaturesEnabled;
            // Factory reset is offered for every protocol except Gunhild.
            this.ShowFactoryReset = this.SelectedLock.Protocol != LockProtocolType.Gunhild;
            // Each schedule state change re-raises HasScheduleAccess; the handler is removed again
            // in Dispose.
            this.core.DigitalKeyManager.CurrentWorkspace.LockAccessScheduleStateChanged += this.ActiveWorkspace_LockAccessScheduleStateChanged;
            // Arrival and departure button overrides are turned off on this item, and the
            // collection below holds just this one item.
            this.deviceControlItem = DeviceControlItem.CreateDeviceControlItem(this.SelectedLock, this.SelectedObjectHolderId, true);
            this.deviceControlItem.OverrideArrivalButtonVisibility = false;
            this.deviceControlItem.OverrideDepartureButtonVisibility = false;
            this.DeviceControlItems = new ObservableCollection<DeviceControlItem>
            {
                this.deviceControlItem
            };

            // Listen for battery updates
            this.core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged += ActiveWorkspace_LockBatteryStatusChanged;
            // The handler receives every Lock Updated event and filters by ObjectId itself;
            // Dispose calls StopListen with the same type, event type and id string.
            this.core.DigitalKeyManager.Model.EventManager.ListenFor<Lock>(this, EventType.Updated, string.Empty, OnLockUpdated);
            
            // Every command uses !IsBusy as its CanExecute, and OnIsBusyChanged re-queries each
            // one; the returned Task of the async method is not awaited by Command.
            this.UnlockCommand = new Command(
                () => Unlock(),
                () => !IsBusy);
            
            this.LockCommand = new Command(
                () => Lock(),
                () => !IsBusy);

            this.OpenLockSettingsCommand = new Command(
                () => OpenLockSettings(),
                () => !IsBusy);
            
            this.DoDepassivationCommand = new Command(
                () => DoDepassivation(),
                () => !IsBusy);
            
            this.UpgradeSoftwareCommand = new Command(
                () => UpgradeSoftware(),
                () => !IsBusy);
            
            this.FactoryResetLockCommand = new Command(
                () => FactoryResetLock(),
                () => !IsBusy);
            
            this.ReferenceDriveLockCommand = new Command(
                () => ReferenceDriveLock(),
                () => !IsBusy);
            
            this.RegisterBatteryChangeCommand = new Command(
                () => RegisterBatteryChange(),
                () => !IsBusy);

            this.EnableUsbInterfaceCommand = new Command(
                () => EnableUsbInterface(),
                () => !IsBusy);

            // Connect uses Command like the others, so its CanExecute is refreshed with
            // ChangeCanExecute.
            this.ConnectLockCommand = new Command(
                () => ConnectLockClicked(), 
                () => !IsBusy
                );

            // Disconnect uses AsyncCommand, which is why OnIsBusyChanged refreshes it with
            // RaiseCanExecuteChanged instead of ChangeCanExecute.
            this.DisconnectLockCommand = new AsyncCommand(
                () => DisconnectLockClicked(),
                () => !IsBusy
            );
        }

        #endregion
        /// <summary>
        /// Replaced by the battery and update event handlers; the setter raises the read-only
        /// properties computed from the lock, but not the constructor-set flags such as
        /// BatteryPowered or ShowDepassivation, which keep their first values.
        /// </summary>
        public Lock SelectedLock
        {
            get => selectedLock;
            private set
            {
                selectedLock = value;
                OnPropertyChanged(nameof(FirmwareVersion));
                OnPropertyChanged(nameof(BootloaderVersion));
                OnPropertyChanged(nameof(HardwareVersion));
                OnPropertyChanged(nameof(ConnectionStatus));
                OnPropertyChanged(nameof(ShowConnectLock));
                OnPropertyChanged(nameof(ShowDisconnectLock));
            }
        }
        public string SelectedObjectHolderId { get; }

        public string SerialNumber { get; }

        public SoftwareVersion FirmwareVersion => this.SelectedLock.SoftwareVersion;

        public SoftwareVersion BootloaderVersion => this.SelectedLock.BootloaderVersion;

        /// <summary>
        /// Null, empty or whitespace hardware versions are shown as the generic unknown text.
        /// </summary>
        public string HardwareVersion => String.IsNullOrWhiteSpace(this.SelectedLock.HardwareVersion) ? SharedResource.TextGenericUnknown : this.SelectedLock.HardwareVersion;

        /// <summary>
        /// Disconnect is offered only for door locks that are currently connected.
        /// </summary>
        public bool ShowDisconnectLock => !SelectedLock.Disconnected && SelectedLock.Usage == LockUsage.Door;

        /// <summary>
        /// Connect is offered for every door lock, connected or not; ConnectLockClicked decides
        /// what happens in each case.
        /// </summary>
        public bool ShowConnectLock => SelectedLock.Usage == LockUsage.Door;
        
        /// <summary>
        /// Bound to the device control repeater; the battery handler replaces its contents on the
        /// main thread.
        /// </summary>
        public ObservableCollection<DeviceControlItem> DeviceControlItems { get; set; }

        public bool BatteryPowered
        {
            get => batteryPowered;
            set => SetProperty(ref batteryPowered, value);
        }

        public bool ShowDepassivation
        {
            get => showDepassivation;
            set => SetProperty(ref showDepassivation, value);
        }

        /// <summary>
        /// Is Reference drive functionality supported and will be showned
        /// Supported for Gunhild+
        /// </summary>
        public bool ShowReferenceDrive
        {
            get => showReferenceDrive;
            set => SetProperty(ref showReferenceDrive, value);
        }

        public bool ShowEnableUsbInterface
        {
            get => showEnableUsbInterface;
            set => SetProperty(ref showEnableUsbInterface, value);
        }

        public bool ShowLockSettings
        {
            get => showLockSettings;
            set => SetProperty(ref showLockSettings, value);
        }

        public bool ShowFactoryReset
        {
            get => showFactoryReset;
            set => SetProperty(ref showFactoryReset, value);
        }

        /// <summary>
        /// SetProperty returns true only when the value really changes, so ShowConnectionStatus is
        /// raised only then.
        /// </summary>
        public string ConnectionStatus
        {
            get => connectionStatus;
            set
            {
                if (SetProperty(ref connectionStatus, value))
                {
                    OnPropertyChanged(nameof(ShowConnectionStatus));
                }
            }
        }

        /// <summary>
        /// False for null, empty or whitespace status, which UpdateConnectionStatus produces for
        /// non-door locks.
        /// </summary>
        public bool ShowConnectionStatus =>
            !String.IsNullOrWhiteSpace(ConnectionStatus);

        /// <summary>
        /// True when the workspace has no active lock access schedules (null) or when the active
        /// schedules do not deny access; false only when schedules exist and AccessIsDenied is set.
        /// </summary>
        public bool HasScheduleAccess => core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules == null ||
                                         !core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules
                                             .AccessIsDenied;
        
        #region Commands

        public Command UnlockCommand { get; }
        
        public Command LockCommand { get; }
        
        public Command OpenLockSettingsCommand { get; }
        
        public Command DoDepassivationCommand { get; }
        
        public Command UpgradeSoftwareCommand { get; }
        
        public Command FactoryResetLockCommand { get; }
        
        public Command ReferenceDriveLockCommand { get; }
        
        public Command RegisterBatteryChangeCommand { get; }
        
        public Command EnableUsbInterfaceCommand { get; }
        
        public Command ConnectLockCommand { get; }
        
        public AsyncCommand DisconnectLockCommand { get; }

        #endregion
        
        #region Overrides


        /// <summary>
        /// Computes the connection text, which may require client or location lookups through core.
        /// </summary>
        public override async Task Init()
        {
            await UpdateConnectionStatus();
        }

        /// <summary>
        /// The base handler runs first, then every command re-evaluates !IsBusy so bound buttons
        /// disable while an operation runs and re-enable after it.
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            this.UnlockCommand.ChangeCanExecute();
            this.LockCommand.ChangeCanExecute();
            this.OpenLockSettingsCommand.ChangeCanExecute();
            this.DoDepassivationCommand.ChangeCanExecute();
            this.UpgradeSoftwareCommand.ChangeCanExecute();
            this.FactoryResetLockCommand.ChangeCanExecute();
            this.ReferenceDriveLockCommand.ChangeCanExecute();
            this.RegisterBatteryChangeCommand.ChangeCanExecute();
            this.EnableUsbInterfaceCommand.ChangeCanExecute();
            this.ConnectLockCommand.ChangeCanExecute();
            this.DisconnectLockCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Removes the two workspace handlers and the model event listener that the constructor
        /// registered, using the workspace current at this moment.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.core.DigitalKeyManager.CurrentWorkspace.LockAccessScheduleStateChanged -= this.ActiveWorkspace_LockAccessScheduleStateChanged;
            this.core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged -= ActiveWorkspace_LockBatteryStatusChanged;
            this.core.DigitalKeyManager.Model.EventManager.StopListen<Lock>(this, EventType.Updated, string.Empty);
        }

        #endregion
        
        #region Private Methods
        
        /// <summary>
        /// Sets IsBusy and shows a progress overlay, sends a lock request through the helper that
        /// fits the lock, then checks for a critical firmware upgrade. The helpers close the
        /// progress overlay themselves.
        /// </summary>
        private async Task Lock()
        {
            this.IsBusy = true;
            await this.navigation.ShowProgress($"{SharedResource.TextLocksmithLocking} {SelectedLock.SerialNumber}", false, true);

            // A disconnected lock is always treated as a client lock with an empty client list,
            // whatever its category.
            if (SelectedLock.Disconnected)
            {
                await DoClientLockOperation(SelectedLock, LockControlRequestType.Lock, new List<string>());
            }
            else
            {
                switch (SelectedLock.Category)
                {
                    case LockCategoryType.KeySafeLock:
                    case LockCategoryType.MedicineCabinetLock:
                    {
                        // Key safe and medicine cabinet locks send the command together with the
                        // clients currently connected to the lock.
                        List<string> clients = await Common.GetClientsConnectedToLock(core, coreToken, SelectedLock, SelectedObjectHolderId);
                        await DoClientLockOperation(SelectedLock, LockControlRequestType.Lock, clients);
                        break;
                    }
                    case LockCategoryType.LocationLock:
                    {
                        // Location locks pass the holder id as the location id and no clients.
                        await DoLocationLockOperation(SelectedLock, LockControlRequestType.Lock, SelectedObjectHolderId, new List<string>());
                        break;
                    }
                    case LockCategoryType.ClientLock:
                    {
                        // Client locks look up connected clients and pass the holder id as the
                        // cabinet id to the medicine cabinet helper.
                        List<string> clients = await Common.GetClientsConnectedToLock(core, coreToken, SelectedLock, SelectedObjectHolderId);
                        await DoMedicineCabinetLockOperation(SelectedLock, LockControlRequestType.Lock, SelectedObjectHolderId, clients);
                        break;
                    }
                    default:
                    {
                        // No helper runs in this branch, so the progress overlay has to be closed
                        // here.
                        await this.navigation.ShowErrorAlert("Unknown lock category.");
                        await this.navigation.HideProgress(false);                        
                        break;
                    }
                }
            }
            // Runs after every branch, including the unknown-category one, before IsBusy is
            // cleared.
            await CheckAndHandleCriticalFirmwareUpgrade();
            this.IsBusy = false;
        }

        /// <summary>
        /// Mirrors Lock step for step with LockControlRequestType.Unlock, so a change to one
        /// usually belongs in the other as well.
        /// </summary>
        private async Task Unlock()
        {
            this.IsBusy = true;
            await this.navigation.ShowProgress($"{SharedResource.TextLocksmithUnlocking} {SelectedLock.SerialNumber}", false, true);

            if (SelectedLock.Disconnected)
            {
                await DoClientLockOperation(SelectedLock, LockControlRequestType.Unlock, new List<string>());
            }
            else
            {
                switch (SelectedLock.Category)
                {
                    case LockCategoryType.KeySafeLock:
                    case LockCategoryType.MedicineCabinetLock:
                    {
                        List<string> clients = await Common.GetClientsConnectedToLock(core, coreToken, SelectedLock, SelectedObjectHolderId);
                        await DoClientLockOperation(SelectedLock, LockControlRequestType.Unlock, clients);
                        break;
                    }
                    case LockCategoryType.LocationLock:
                    {
                        await DoLocationLockOperation(SelectedLock, LockControlRequestType.Unlock, SelectedObjectHolderId, new List<string>());
                        break;
                    }
                    case LockCategoryType.ClientLock:
                    {
                        List<string> clients = await Common.GetClientsConnectedToLock(core, coreToken, SelectedLock, SelectedObjectHolderId);
                        await DoMedicineCabinetLockOperation(SelectedLock, LockControlRequestType.Unlock, SelectedObjectHolderId, clients);
                        break;
                    }
                    default:
                    {
                        await this.navigation.ShowErrorAlert($"Unknown lock category.");
                        await this.navigation.HideProgress(false);                        
                        break;
                    }
                }
            }
            await CheckAndHandleCriticalFirmwareUpgrade();
            this.IsBusy = false;
        }

        /// <summary>
        /// Only Gunhild locks with locksmith permission enabled are checked; the &amp;&amp; skips
        /// the availability call otherwise. A critical upgrade is applied only when one is reported
        /// available and a firmware file is actually returned.
        /// </summary>
        private async Task CheckAndHandleCriticalFirmwareUpgrade()
        {
            bool isLocksmithMode = SelectedLock.Protocol == LockProtocolType.Gunhild &&
                                   this.core.DigitalKeyManager.Authorization.Permissions
                                       .IsLocksmithEnabled;

            if (isLocksmithMode && await firmwareUpgradeHelpers.CheckForCriticalUpgradeAvailable())
            {
                FirmwareFile firmware = await firmwareUpgradeHelpers.GetAvailableCriticalFirmware();
                if (firmware is not null)
                {
                    await firmwareUpgradeHelpers.DoGunhildFirmwareUpgrade(firmware);
                }
            }

        }

        /// <summary>
        /// Pauses the core request timer for the duration of the operation and resumes it in
        /// finally, so it restarts even after an exception. Exceptions are logged and alerted
        /// before the progress overlay closes.
        /// </summary>
        private async Task DoClientLockOperation(Lock lockDevice, LockControlRequestType op, List<string> clients)
        {
            bool lockOperationSuccess = false;
            try
            {
                core.RequestTimerPause();
                // The operation runs only when the navigation stack holds an AbstractRenritoPage,
                // since the shared helper works against that page. Otherwise nothing is sent and
                // the progress closes as failed.
                if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is AbstractRenritoPage)
                {
                    LockControlResponse response = await Common.DoClientLockOperation(this.navigation, this.core, coreToken, lockDevice, clients, op);
                    // Success needs all three: a non-null response, not cancelled, and
                    // LockEngineControlSuccessfull; a cancelled response yields false even if the
                    // engine reported success.
                    lockOperationSuccess = response != null && !response.HasBeenCancelled && response.LockEngineControlSuccessfull;
                }
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during client lock operation. Exception:{e}", e);
                await this.navigation.ShowErrorAlert(e);
            }
            finally
            {
                // Closes the overlay with the success flag, which stays false when no page
                // matched, on exception, or on an unsuccessful response.
                await navigation.HideProgress(lockOperationSuccess);
                core.RequestTimerResume();
            }
        }

        /// <summary>
        /// Unlike the client variant, the request timer is not paused. The exception is held so
        /// that the error alert appears only after the progress overlay has closed.
        /// </summary>
        private async Task DoLocationLockOperation(Lock lockDevice, LockControlRequestType op, string locationId,
            List<string> clients)
        {
            Exception exception = null;
            bool operationSuccess = false;
            try
            {
                if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is
                    AbstractRenritoPage)
                {
                    // The helper returns the success flag directly; it stays false if no matching
                    // page is on the stack.
                    operationSuccess =
                        await Common.DoLocationLockOperation(
                            this.navigation,
                            this.core,
                            coreToken,
                            lockDevice,
                            clients,
                            locationId,
                            op);
                }
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during location lock operation. Exception: {e}", e);
                exception = e;
            }
            finally
            {
                await this.navigation.HideProgress(operationSuccess);
                if (exception != null)
                {
                    await this.navigation.ShowErrorAlert(exception);
                }
            }
        }

        /// <summary>
        /// Same shape as the location variant: capture any exception, close the overlay with the
        /// success flag, then alert. The cabinet id is passed in where the location variant takes a
        /// location id.
        /// </summary>
        private async Task DoMedicineCabinetLockOperation(Lock lockDevice, LockControlRequestType op, string cabinetId,
            List<string> clients)
        {
            Exception exception = null;
            bool operationSuccess = false;
            try
            {
                if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is
                    AbstractRenritoPage)
                {
                    operationSuccess =
                        await Common.DoMedicineCabinetLockOperation(
                            this.navigation,
                            this.core,
                            coreToken,
                            lockDevice,
                            clients,
                            cabinetId,
                            op);
                }
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during medic lock operation. Exception: {e}", e);
                exception = e;
            }
            finally
            {
                await this.navigation.HideProgress(operationSuccess);
                if (exception != null)
                {
                    await this.navigation.ShowErrorAlert(exception);
                }
            }
        }

        /// <summary>
        /// Shows progress, reads the lock's settings for its protocol and pushes the matching
        /// settings page. Unsupported protocols throw FunctionNotSupported, which is caught here
        /// and shown as an alert. finally clears IsBusy and hides progress after the page push.
        /// </summary>
        private async Task OpenLockSettings()
        {
            try
            {
                this.IsBusy = true;
                await this.navigation.ShowProgress(SharedResource.TextLocksmithReadSettingsDesc);
                switch (this.SelectedLock.Protocol)
                {
                    case LockProtocolType.Harald:
                    case LockProtocolType.Tyra:
                    {
                        await OpenHaraldAndTyraSettings();
                        break;
                    }
                    case LockProtocolType.Gunhild:
                    {
                        await OpenGunhildSettings();
                        break;
                    }
                    default:
                    {
                        throw new TellaRenException(TellaRenErrorCode.FunctionNotSupported);
                    }
                }
            }
            catch (Exception e)
            {
                await this.navigation.ShowErrorAlert(e);
            }
            finally
            {
                this.IsBusy = false;
                await this.navigation.HideProgress();
            }
        }

        /// <summary>
        /// Reads the parameters with a Get request; a missing LockProperties or
        /// LockParametersConfiguration throws InvalidOperationException, which OpenLockSettings
        /// turns into an error alert.
        /// </summary>
        private async Task OpenHaraldAndTyraSettings()
        {
            LockParametersRequest lockParametersRequest =
                new LockParametersRequest(this.SelectedLock.ObjectId)
                {
                    Token = this.coreToken,
                    Type = LockParametersRequestType.Get
                };
            LockParametersResponse lockParametersResponse =
                await this.core.ProcessRequest<LockParametersRequest, LockParametersResponse>(lockParametersRequest);
            if (lockParametersResponse.LockProperties == null)
            {
                throw new InvalidOperationException("Lock properties is null");
            }

            if (lockParametersResponse.LockParametersConfiguration == null)
            {
                throw new InvalidOperationException("Lock parameters configuration is null");
            }

            LockSettingsTyraHaraldViewModel lockSettingsViewModel = new(
                this.SelectedLock,
                lockParametersResponse.LockProperties,
                lockParametersResponse.LockParametersConfiguration,
                this.navigation,
                this.core,
                this.coreToken);

            // The settings view model is initialized before its page is created and pushed
            // modally.
            await lockSettingsViewModel.Init();
            LockSettingsPage lockSettingsPage = new(this.navigation, lockSettingsViewModel);
            await this.navigation.PushModalAsync(lockSettingsPage);
        }

        /// <summary>
        /// Reads Gunhild settings; if none come back, only a warning is logged and no page or alert
        /// is shown, and the caller's finally still closes the progress overlay.
        /// </summary>
        private async Task OpenGunhildSettings()
        {
            LockGunhildSettingsRequest lockSettingsRequest =
                new LockGunhildSettingsRequest(this.SelectedLock.ObjectId)
                {
                    Token = this.coreToken
                };

            LockGunhildSettingsResponse readResponse =
                await this.core.ProcessRequest<LockGunhildSettingsRequest, LockGunhildSettingsResponse>(lockSettingsRequest);

            if (readResponse.Settings == null)
            {
                Logger.Warn(DEBUG_TAG, $"No settings returned from {nameof(LockGunhildSettingsRequest)}");
                return;
            }
            
            LockSettingsGunhildViewModel lockSettingsViewModel = new(
                this.SelectedLock,
                readResponse.Settings,
                this.navigation,
                this.core,
                this.coreToken);

            await lockSettingsViewModel.Init();
            LockSettingsGunhildPage lockSettingsPage = new(this.navigation, lockSettingsViewModel);
            await this.navigation.PushModalAsync(lockSettingsPage);
        }

        /// <summary>
        /// Maps the holder id by category: key safe and medicine cabinet locks use it as client id,
        /// location locks as location id. Client locks, and an empty holder id, leave both ids
        /// empty. No progress or IsBusy handling happens here.
        /// </summary>
        private async Task DoDepassivation()
        {
            try
            {
                string clientId = string.Empty;
                string locationId = string.Empty;

                if (!string.IsNullOrWhiteSpace(this.SelectedObjectHolderId))
                {
                    if (SelectedLock.Category == LockCategoryType.KeySafeLock ||
                        SelectedLock.Category == LockCategoryType.MedicineCabinetLock)
                    {
                        clientId = this.SelectedObjectHolderId;
                    }
                    else if (SelectedLock.Category == LockCategoryType.LocationLock)
                    {
                        locationId = this.SelectedObjectHolderId;
                    }
                }
                
                if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is AbstractRenritoPage)
                {
                    // The client list always has one element, which is an empty string when no
                    // client id was chosen; the request type passed is Unlock.
                    await Common.DoLockBatteryDepassivation(this.navigation, this.core, this.coreToken, this.SelectedLock, new List<string> { clientId }, LockControlRequestType.Unlock, locationId);
                }

            }
            catch (TellaRenException e)
            {
                Logger.Error(DEBUG_TAG, $"TellaRenException during Battery Depassivation. Ex: {e}", e);
                await this.navigation.ShowErrorAlert(e);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during Battery Depassivation. Ex: {e}", e);
                await this.navigation.ShowErrorAlert(e);
            }
        }

        /// <summary>
        /// Shows progress, reads the connected clients and runs the reset helper. finally closes
        /// the overlay, then shows either the error or, on success, a popup saying a reference
        /// drive is needed. IsBusy is not set by this method.
        /// </summary>
        private async Task FactoryResetLock()
        {
            Exception exception = null;
            bool operationSuccess = false;
            try
            {
                await this.navigation.ShowProgress(SharedResource.TextWaitingForConnection);
                List<string> connectedClients = await Common.GetClientsConnectedToLock(core, coreToken, SelectedLock, SelectedObjectHolderId);
                if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is AbstractRenritoPage)
                {
                    operationSuccess = await Common.DoFactoryResetOperation(this.navigation, this.core, this.coreToken, this.SelectedLock, connectedClients);
                }
            }
            catch (TellaRenException e)
            {
                exception = e;
                Logger.Error(DEBUG_TAG, $"TellaRenException when factory reset the Lock. Exception: {exception}", e);
            }
            catch (Exception e)
            {
                exception = e;
                Logger.Error(DEBUG_TAG, $"Unhandled Exception when factory reset the Lock. Exception: {exception}", e);
            }
            finally
            {
                // Equivalent to exception == null && operationSuccess, so any exception closes the
                // overlay as failed.
                await this.navigation.HideProgress(exception != null ? false : operationSuccess);
                if (exception != null)
                {
                    await this.navigation.ShowErrorAlert(exception);
                }
                else if (operationSuccess)
                {
                    // The user has to dismiss this popup before the method returns.
                    MessagePopupPage message = new MessagePopupPage(
                        SharedResource.TextLocksmithChangedSettingThatNeedReferenceRunTitle,
                        SharedResource.TextLocksmithReferenceDriveAfterFactoryReset,
                        SharedResource.ButtonClose,
                        AutomationIds.HomeCare.Locksmith.DetailPage.DoReferenceDrivePopup);
                    
                    await this.navigation.PushPopupAndWaitForFinish(message);
                }
            }
        }

        /// <summary>
        /// Sends a reference drive with the currently connected clients; this method shows no
        /// progress, does not set IsBusy and does not catch exceptions itself.
        /// </summary>
        private async Task ReferenceDriveLock()
        {
            List<string> connectedClients = await Common.GetClientsConnectedToLock(core, coreToken, SelectedLock, SelectedObjectHolderId);
            if (this.navigation.NavigationStack.LastOrDefault(page => page is AbstractRenritoPage) is AbstractRenritoPage)
            {
                await Common.DoReferenceDriveOperation(this.navigation, this.core, this.coreToken, this.SelectedLock, connectedClients);
            }
        }

        /// <summary>
        /// Does nothing when no lock is selected. The firmware view model and its page are both
        /// initialized before the push, and progress is hidden only after the push or the failure.
        /// </summary>
        private async Task UpgradeSoftware()
        {
            if (SelectedLock != null)
            {
                Exception exception = null;
                await navigation.ShowProgress(string.Empty);
                try
                {
                    LocksmithUpgradeFirmwareViewModel viewModel = new(SelectedLock, SelectedObjectHolderId, navigation, core, coreToken);
                    await viewModel.Init();
                
                    LockSmithUpgradeFirmwarePage newPage = new(navigation, viewModel);
                    await newPage.InitializePage();
                    await navigation.PushAsync(newPage);
                }
                catch (Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"Exception while transition to LocksmithUpgradeFirmwarePage, Exception: {e.ToString()}", e);
                    exception = e;
                }
                finally
                {
                    await navigation.HideProgress();
                    if (exception != null)
                    {
                        await this.navigation.ShowErrorAlert(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the new state and re-raises HasScheduleAccess, which reads the workspace again.
        /// </summary>
        private void ActiveWorkspace_LockAccessScheduleStateChanged(object sender, LockAccessScheduleState e)
        {
            this.OnPropertyChanged(nameof(HasScheduleAccess));
        }
        
        /// <summary>
        /// Acts only when the event is for this lock. The lock is replaced on the event's thread,
        /// which raises its notifications there, and a fresh device control item is built from the
        /// updated lock.
        /// </summary>
        private void ActiveWorkspace_LockBatteryStatusChanged(object sender, LockBatteryStatusChangedEventArgs e)
        {
            if (this.SelectedLock.ObjectId == e.UpdatedLock.ObjectId)
            {
                this.SelectedLock = e.UpdatedLock;
                DeviceControlItem localDeviceControlItem = DeviceControlItem.CreateDeviceControlItem(this.SelectedLock, this.SelectedObjectHolderId, true);
                localDeviceControlItem.OverrideArrivalButtonVisibility = false;
                localDeviceControlItem.OverrideDepartureButtonVisibility = false;
                // Update device control item on main thread
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.DeviceControlItems.Clear();
                    this.DeviceControlItems.Add(localDeviceControlItem);
                });
            }
        }
        
        /// <summary>
        /// Asks for confirmation, then sends a battery change request with the lock id and either a
        /// client id or a location id chosen by category, and shows a done popup. Declining sends
        /// nothing and shows nothing.
        /// </summary>
        private async Task RegisterBatteryChange()
        {
            try
            {
                if (await this.navigation.CurrentPage.DisplayAlert(SharedResource.TextQuestion,
                        string.Format(SharedResource.TextLocksmithBatteryChangeVerify, this.SerialNumber),
                        SharedResource.TextYes,
                        SharedResource.TextNo))
                {
                    await this.navigation.ShowProgress(SharedResource.TextLocksmithBatteryChangeInProgress);

                    // Categories not matched below send only the lock id.
                    BatteryChangeRequest req = new() { Token = this.coreToken };

                    req.LockId = this.SelectedLock.ObjectId;

                    if (SelectedLock.Category == LockCategoryType.KeySafeLock)
                    {
                        // The id is of the client
                        req.ClientId = SelectedObjectHolderId;
                    }
                    else if (SelectedLock.Category == LockCategoryType.MedicineCabinetLock)
                    {
                        // The id is of a medicine cabinet, to get the client we have to go via the key safe.
                        GetClientsByKeySafeRequest keySafeClientRequest = new();
                        keySafeClientRequest.Token = this.coreToken;
                        keySafeClientRequest.KeySafeId = this.SelectedObjectHolderId;

                        DalviDex.AssistedLiving.Response.GetClientsResponse keySafeClientResponse =
                            await this.core.ProcessRequest<GetClientsByKeySafeRequest,
                                DalviDex.AssistedLiving.Response.GetClientsResponse>(keySafeClientRequest);

                        // ElementAt(0) throws ArgumentOutOfRangeException when the key safe has no
                        // clients; the general catch below logs it and shows it as an alert.
                        req.ClientId = keySafeClientResponse.Clients
                            .Select(client => client.ObjectId)
                            .ElementAt(0);
                    }
                    else if (SelectedLock.Category == LockCategoryType.ClientLock)
                    {
                        // The ID is of a room. We need to get the client(s) that have access to the room through a lock
                        var clientCollection = await Common.FindClientsForLock(this.core, this.coreToken, SelectedLock.ObjectId);
                     
                        // FirstOrDefault leaves ClientId null when no client has access through
                        // the lock, and the request is still sent.
                        req.ClientId = clientCollection
                            .Select(client => client.ObjectId)
                            .FirstOrDefault();
                    }
                    else if (SelectedLock.Category == LockCategoryType.LocationLock)
                    {
                        // For location locks the holder id is the location id and no client is
                        // set.
                        req.LocationId = SelectedObjectHolderId;
                    }

                    // The response is not read; a failure surfaces only as an exception caught
                    // below.
                    await core.ProcessRequest<BatteryChangeRequest, BatteryChangeResponse>(req);

                    await this.navigation.HideProgress();

                    MessagePopupPage popup = new MessagePopupPage(SharedResource.TextBatteryChangeDoneHeader,
                        SharedResource.TextBatteryChangeDoneMessage, SharedResource.ButtonOk,
                        SharedControls.LoadImageSource(DalviDexSharedImages.GetLockAppCommunicationCloseImage),
                        AutomationIds.HomeCare.Locksmith.DetailPage.BatteryChangeTestLockPopup);
                    // Progress is already closed, so the popup stands alone and the method waits
                    // for it to be dismissed.
                    await this.navigation.PushPopupAndWaitForFinish(popup);
                }
            }
            catch (TellaRenException e)
            {
                Logger.Error(DEBUG_TAG,$"TellaRenException during Battery change registration. Ex: {e}", e);
                await this.navigation.ShowErrorAlert(e);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG,$"Exception during Battery change registration. Ex: {e}", e);
                await this.navigation.ShowErrorAlert(e);
            }
        }

        /// <summary>
        /// A declined question returns before IsBusy is set. Otherwise sends a Gunhild request with
        /// the USB state set to true, tracks the outcome in analytics, closes progress and shows
        /// any error.
        /// </summary>
        private async Task EnableUsbInterface()
        {
            bool result =
                await this.navigation.AskQuestion(SharedResource.QuestionEnableUSBInterface, string.Empty);
            if (!result)
            {
                return;
            }

            this.IsBusy = true;
            Exception exception = null;
            try
            {
                await this.navigation.ShowProgress(string.Empty);
                LockGunhildSetUsbStateRequest request =
                    new LockGunhildSetUsbStateRequest(this.SelectedLock.ObjectId, true)
                    {
                        Token = this.coreToken
                    };
                await this.core.ProcessRequest<LockGunhildSetUsbStateRequest, AbstractLockSessionResponse>(request);
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                // Tracked on every path; Success is "True" when no exception was thrown and
                // "False" otherwise.
                this.core.Analytics.TrackEvent("Enable USB Interface", new Dictionary<string, string>
                {
                    {"Lock Serialnumber", this.SelectedLock.SerialNumber},
                    {"Success", (exception == null).ToString()}
                });
                await this.navigation.HideProgress(exception == null);
                if (exception != null)
                {
                    await this.navigation.ShowErrorAlert(exception);
                }
                // Cleared last, after the error alert has been shown, so the commands stay
                // disabled until then.
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Handles the logic for when the "Connect lock" button is clicked. 
        /// If the lock is disconnected, a dialog is shown.
        /// If not, connects the lock to a client or to a location
        /// </summary>
        private async Task ConnectLockClicked()
        {
            // Disconnected locks get an action sheet with both targets. Connected key safe locks
            // go to client selection and connected location locks to location selection; other
            // categories do nothing.
            if (SelectedLock.Disconnected)
            {
                this.IsBusy = true;
                ActionsheetPopupPage page = new ActionsheetPopupPage(this.navigation, SharedResource.TextLocksmithConnectLock, "", "");

                // Both options reuse the same methods the connected-lock branches call directly.
                ActionsheetSegment selectClientSelection = new(SharedResource.TextLocksmithConnectLockToClient, ConnectLockToClient);
                selectClientSelection.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage
                    .ConnectLockToClientOption);
                page.AddSegment(selectClientSelection);
                
                ActionsheetSegment selectLocationSelection = new(SharedResource.TextLocksmithConnectLockToPlace, ConnectLockToLocation);
                selectLocationSelection.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage
                    .ConnectLockToPlaceOption);
                page.AddSegment(selectLocationSelection);
                
                await this.navigation.PushActionsheetAsync(page);
                this.IsBusy = false;
            }
            else if (this.SelectedLock.Category == LockCategoryType.KeySafeLock)
            {
                await ConnectLockToClient();
            }
            else if (this.SelectedLock.Category == LockCategoryType.LocationLock)
            {
                await ConnectLockToLocation();
            }
        }

        /// <summary>
        /// Collects the names of the lock's clients and then its locations into one string for the
        /// confirmation text, and disconnects only on confirmation. IsBusy is cleared either way.
        /// </summary>
        private async Task DisconnectLockClicked()
        {
            this.IsBusy = true;
            string fullNames = string.Empty;
            ClientCollection clients = await Common.FindClientsForLock(this.core, this.coreToken, SelectedLock.ObjectId);
            // Each name gets a leading space and names are joined by commas; clients X and Y with
            // no locations give " X, Y".
            fullNames += string.Join(",", clients.Select(c => $" {c.Fullname}"));
            LocationCollection locations =
                await Common.FindLocationsForLock(this.core, this.coreToken, SelectedLock.ObjectId);
            fullNames += string.Join(",", locations.Select(l => $" {l.Fullname}"));

            bool result = await this.navigation.AskQuestion(SharedResource.TextLocksmithDisconnectLockQuestion,
                                                           String.Format(SharedResource.TextLocksmithDisconnectLockFrom, fullNames));

            if (result)
            {
                await DisconnectLock();
            }
            this.IsBusy = false;
        }

        /// <summary>
        /// Connect the selected lock to a client
        /// </summary>
        private async Task ConnectLockToClient()
        {
            // Progress stays up while the view model and page initialize and is hidden only after
            // the modal push.
            await navigation.ShowProgress(SharedResource.TextLocksmithLoadingClients);
            
            LocksmithSelectClientViewModel vm = new LocksmithSelectClientViewModel(SelectedLock, navigation, core, coreToken);
            await vm.Init();
            LockSmithSelectClientPage page = new LockSmithSelectClientPage(navigation, vm);
            await page.InitializePage();
            await navigation.PushModalAsync(page);
            await this.navigation.HideProgress();
        }

        /// <summary>
        /// Connect the selected lock to a location
        /// </summary>
        private async Task ConnectLockToLocation()
        {
            // Same sequence as ConnectLockToClient, using the location selection view model and
            // page.
            await navigation.ShowProgress(SharedResource.TextLocksmithLoadingLocations);
            
            LocksmithSelectLocationViewModel vm = new LocksmithSelectLocationViewModel(SelectedLock, navigation, core, coreToken);
            await vm.Init();
            LockSmithSelectLocationPage page = new LockSmithSelectLocationPage(navigation, vm);
            await page.InitializePage();
            await navigation.PushModalAsync(page);
            await this.navigation.HideProgress();
        }

        /// <summary>
        /// Sends a disconnect request for the lock and shows a done popup. HideProgress runs in
        /// finally, after the popup has been dismissed or after the error alert.
        /// </summary>
        private async Task DisconnectLock()
        {
            try
            {
                await this.navigation.ShowProgress(SharedResource.TextLocksmithDisconnectLock);
                DisconnectLockRequest request = new DisconnectLockRequest();
                request.Token = this.coreToken;
                request.LockId = SelectedLock.ObjectId;
                await this.core.ProcessRequest<DisconnectLockRequest, DisconnectLockResponse>(request);

                // Show done popup
                MessagePopupPage popup = new MessagePopupPage(
                    SharedResource.TextLocksmithDisconnectedLock,
                    SharedResource.TextLocksmithLockHasBeenDisconnected,
                    SharedResource.ButtonOk,
                    SharedControls.LoadImageSource(
                        DalviDexSharedImages.ThumbsUpImage),
                    AutomationIds.HomeCare.Locksmith.DetailPage.ConnectLockToClientDonePopup);
                await this.navigation.PushPopupAndWaitForFinish(popup);

            }
            catch (TellaRenException e)
            {
                Logger.Error(DEBUG_TAG, $"TellaRenException during disconnecting lock. Ex: {e}", e);
                await this.navigation.ShowErrorAlert(e);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during disconnecting lock.. Ex: {e}", e);
                await this.navigation.ShowErrorAlert(e);
            }
            finally
            {
                await this.navigation.HideProgress();
            }
        }

        /// <summary>
        /// Only locks with usage Door get a status. Connected key safes list client names and
        /// connected locations list place names; other usages give an empty string, which hides the
        /// status.
        /// </summary>
        private async Task UpdateConnectionStatus()
        {
            // A connected door key safe with clients X and Y gives the connected-to text followed
            // by " X, Y", a disconnected door lock gives only the disconnected text, and a
            // non-door lock stays empty.
            string newConnectionStatus = string.Empty;
            if (this.SelectedLock.Usage == LockUsage.Door)
            {
                newConnectionStatus = this.SelectedLock.Disconnected ? SharedResource.TextLocksmithDisconnectedLock : SharedResource.TextLocksmithLockConnectedTo;

                if (!this.SelectedLock.Disconnected)
                {
                    if (this.SelectedLock.Category == LockCategoryType.KeySafeLock)
                    {
                        ClientCollection clients =
                            await Common.FindClientsForLock(this.core, this.coreToken, this.SelectedLock.ObjectId);
                        newConnectionStatus += string.Join(",", clients.Select(c => $" {c.Fullname}"));
                    }
                    else if (this.SelectedLock.Category == LockCategoryType.LocationLock)
                    {
                        LocationCollection locations =
                            await Common.FindLocationsForLock(this.core, this.coreToken, this.SelectedLock.ObjectId);
                        newConnectionStatus += string.Join(",", locations.Select(l => $" {l.Fullname}"));
                    }
                }
            }

            // Assigned through the property so ShowConnectionStatus is raised when the text
            // changes.
            this.ConnectionStatus = newConnectionStatus;
        }

        /// <summary>
        /// Ignores updates for other locks. For this lock it reads the lock again from core and, if
        /// one comes back, replaces SelectedLock before recomputing the status, so
        /// UpdateConnectionStatus reads the new lock. An empty result leaves everything unchanged.
        /// </summary>
        private async Task OnLockUpdated(Type modelType, EventType eventType, string objectId)
        {
            if (this.SelectedLock.ObjectId == objectId)
            {
                GetLockByObjectIdRequest req = new GetLockByObjectIdRequest
                {
                    Token = this.coreToken,
                    LockId = objectId
                };
                
                GetLocksResponse response = await this.core.ProcessRequest<GetLockByObjectIdRequest, GetLocksResponse>(req);

                Lock updatedLock = response.Locks.FirstOrDefault();

                if (updatedLock != null)
                {
                    this.SelectedLock = updatedLock;
                    await UpdateConnectionStatus();
                    // Refreshes the item the constructor created with the new lock.
                    this.deviceControlItem.RefreshLock(this.SelectedLock);
                }
            }
        }

        #endregion
    }
}
