/*
 * Builds a modal page that lists account, device, sync and server details taken from the about
 * view model. The constructor sets the title, icon and automation id. It then builds the whole
 * content tree once through GetAboutPage, and only afterwards sets the binding context. The first
 * group of details is stacked directly in the top layout. A second group sits inside a collapsible
 * Advanced dropdown, whose expand and collapse events scroll the shared ScrollView so the affected
 * area stays on screen.
 */
using System.Threading.Tasks;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Controls.InformationSegments;
using SharedUI.DropDownLists;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using QuabeLio.Viewmodels.Common;
using static SharedResources.Styles.SharedStyles;
using static SharedUI.SharedControls;

namespace QuabeLio.Pages.Common
{
    class AboutPage : AbstractRenritoModalPage
    {
        /// <summary>
        /// Kept in a field so GetAboutPage, which runs inside the constructor, can read the values
        /// it displays.
        /// </summary>
        private readonly AboutViewModel aboutViewModel;
        /// <summary>
        /// Created in GetAboutPage and used by both dropdown handlers as the container to scroll.
        /// It is assigned before those handlers are attached, so they never see it null.
        /// </summary>
        private ScrollView scrollView;

        public AboutPage(INavigationService navigation, AboutViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            aboutViewModel = viewModel;
            PageTitle = aboutViewModel.Title;
            IconImageSource = LoadIconAsSource("\ue95d", PidgeonGray);
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.AboutPage.Page);
            // Content is built before BindingContext is set. Each segment receives the value read
            // from the view model at this moment rather than a binding path, so it shows the view
            // model's state at page creation.
            Content = GetAboutPage();
            BindingContext = aboutViewModel;
        }

        public override Task InitializePage()
        {
            // Nothing is loaded asynchronously here, because every displayed value was already
            // read in the constructor.
            return Task.CompletedTask;
        }

        View GetAboutPage()
        {
            var topLayout = GetMainLayout();

            // A spacing of 1 leaves only a thin gap between the stacked segments.
            topLayout.Spacing = 1;
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutCustomer, aboutViewModel.CustomerName, false));
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutIdentifier, aboutViewModel.Identifier, false));
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutRegisteredPhonename, aboutViewModel.RegisteredPhoneName, false));
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutRegisteredPhonenumber, aboutViewModel.RegisteredPhoneNumber, false));

            // The organization row is added only when the view model reports one; otherwise the
            // list has one fewer segment, and the rows below keep their order either way.
            if (aboutViewModel.HasOrganization)
            {
                topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutOrganization, aboutViewModel.Organization, false));
            }

            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutAppVersion, aboutViewModel.AppVersion, false));
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutInstalledFrom, aboutViewModel.InstallerName, false));
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutScreenlock, aboutViewModel.ScreenLockTime, false));
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutSyncTime, aboutViewModel.LastDataSynchronizationTime, false));
            topLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutAccessSyncTime, aboutViewModel.LastAccessesSynchronizationTime, false));

            // These rows go into a separate layout that becomes the collapsible body of the
            // Advanced dropdown, instead of into the top layout.
            var dropDownLayout = GetStackLayout();
            dropDownLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutCoreVersion, aboutViewModel.CoreVersion, false));
            dropDownLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutDeviceID, aboutViewModel.DeviceId, false));
            dropDownLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextBluetoothAddress, aboutViewModel.Address, false));
            dropDownLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutCacheValidTo, aboutViewModel.CacheExpirationDate, false));
            dropDownLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutLastKnownServerTime, aboutViewModel.LastKnownServerTime, false));
            dropDownLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutServerSoftware, aboutViewModel.RenritoCareApplicationName, false));
            dropDownLayout.Children.Add(new InformationSegmentWithHeader(SharedResource.TextAboutServerVersion, aboutViewModel.RenritoCareApplicationVersion, false));

            var advancedLabelDropdown = new DropDownTemplate(SharedResource.TextAboutAdvanced);
            advancedLabelDropdown.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.AboutPage.AdvancedDropdown);
            // The header template and the layout above form one DropdownList, which becomes the
            // last child of the top layout.
            var advancedSettingsDropdown = new DropdownList(advancedLabelDropdown, dropDownLayout,false);
            topLayout.Children.Add(advancedSettingsDropdown);
            scrollView = new ScrollView() { Content = topLayout };
            // Handlers are attached only after scrollView exists, since both call ScrollToAsync on
            // it.
            advancedSettingsDropdown.AfterExpanding += Dropdown_AfterExpanding;
            advancedSettingsDropdown.BeforeCollapsing += Dropdown_BeforeCollapsing;
            return scrollView;
        }

        /// <summary>
        /// Before the dropdown collapses, scrolls so its parent, the top layout, is made visible,
        /// pulling the view back from the expanded rows. If the sender is not a DropdownList, the
        /// cast yields null and nothing scrolls.
        /// </summary>
        private async Task Dropdown_BeforeCollapsing(object sender, System.EventArgs e)
        {
            var senderAsDropdownList = sender as DropdownList;

            if (senderAsDropdownList != null)
            {
                await scrollView.ScrollToAsync(senderAsDropdownList.Parent, ScrollToPosition.MakeVisible, true);
            }
        }

        /// <summary>
        /// After expanding, brings the dropdown itself into view with animation so the newly shown
        /// rows are reachable.
        /// </summary>
        private async Task Dropdown_AfterExpanding(object sender, System.EventArgs e)
        {
            var senderAsDropdownList = sender as DropdownList;

            if (senderAsDropdownList != null)
            {
                await scrollView.ScrollToAsync(senderAsDropdownList, ScrollToPosition.MakeVisible, true);
            }
        }

    }
}
