/*
 * Extends the shared firmware page into a page for upgrading a lock. It fills the inherited
 * currentInstallationStackLayout with a header, the selected lock's application and bootloader
 * versions and a thin spacer. A tap on an entry in the inherited downloadedFirmwaresList runs
 * PerformFirmwareUpgradeCommand. Both version labels bind by name to the view model through a
 * FirmwareVersionValueConverter built for their category.
 */
using static DalviDex.AssistedLiving.DigitalKey.Helpers.FirmwareHelpers;
using VelriVex.CustomControls.BindingConverters;
using QuabeLio.CustomControls.Grids;
using QuabeLio.ValueConverters;
using QuabeLio.Viewmodels.Locksmith;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;

namespace QuabeLio.Pages.LockSmith
{
    class LockSmithUpgradeFirmwarePage : LockSmithHandleFirmwarePage
    {
        private const string DEBUG_TAG = nameof(LockSmithUpgradeFirmwarePage);

        public LocksmithUpgradeFirmwareViewModel UpgradeFirmwareViewModel;

        public LockSmithUpgradeFirmwarePage(INavigationService navigation, LocksmithUpgradeFirmwareViewModel viewModel) : base(navigation, viewModel)
        {
            UpgradeFirmwareViewModel = viewModel;

            // current installation grid

            var currentInstallationTitle = new Label
            {
                Text = SharedResource.TextLocksmithCurrentInstallationHeader,
                TextColor = SharedStyles.PrimaryTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(SharedStyles.MarginWide, SharedStyles.MarginWide, 0, 0)
            };

            var currentVersionsGrid = new SoftwareBootloaderVersionsGrid();
            // Both labels use the same converter type; only the FirmwareVersionCategory passed to
            // each instance differs between the application and bootloader bindings.
            currentVersionsGrid.ApplicationVersion.SetBinding(Label.TextProperty, new Binding(nameof(viewModel.SelectedLockSoftwareVersion), BindingMode.Default, new FirmwareVersionValueConverter(FirmwareVersionCategory.Application)));
            currentVersionsGrid.BootloaderVersion.SetBinding(Label.TextProperty, new Binding(nameof(viewModel.SelectedLockBootloaderVersion), BindingMode.Default, new FirmwareVersionValueConverter(FirmwareVersionCategory.Bootloader)));
            // The right margin equals LargeButtonSize, so the versions grid leaves that much width
            // free at its right edge.
            currentVersionsGrid.Margin = new Thickness(0, 0, SharedStyles.LargeButtonSize, 0);
            currentVersionsGrid.Padding = new Thickness(SharedStyles.MarginWide, 0, 0, 0);

            var currentInstallationSpacer = SharedControls.GetSpacerMicro(SharedStyles.SpacingGrayColor);
            currentInstallationSpacer.HeightRequest = 2;

            // The order of the Add calls sets the display order: header, then versions, then the
            // spacer beneath them.
            currentInstallationStackLayout.Children.Add(currentInstallationTitle);
            currentInstallationStackLayout.Children.Add(currentVersionsGrid);
            currentInstallationStackLayout.Children.Add(currentInstallationSpacer);

            // on firmware item click perform upgrade
            downloadedFirmwaresList.ItemClickCommand = viewModel.PerformFirmwareUpgradeCommand;
        }

        /// <summary>
        /// Unlike the other locksmith pages, this one logs and then returns base.InitializePage(),
        /// so the shared firmware page's own initialization still runs.
        /// </summary>
        public override System.Threading.Tasks.Task InitializePage()
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "Page is initializing");

            return base.InitializePage();
        }
    }
}
