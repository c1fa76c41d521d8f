/*
 * Builds the lock detail page as one scrolling column. From top to bottom it shows a
 * schedule-denial banner, lock/unlock controls, read-only device information rows and a list of
 * action buttons. The whole layout is built once in the constructor. Labels and visibility flags
 * are bound by property name to the LocksmithDetailViewModel, which becomes the BindingContext,
 * while button taps and lock/unlock events call that view model's commands directly.
 * InitializePage starts an evaluation of the workspace's active lock access schedules without
 * waiting for it. CleanUpPage releases the device control repeater.
 */
using SharedUI;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using QuabeLio.Viewmodels.Locksmith;
using Xamarin.Forms;
using VelriVex;
using SharedCore.Helpers;
using VelriVex.CustomControls;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedResources.AutomationIds;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using static SharedUI.SharedControls;
using QuabeLio.ValueConverters;

namespace QuabeLio.Pages.LockSmith
{
    internal class LockSmithDetailPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(LockSmithDetailPage);
        /// <summary>
        /// Kept in a typed field because the page calls its commands directly, while bindings reach
        /// the same instance only through BindingContext.
        /// </summary>
        private readonly LocksmithDetailViewModel locksmithDetailViewModel;

        /// <summary>
        /// Created during layout construction and disposed in CleanUpPage; it is the only child the
        /// page disposes itself.
        /// </summary>
        private DeviceControlRepeater deviceControlRepeater;

        /// <summary>
        /// The layout is built before BindingContext is assigned; the string-path bindings created
        /// inside resolve against the view model once it is set, because the context propagates
        /// down to child views. PageTitle is copied once, so later changes to Title do not reach
        /// the page.
        /// </summary>
        public LockSmithDetailPage(INavigationService navigation, LocksmithDetailViewModel viewModel) : base(navigation, viewModel, true)
        {
            locksmithDetailViewModel = viewModel;
            PageTitle = locksmithDetailViewModel.Title;

            var localContent = GetDetailLockSmithPage();

            Content = localContent;

            BindingContext = locksmithDetailViewModel;
        }

        /// <summary>
        /// Called when the page is supposed to be initialized
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            // Evaluates the current workspace's own active schedules and does not await the
            // returned task. The page therefore reports itself initialized at once, and any result
            // arrives later through the workspace rather than through this method.
            AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.EvaluateLockAccessSchedule(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules).ForgetOrThrow();

            return Task.CompletedTask;
        }

        /// <summary>
        /// The base cleanup runs first. The repeater is null-checked even though the constructor
        /// always creates it.
        /// </summary>
        public override void CleanUpPage()
        {
            base.CleanUpPage();
            deviceControlRepeater?.Dispose();
        }

        /// <summary>
        /// Returns the page's scroll content and sets the page's automation id as a side effect.
        /// Rows are appended in display order, and most are followed by a horizontal line or a
        /// medium spacer as a separator.
        /// </summary>
        private ScrollView GetDetailLockSmithPage()
        {
            this.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.Page);

            var localMainLayout = SharedControls.GetMainLayout();

            localMainLayout.Children.Add(SharedControls.GetSpacerMedium());

            // The banner receives the same workspace whose schedules InitializePage evaluates.
            var localLayout = new LockAccessDeniedByScheduleLayout(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace);

            localMainLayout.Children.Add(localLayout);

            deviceControlRepeater = new DeviceControlRepeater(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace, 8);

            // Both repeater events are forwarded to view model commands with a null parameter.
            // CanExecute is not consulted here, so any guarding has to happen inside the commands.
            deviceControlRepeater.UnlockEvent += (sender, e) =>
            {
                locksmithDetailViewModel.UnlockCommand.Execute(null);
            };

            deviceControlRepeater.LockEvent += (sender, e) =>
            {
                locksmithDetailViewModel.LockCommand.Execute(null);
            };

            // The repeater takes the view model's collection object directly, set once at build
            // time, rather than through a binding.
            deviceControlRepeater.ItemsSource = locksmithDetailViewModel.DeviceControlItems;

            localMainLayout.Children.Add(deviceControlRepeater);

            localMainLayout.Children.Add(SharedControls.GetSpacerMedium());

            // SerialNumber
            var localInfoSegment = new InformationSegmentWithHeader(SharedResource.TextLockSmithSerialNumber, locksmithDetailViewModel.SerialNumber);
            // The serial number is read once at construction and also feeds the automation id
            // format. For example, a serial "A1" yields an id built from that format string with
            // "A1" filled in. A later change to SerialNumber updates neither the text nor the id.
            localInfoSegment.SetAutomationId(string.Format(AutomationIds.HomeCare.Locksmith.DetailPage.LockSerialNumberInfo, locksmithDetailViewModel.SerialNumber));

            localMainLayout.Children.Add(localInfoSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // Firmware
            localInfoSegment = new InformationSegmentWithHeader(SharedResource.TextLocksmithSoftwareVersion, string.Empty);
            localInfoSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.LockSoftwareVersionInfo);
            // The segment is created with empty text, and the label is then bound to
            // FirmwareVersion through a converter set to the application category, so the raw
            // value is formatted before display.
            localInfoSegment.Information.SetBinding(
                Label.TextProperty,
                new Binding(
                    "FirmwareVersion",
                    BindingMode.Default,
                    new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Application)));

            localMainLayout.Children.Add(localInfoSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // Bootloader
            localInfoSegment = new InformationSegmentWithHeader(SharedResource.TextLocksmithBootloadVersion, string.Empty);
            localInfoSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.LockBootloaderVersionInfo);
            // Same pattern as the firmware row, but the converter is given the bootloader category
            // for BootloaderVersion.
            localInfoSegment.Information.SetBinding(
                Label.TextProperty,
                new Binding(
                    "BootloaderVersion",
                    BindingMode.Default,
                    new FirmwareVersionValueConverter(FirmwareHelpers.FirmwareVersionCategory.Bootloader)));

            localMainLayout.Children.Add(localInfoSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            //Hardware
            localInfoSegment = new InformationSegmentWithHeader(SharedResource.TextLocksmithHardwareVersion, string.Empty);
            localInfoSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.LockHardwareVersionInfo);
            // Hardware version is bound as-is, with no converter.
            localInfoSegment.Information.SetBinding(Label.TextProperty, "HardwareVersion");

            localMainLayout.Children.Add(localInfoSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // ConnectionStatus
            localInfoSegment = new InformationSegmentWithHeader(SharedResource.TextLocksmithConnectionInformation, string.Empty);
            localInfoSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.LockConnectionInfo);
            // The whole segment, header included, is hidden when ShowConnectionStatus is false. A
            // spacer follows instead of a line, which separates the information block from the
            // action buttons.
            localInfoSegment.SetBinding(IsVisibleProperty, "ShowConnectionStatus");
            localInfoSegment.Information.SetBinding(Label.TextProperty, "ConnectionStatus");

            localMainLayout.Children.Add(localInfoSegment);
            localMainLayout.Children.Add(SharedControls.GetSpacerMedium());

            // Lock Settings
            var localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextLocksmithSettings, SharedControls.LoadIconAsSource("\uE955"));
            // Visibility and enabled state are bound separately, so the settings row can be
            // visible yet disabled when HasScheduleAccess is false.
            localButtonSegment.SetBinding(IsVisibleProperty, new Binding("ShowLockSettings"));
            localButtonSegment.SetBinding(IsEnabledProperty, new Binding("HasScheduleAccess"));
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.LockSettingsButton);
            localButtonSegment.Command = locksmithDetailViewModel.OpenLockSettingsCommand;

            localMainLayout.Children.Add(localButtonSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // Register Battery Change
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextLocksmithChangeBattery, SharedControls.LoadIconAsSource("\uE960"));
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.ChangeBatteryButton);
            // This row has only a visibility binding and is not gated by HasScheduleAccess.
            localButtonSegment.SetBinding(IsVisibleProperty, "BatteryPowered");
            localButtonSegment.Command = locksmithDetailViewModel.RegisterBatteryChangeCommand;

            localMainLayout.Children.Add(localButtonSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // Do Passivation
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextExerciseBattery, SharedControls.LoadIconAsSource("\uE95F"));
            localButtonSegment.SetBinding(IsEnabledProperty, "HasScheduleAccess");
            localButtonSegment.SetBinding(IsVisibleProperty, new Binding("ShowDepassivation"));
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.BatteryDepassivationButton);
            localButtonSegment.Command = locksmithDetailViewModel.DoDepassivationCommand;

            localMainLayout.Children.Add(localButtonSegment);

            // The separator is held in a variable, unlike the others, so its visibility can be
            // bound to the same flag as the depassivation row above it.
            var localLineViewList = SharedControls.GetLineHorizontal(null);

            localLineViewList.SetBinding(IsVisibleProperty, new Binding("ShowDepassivation"));

            localMainLayout.Children.Add(localLineViewList);

            // Upgrade Firmware
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextLocksmithUpgradeFirmware, SharedControls.LoadIconAsSource("\uE961"));
            // This row has no visibility binding, so it is always shown; only its enabled state
            // follows HasScheduleAccess.
            localButtonSegment.SetBinding(IsEnabledProperty, "HasScheduleAccess");
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.UpgradeFirmwareButton);
            localButtonSegment.Command = locksmithDetailViewModel.UpgradeSoftwareCommand;

            localMainLayout.Children.Add(localButtonSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // Connect Lock
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextLocksmithConnectLock, SharedControls.LoadIconAsSource("\uE99C"));
            // The connect and disconnect rows are switched purely by their own Show flags and
            // carry no schedule-access gating.
            localButtonSegment.SetBinding(IsVisibleProperty, "ShowConnectLock");
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.ConnectLockButton);
            localButtonSegment.Command = locksmithDetailViewModel.ConnectLockCommand;

            localMainLayout.Children.Add(localButtonSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // Disconnect Lock
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextLocksmithDisconnectLock, SharedControls.LoadIconAsSource("\uE99D"));
            localButtonSegment.SetBinding(IsVisibleProperty, "ShowDisconnectLock");
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.DisconnectLockButton);
            localButtonSegment.Command = locksmithDetailViewModel.DisconnectLockCommand;

            localMainLayout.Children.Add(localButtonSegment);

            // This sets the visibility binding of the separator created under the depassivation
            // row.
            localLineViewList.SetBinding(IsVisibleProperty, "ShowDisconnectLock");

            // Factory Reset
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextFactoryResetLock, SharedControls.LoadIconAsSource("\uE963"));
            // Factory reset needs both ShowFactoryReset to be visible and HasScheduleAccess to be
            // usable.
            localButtonSegment.SetBinding(IsEnabledProperty, "HasScheduleAccess");
            localButtonSegment.SetBinding(IsVisibleProperty, "ShowFactoryReset");
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.FactoryResetLockButton);
            localButtonSegment.Command = locksmithDetailViewModel.FactoryResetLockCommand;

            localMainLayout.Children.Add(localButtonSegment);
            localMainLayout.Children.Add(SharedControls.GetLineHorizontal(null));

            // Reference Drive
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.TextLocksmithReferenceDrive, SharedControls.LoadIconAsSource("\uE922"));
            // Reference drive follows the same visible-plus-enabled pattern as factory reset.
            localButtonSegment.SetBinding(IsEnabledProperty, "HasScheduleAccess");
            localButtonSegment.SetBinding(IsVisibleProperty, "ShowReferenceDrive");
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.ReferenceDriveButton);
            localButtonSegment.Command = locksmithDetailViewModel.ReferenceDriveLockCommand;
            localMainLayout.Children.Add(localButtonSegment);

            // Enable usb interface
            localButtonSegment = new InformationSegmentWithIcons(SharedResource.ButtonEnableUSBInterface, SharedControls.LoadIconAsSource("\uE922"));
            // Gated by HasScheduleAccess and shown only when ShowEnableUsbInterface is true.
            localButtonSegment.SetBinding(IsEnabledProperty, "HasScheduleAccess");
            localButtonSegment.SetBinding(IsVisibleProperty, "ShowEnableUsbInterface");
            localButtonSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.DetailPage.ReferenceDriveButton);
            localButtonSegment.Command = locksmithDetailViewModel.EnableUsbInterfaceCommand;
            localMainLayout.Children.Add(localButtonSegment);

            // A new separator for the end of the list, whose visibility follows
            // ShowReferenceDrive.
            localLineViewList = SharedControls.GetLineHorizontal(null);
            localLineViewList.SetBinding(IsVisibleProperty, "ShowReferenceDrive");

            localMainLayout.Children.Add(localLineViewList);

            // Set Up Content
            var localContentView = new ScrollView
            {
                Content = localMainLayout,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Wrapping the layout in a transparent ScrollView that fills and expands lets the long
            // button list scroll while the page background shows through.
            return localContentView;
        }
    }
}
