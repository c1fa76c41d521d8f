/*
 * Builds a management page for one lock and runs the maintenance actions it offers. The
 * constructor stores the lock and holder id, then CreateMainView builds a scrolling column of
 * action rows; which rows appear depends on battery power, software version, protocol, permissions
 * and the special-features flag. Each row's command starts an async handler without awaiting it.
 * Handlers get a token from AppToken, send a request through the core's ProcessRequest and report
 * back through navigation progress, alerts or popups. InitializePage later hides or disables rows,
 * so it must run after the constructor has created them.
 */
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.InformationSegments;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedUI.Helpers;
using SharedResources.Resources;
using Styles = SharedResources.Styles;
using SharedUI.Navigation;
using SharedUI.Popup;
using SharedUI.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using static SharedUI.SharedAppUI;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using VelriVex.ViewModels;
using SharedCore.Request;
using VelriVex.Appearance;
using DalviDex.AssistedLiving.DigitalKey;
using SharedCore.Device;
using SharedCore.Logging.Azure;
using static SharedResources.AutomationIds.AutomationIds;
using VelriVex.CustomControls;

namespace VelriVex.Pages
{
    public class ManageLock : SharedUI.Pages.AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(ManageLock);
        /// <summary>
        /// The lock every action acts on. It is set once in the constructor and never replaced.
        /// </summary>
        private readonly Lock lockItem;
        /// <summary>
        /// May be null or blank. Handlers send it as a client id or a location id, depending on the
        /// lock's category.
        /// </summary>
        private readonly string objectHolderId;
        /// <summary>
        /// Stays null unless the protocol and permission test in CreateMainView passes, which is
        /// why InitializePage checks it for null before changing it.
        /// </summary>
        private InformationSegmentWithIcons checkCriticalLockUpgradeAction;
        private StackLayout lockAccessScheduleDeniedLayout;
        /// <summary>
        /// Created only for battery-powered locks with software major version 13 and no battery
        /// resistor support; otherwise it stays null.
        /// </summary>
        private InformationSegmentWithIcons depassivationAction;
        /// <summary>
        /// Created only when special features are enabled. The Exercise lock button, which is the
        /// only path into DoWorkLockControl, exists only in that case too.
        /// </summary>
        private CustomEntry triesEntry;
        /// <summary>
        /// Created together with triesEntry. After each try, DoWorkLockControl overwrites it with
        /// running counts.
        /// </summary>
        private Label resultsLabel;

        public ManageLock(INavigationService navigation, ManageLockViewModel viewModel, Lock clientLockItem, string selectedObjectHolderId)
            : base(navigation, viewModel)
        {
            // The page's automation id, like the per-row ids below, gives UI tests a fixed handle.
            this.SetAutomationId(DalviDexShared.ManageLockPage.Page);

            // Must be assigned before CreateMainView runs, because every row decision there reads
            // this field.
            this.lockItem = clientLockItem;

            this.objectHolderId = selectedObjectHolderId;

            // Set page texts
            this.Title = clientLockItem.SerialNumber;

            // The tab or title icon is loaded as a glyph in the shared blue style.
            this.IconImageSource = SharedControls.LoadIconAsSource("\uE955", Styles.SharedStyles.RenritoBlue);

            ScrollView mainView = this.CreateMainView();

            this.Content = mainView;
        }

        /// <summary>
        /// Adds rows in a fixed top-to-bottom order: schedule banner, spacer, battery rows,
        /// critical firmware row, log and USB rows, then the exercise controls. The result is
        /// wrapped in a ScrollView so long lists can scroll.
        /// </summary>
        private ScrollView CreateMainView()
        {
            StackLayout mainLayout = SharedControls.GetMainLayout();

            mainLayout.BackgroundColor = Styles.SharedStyles.BackgroundGrayColor;
            mainLayout.Spacing = 1;
            
            // Built from the workspace that is current when the page is created and placed first,
            // so it sits above every action.
            lockAccessScheduleDeniedLayout = new LockAccessDeniedByScheduleLayout(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace);
            mainLayout.Children.Add(lockAccessScheduleDeniedLayout);

            mainLayout.Children.Add(SharedControls.GetSpacer(Styles.SharedStyles.BackgroundGrayColor, 24));

            if (this.lockItem.BatteryPowered)
            {
                // Offered to any battery-powered lock, with no version or permission check.
                InformationSegmentWithIcons changeBatteryAction = new InformationSegmentWithIcons(SharedResource.TextLocksmithChangeBattery, SharedControls.LoadIconAsSource("\uE960", default));
                changeBatteryAction.SetAutomationId(DalviDexShared.ManageLockPage.ChangeBatteryButton);
                // The command does not await the handler; the returned task goes to ForgetOrThrow,
                // tagged with the method name.
                changeBatteryAction.Command = new Command(() => { this.ChangeBattery().ForgetOrThrow("CreateMainView"); });

                mainLayout.Children.Add(changeBatteryAction);

                // Example: a lock reporting version 13.x without resistor support gets this row,
                // while 12.x, 14.x, or 13.x with support does not.
                if (this.lockItem.SoftwareVersion.Major == 13 && !this.lockItem.BatteryResistorSupported)
                {
                    this.depassivationAction = new InformationSegmentWithIcons(SharedResource.TextExerciseBattery, SharedControls.LoadIconAsSource("\uE95F", default));
                    this.depassivationAction.Command = new Command(() => { this.DoDepassivation().ForgetOrThrow("CreateMainView"); });
                    this.depassivationAction.SetAutomationId(HomeCare.DalviDexShared.ManageLockPage.StartDepassivationButton);
                    mainLayout.Children.Add(this.depassivationAction);
                }
            }

            // Because && binds tighter than ||, this reads as (Gunhild and its permission) or
            // (Tyra and its permission). InitializePage repeats the same test, so changes to one
            // should be made to both.
            if (this.lockItem.Protocol == LockProtocolType.Gunhild && AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeHarald || this.lockItem.Protocol == LockProtocolType.Tyra && AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeTyra)
            {
                checkCriticalLockUpgradeAction = new InformationSegmentWithIcons(SharedResource.TextCriticalFirmwareUpgrade, SharedControls.LoadIconAsSource("\uE961", default));
                checkCriticalLockUpgradeAction.SetAutomationId(DalviDexShared.ManageLockPage.CheckCriticalLockUpgradeButton);
                checkCriticalLockUpgradeAction.Command = new Command(() => { CheckCriticalLockUpgrade().ForgetOrThrow("CreateMainView"); });

                mainLayout.Children.Add(checkCriticalLockUpgradeAction);
            }

            // The log download and USB rows are added only for Gunhild-protocol locks.
            if (this.lockItem.Protocol == LockProtocolType.Gunhild)
            {
                InformationSegmentWithIcons logDownloadAction = new InformationSegmentWithIcons(SharedResource.TextGetLogsFromLock, SharedControls.LoadIconAsSource("\uE961", default));
                logDownloadAction.SetAutomationId(DalviDexShared.ManageLockPage.GetLogsFromLockButton);
                // Command<Lock> receives its argument from CommandParameter, set on the next line
                // to the page's lock.
                logDownloadAction.Command = new Command<Lock>((Lock lockDevice) => { DownloadLogs(lockDevice).ForgetOrThrow("CreateMainView"); });
                logDownloadAction.CommandParameter = this.lockItem;
                mainLayout.Children.Add(logDownloadAction);

                InformationSegmentWithIcons enableUsbInterfaceAction = new InformationSegmentWithIcons("Enable USB interface", SharedControls.LoadIconAsSource("\uE961", default));
                // The row is always added, but it is visible only when special features are on.
                // The flag is read once, at build time.
                enableUsbInterfaceAction.IsVisible = AbstractVelriVex.Core.SpecialFeatures.SpecialFeaturesEnabled;
                enableUsbInterfaceAction.SetAutomationId(DalviDexShared.ManageLockPage.EnableUsbInterfaceButton);
                enableUsbInterfaceAction.Command = new Command<Lock>((Lock lockDevice) => { EnableUsbInterface(lockDevice).ForgetOrThrow("CreateMainView"); });
                enableUsbInterfaceAction.CommandParameter = this.lockItem;
                mainLayout.Children.Add(enableUsbInterfaceAction);
            }

            if(AbstractVelriVex.Core.SpecialFeatures.SpecialFeaturesEnabled)
            {
                var stackLayoutAdl = new StackLayout();
                // The numeric keyboard does not guarantee parseable text. DoWorkLockControl parses
                // this with int.Parse, so empty or non-numeric input throws there.
                triesEntry = new CustomEntry() { Keyboard = Keyboard.Numeric, Placeholder = "Enter amount of tries", Margin = new Thickness(8)};
                stackLayoutAdl.Children.Add(triesEntry);
                stackLayoutAdl.Children.Add(new RenritoButton()
                {
                    Text = "Exercise lock",
                    Command = new Command(() => ExerciseLock().ForgetOrThrow("CreateMainView")),
                    Margin = new Thickness(8)
                });

                // This label starts with a fixed prefix, which ExerciseLock and DoWorkLockControl
                // replace.
                resultsLabel = new Label() { Text = "Exercise lock result: "};

                mainLayout.Children.Add(stackLayoutAdl);
                mainLayout.Children.Add(resultsLabel);
            }

            // Return ScrollView with mainLayout as Content to be returned
            return new ScrollView()
            {
                Content = mainLayout
            };
        }

        /// <summary>
        /// Builds the report view model with a fresh token and the two gatherer callbacks. The page
        /// is initialized before it is pushed modally, so it is ready when it appears.
        /// </summary>
        async Task DownloadLogs(Lock clientLockItem)
        {
            var readAndReportLockLogsViewModel = new ReadAndReportLockLogsViewModel(
                this.navigation,
                AbstractVelriVex.Core,
                await AppToken(),
                this.lockItem.ObjectId, GatherAdditionalInformation, GatherAdditionalFiles);

            var reportProblemPage = new ReadAndReportLockLogsPage(this.navigation, readAndReportLockLogsViewModel);
            await reportProblemPage.InitializePage();

            await this.navigation.PushModalAsync(reportProblemPage);
        }

        /// <summary>
        /// Produces a single "App" entry of key/value strings. The work is synchronous and is
        /// wrapped in a completed Task to fit the callback's signature.
        /// </summary>
        Task<IEnumerable<AdditionalInformation>> GatherAdditionalInformation()
        {
            AdditionalInformation customerSpecific = new AdditionalInformation("App");
            // If CoreInfo is null, the ?. yields null and ?? stores an empty string, so the key is
            // always present.
            customerSpecific.Information.Add("RenritoCareApplicationVersion", AbstractVelriVex.Core.CoreInfo?.RenritoCareApplicationVersion.ToString() ?? string.Empty);
            customerSpecific.Information.Add("LastKnownServerTime", AbstractVelriVex.Core.AssistedLivingManager.Server.LastHeartbeatUtcString);
            // Combines type and name, for example "Store (Name)", in one value.
            customerSpecific.Information.Add("InstallerType", $"{AbstractVelriVex.Core.NativeImplementations.GetInstallationSourceType()} ({AbstractVelriVex.Core.NativeImplementations.GetInstallationSourceName()})");
            customerSpecific.Information.Add("IsB3FotaEnabled", $"{AbstractVelriVex.Core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.B3fotaEnabled)}");
            customerSpecific.Information.Add("SystemLockProtocol", $"{AbstractVelriVex.Core.Settings.GetCoreSetting<DalviDex.AssistedLiving.Settings.SystemLockProtocols>(DalviDex.AssistedLiving.Settings.AssistedLivingSettingTypes.SystemLockProtocolType)}");

            // The list is cast to IEnumerable so the return type matches the Task's declared type.
            return Task.FromResult((IEnumerable<AdditionalInformation>)new List<AdditionalInformation> { customerSpecific });
        }

        Task<IEnumerable<AdditionalFile>> GatherAdditionalFiles()
        {
            // Returns an empty list rather than null, so consumers can enumerate it without a null
            // check.
            return Task.FromResult((IEnumerable<AdditionalFile>)new List<AdditionalFile>());
        }

        /// <summary>
        /// Catches the exception into a local instead of rethrowing it. This lets the finally block
        /// always send analytics, hide progress with the right success flag and then show any
        /// error.
        /// </summary>
        private async Task EnableUsbInterface(Lock lockDevice)
        {
            // Stays null on success. The finally block uses this to choose between Success
            // "True"/"False", pass the result to HideProgress and decide on the error alert.
            Exception exception = null;

            try
            {
                // Show progress
                await this.navigation.ShowProgress(string.Empty);

                // The second constructor argument is true, so the request always asks to switch
                // the USB interface on; this page has no path that switches it off.
                LockGunhildSetUsbStateRequest request = new LockGunhildSetUsbStateRequest(lockDevice.ObjectId, true)
                {
                    Token = await AppToken()
                };

                await AbstractVelriVex.Core.ProcessRequest<LockGunhildSetUsbStateRequest, AbstractLockSessionResponse>(request);
            }
            catch (Exception ex)
            {
                // Any failure lands here, including from AppToken or ProcessRequest.
                exception = ex;
            }
            finally
            {
                // Analytics
                AbstractVelriVex.Core.Analytics.TrackEvent("Enable USB Interface", new Dictionary<string, string>
                {
                    { "Lock Serialnumber", lockDevice.SerialNumber },
                    { "Success", (exception == null).ToString() },
                });

                // If the request failed, HideProgress receives false before the alert appears.
                await this.navigation.HideProgress(exception == null);
                if (exception != null)
                {
                    await this.navigation.ShowErrorAlert(exception);
                }
            }
        }

        /// <summary>
        /// Returns the response's firmware file, which may be null when none is offered. Request
        /// exceptions are not caught here; they propagate to the caller.
        /// </summary>
        async Task<FirmwareFile> CriticalFirmwareAvailable(Lock lockDevice)
        {
            GetCriticalFirmwareRequest request = new GetCriticalFirmwareRequest() { Token = await AppToken(), LockId = lockDevice.ObjectId};

            GetFirmwareResponse response = await AbstractVelriVex.Core.ProcessRequest<GetCriticalFirmwareRequest, GetFirmwareResponse>(request);

            // The ?. keeps this log line from throwing when no file came back; the name is then
            // printed as empty.
            Logger.Info(DEBUG_TAG, $"Got {response.FirmwareFile?.Name} critical firmwares for lock {lockDevice.SerialNumber}");

            return response.FirmwareFile;
        }

        /// <summary>
        /// Queries firmware first, then checks the lock's battery, then evaluates the access
        /// schedule. A query failure therefore reports an error even when the battery would have
        /// blocked the upgrade.
        /// </summary>
        async Task CheckCriticalLockUpgrade()
        {
            try
            {
                // Runs again on every tap, even though InitializePage already queried, so the
                // decision uses a fresh answer.
                FirmwareFile selectedFirmwareFile = await CriticalFirmwareAvailable(lockItem);

                // Compares by enum order, so Critical and any value declared after it block the
                // upgrade.
                if (lockItem.LastKnownBatteryStatus >= BatteryStatus.Critical)
                {
                    await this.navigation.ShowAlert($"{SharedResource.TextFirmwareUpgradeUnableToStart}{Environment.NewLine}{SharedResource.TextGenericReason} {SharedResource.TextAppInfoBatteryCritical}", null, SharedResource.ButtonOk);
                }
                else
                {
                    // The schedule is re-evaluated at tap time because its state may have changed
                    // since InitializePage disabled or left the row enabled.
                    LockAccessScheduleState lockAccessScheduleState = await AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.EvaluateLockAccessSchedule(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules);
                    switch (lockAccessScheduleState)
                    {
                        case LockAccessScheduleState.DeniedAccordningToSchedule:
                            AbstractVelriVex.Core.Analytics.TrackEvent("Lock Access Denied By Schedule");
                            await this.navigation.ShowAlert(SharedResource.TextLockAccessDeniedBySchedule, null, SharedResource.ButtonOk);
                            break;
                        case LockAccessScheduleState.DeniedUnableToVerifyTime:
                            await this.navigation.ShowAlert(SharedResource.TextLockAccessDeniedByNoTimeCheck, null, SharedResource.ButtonOk);
                            break;
                        // Every state other than the two denied ones, including Granted, proceeds
                        // to the upgrade.
                        default:
                            if (selectedFirmwareFile != null)
                            {
                                Logger.Info(DEBUG_TAG, $"Found valid Critical Firmware in cache for Lock: {this.lockItem.SerialNumber} File: {selectedFirmwareFile.Name}");
                                // The popup receives the lock id and holder id and is initialized
                                // before being pushed.
                                PerformFirmwareUpgradePopup firmwareUpgradePopup = new PerformFirmwareUpgradePopup(this.lockItem.ObjectId, this.objectHolderId);
                                await firmwareUpgradePopup.InitializePage();
                                await this.navigation.PushPopupAsync(firmwareUpgradePopup);
                            }
                            else
                            {
                                await this.navigation.ShowAlert(SharedResource.TextFirmwareUpgradeNoCriticalFirmwareFound);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the firmware query, schedule evaluation and popup setup
                // alike.
                Logger.Error(DEBUG_TAG, $"Exception during CheckCriticalLockFirmware. Ex: {ex}", ex);
                await this.navigation.ShowErrorAlert(ex);
            }
        }

        /// <summary>
        /// Works out the holder routing, then delegates the challenge and unlock to a shared
        /// helper. All failures are logged and shown as an error alert.
        /// </summary>
        async Task DoDepassivation()
        {
            try
            {
                // Both ids default to empty strings and stay empty for a blank holder id or for a
                // lock category other than client or location.
                string clientId = string.Empty;
                string locationId = string.Empty;

                // Unlike ChangeBattery, which only checks for null, this treats a whitespace-only
                // holder id as absent.
                if (!string.IsNullOrWhiteSpace(this.objectHolderId))
                {
                    // As in ChangeBattery, only a client lock sends the holder id as client id.
                    if (this.lockItem.Category == LockCategoryType.ClientLock || this.lockItem.Category == LockCategoryType.ClientLock)
                    {
                        clientId = this.objectHolderId;
                    }
                    else if (this.lockItem.Category == LockCategoryType.LocationLock)
                    {
                        // For a location lock, clientId stays empty, and the list below still
                        // holds one empty string.
                        locationId = this.objectHolderId;
                    }
                }

                // Challenge and request unlock to perform depassivation
                await Helpers.Common.DoLockBatteryDepassivation(
                    this.navigation,
                    AbstractVelriVex.Core,
                    await AppToken(),
                    this.lockItem,
                    new List<string> { clientId },
                    LockControlRequestType.Unlock, locationId);
            }
            catch (TellaRen.Exceptions.TellaRenException tellaRenException)
            {
                // This catch differs from the general one below only in its log text.
                Logger.Error(DEBUG_TAG, $"TellaRenException during Battery Depassivation. Ex: {tellaRenException}", tellaRenException);
                await this.navigation.ShowErrorAlert(tellaRenException);
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception during Battery Depassivation. Ex: {ex}", ex);
                await this.navigation.ShowErrorAlert(ex);
            }
        }

        /// <summary>
        /// Asks for confirmation first, with the serial number formatted into the question;
        /// answering No ends the method with nothing sent.
        /// </summary>
        async Task ChangeBattery()
        {
            if (await DisplayAlert(SharedResource.TextQuestion, string.Format(SharedResource.TextLocksmithBatteryChangeVerify, this.lockItem.SerialNumber), SharedResource.TextYes, SharedResource.TextNo))
            {
                // Stays null on success. The finally block uses it to choose between the error
                // alert and the done popup.
                var exception = null as Exception;
                var request = new BatteryChangeRequest
                {
                    LockId = this.lockItem.ObjectId
                };

                // Any non-null holder id is routed, including an empty or whitespace one.
                if (this.objectHolderId != null)
                {
                    if (this.lockItem.Category == LockCategoryType.ClientLock ||
                        this.lockItem.Category == LockCategoryType.ClientLock ||
                        this.lockItem.Category == LockCategoryType.ClientLock)
                    {
                        request.ClientId = this.objectHolderId;
                    }
                    else if (this.lockItem.Category == LockCategoryType.LocationLock)
                    {
                        request.LocationId = this.objectHolderId;
                    }
                }

                // The token is fetched before the try, so a failure here is not caught by this
                // method, and no progress dialog has been shown yet.
                request.Token = await AppToken();

                try
                {
                    await this.navigation.ShowProgress(SharedResource.TextLocksmithBatteryChangeInProgress);

                    await AbstractVelriVex.Core.ProcessRequest<BatteryChangeRequest, BatteryChangeResponse>(request);
                }
                catch (TellaRen.Exceptions.TellaRenException tellaRenException)
                {
                    Logger.Error(DEBUG_TAG, $"TellaRenException during Battery change. Ex: {tellaRenException}", tellaRenException);
                    exception = tellaRenException;
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception during Battery change. Ex: {ex}", ex);
                    exception = ex;
                }
                finally
                {
                    // Always passes false. Success is shown by the popup below instead.
                    await this.navigation.HideProgress(false);

                    if (exception != null)
                    {
                        await this.navigation.ShowErrorAlert(exception);
                    }
                    else
                    {
                        var batteryChangeDonePopup = new MessagePopupPage(
                            messageTitle: SharedResource.TextBatteryChangeDoneHeader,
                            messageText: SharedResource.TextBatteryChangeDoneMessage,
                            buttonText: SharedResource.ButtonOk,
                            image: SharedControls.LoadImageSource(DalviDexSharedImages.GetLockAppCommunicationCloseImage),
                            customAutomationId: DalviDexShared.ManageLockPage.BatteryChangeTestLockPopup);

                        await this.navigation.PushPopupAsync(batteryChangeDonePopup);
                        // WaitOne runs on a pool thread through Task.Run, so the UI thread stays
                        // free while ChangeBattery's task completes only after the popup signals.
                        await Task.Run(() => batteryChangeDonePopup.WaitForPageToPop.WaitOne()); // block here while the popup is being shown

                    }
                }
            }
        }

        /// <summary>
        /// Only ever hides rows or disables them; it never sets IsEnabled back to true. Exceptions
        /// from the firmware query are not caught here.
        /// </summary>
        public async override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, $"Page is initializing");

            // Update UI
            if (this.lockItem.Protocol == LockProtocolType.Gunhild && AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeHarald || this.lockItem.Protocol == LockProtocolType.Tyra && AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.EnableCriticalFirmwareUpgradeTyra)
            {
                if (checkCriticalLockUpgradeAction != null)
                {
                    // ChargeLevel is a 0 to 1 fraction. For example, 0.42 hides the row without
                    // querying, while 0.5 or more queries and shows the row only if a file is
                    // returned.
                    if (SharedCore.Device.SharedEssentials.GetBattery.ChargeLevel >= 0.5)
                    {
                        Logger.Info(DEBUG_TAG, $"Device battery charge level: {SharedCore.Device.SharedEssentials.GetBattery.ChargeLevel}, current power source: {SharedCore.Device.SharedEssentials.GetBattery.PowerSource}. Allowing Firmware upgrade");
                        FirmwareFile selectedFirmwareFile = await CriticalFirmwareAvailable(lockItem);

                        if (selectedFirmwareFile is null)
                        {
                            checkCriticalLockUpgradeAction.IsVisible = false;
                        }
                        else
                        {
                            checkCriticalLockUpgradeAction.IsVisible = true;
                        }
                    }
                    else
                    {
                        Logger.Info(DEBUG_TAG, $"Device battery charge level: {SharedCore.Device.SharedEssentials.GetBattery.ChargeLevel}, current power source: {SharedCore.Device.SharedEssentials.GetBattery.PowerSource}. Firmware upgrade not allowed");
                        checkCriticalLockUpgradeAction.IsVisible = false;
                    }
                }
            }
            
            // Evaluated once at load. The tap handler evaluates the schedule again on its own.
            LockAccessScheduleState lockAccessScheduleState = await AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.EvaluateLockAccessSchedule(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules);
            // Any state other than Granted, including DeniedUnableToVerifyTime, disables these
            // actions. Battery change, log download and USB are not covered here.
            if (lockAccessScheduleState != LockAccessScheduleState.Granted)
            {
                // The row stays visible but becomes non-interactive, unlike the battery check
                // above, which hides it.
                if (depassivationAction != null)
                {
                    depassivationAction.IsEnabled = false;
                }
                if (checkCriticalLockUpgradeAction != null)
                {
                    checkCriticalLockUpgradeAction.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Subscribes the cancel handler before showing progress and removes it in finally. This
        /// keeps repeated runs from piling up handlers and keeps a later cancel from reaching this
        /// run's token source.
        /// </summary>
        private async Task ExerciseLock()
        {
            // Shown while the first try is still in flight.
            this.resultsLabel.Text = "Waiting for results...";
            
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            INavigationService.ProgressCanceledDelegate progressCanceled = () =>
            {
                // Only sets the token. DoWorkLockControl notices it at the start of its next
                // iteration.
                cancellationTokenSource.Cancel();
                return Task.CompletedTask;
            };

            this.navigation.ProgressCanceled += progressCanceled;

            await this.navigation.ShowProgress("Testing...");

            // Called before the try, so an exception from the permission check is not turned into
            // an alert here.
            await DevicePermissions.CheckAndRequestBluetoothPermissionAsync(false);

            try
            {
                await DoWorkLockControl(cancellationTokenSource.Token);
            }catch(Exception ex)
            {
                // Shows only the message. For example, an empty tries entry makes int.Parse throw
                // a FormatException, and its text is displayed.
                await this.navigation.ShowAlert(ex.Message);
            }
            finally
            {
                this.navigation.ProgressCanceled -= progressCanceled;
                await this.navigation.HideProgress(false);
            }
        }

        /// <summary>
        /// Sends alternating control requests to the lock; a failed try is counted rather than
        /// stopping the run.
        /// </summary>
        private async Task DoWorkLockControl(CancellationToken cancellationToken)
        {
            // A value of zero or less means the loop never runs, and the label keeps "Waiting for
            // results...".
            int tries = int.Parse(this.triesEntry.Text);
            var connectSuccessWithRetriesCount = 0;
            var connectFailureWithRetriesCount = 0;

            for (int loop = 1; loop <= tries; loop++)
            {
                // Cancellation is checked only here, so an in-flight request and its 5-second
                // delay finish before the loop stops.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // The log tag includes the lock's object id, so entries from runs on different
                // locks can be told apart.
                Logger.Info($"ManageLock-{this.lockItem.ObjectId}", $"================>>>>> Try: {loop}");

                // Example: on the second of three tries, this shows "Test: 2/3".
                this.navigation.SetProgressMessage($"Test: {loop}/{tries}");

                string token;
                ControlClientLockRequest request;

                try
                {
                    // A new token is fetched on each try, so a failure to get one is counted as a
                    // failed try.
                    token = await AppToken();
                    request = new ControlClientLockRequest(this.lockItem.ObjectId)
                    {
                        Token = token,
                        Type = loop % 2 == 1 ? LockControlRequestType.Unlock : LockControlRequestType.Lock,
                    };
                    await AbstractVelriVex.Core.ProcessRequest<ControlClientLockRequest, LockControlResponse>(request);
                    connectSuccessWithRetriesCount++;
                }
                catch (Exception ex)
                {
                    Logger.Error($"ManageLock-{this.lockItem.ObjectId}", $"Exception during loop. Exception: {ex}");
                    connectFailureWithRetriesCount++;
                }
                finally
                {
                    // The label is updated through the main thread because this loop may resume
                    // off it after awaits. Example: two successes and one failure out of three
                    // gives "(Success: 2, Failure: 1) / Total tries: 3".
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => 
                    {
                        this.resultsLabel.Text = $"(Success: {connectSuccessWithRetriesCount}, Failure: {connectFailureWithRetriesCount}) / Total tries: {tries}";
                    });

                    // This delay runs in finally after every try, including failures and the last
                    // one, so a run takes at least 5 seconds per try.
                    await Task.Delay(TimeSpan.FromSeconds(5));
                }
            }
        }
    }
}
