/*
 * Builds the app's side menu as one scrollable column of tappable rows, whose commands, visibility
 * and some texts and icons come from a FlyoutMenuViewModel through bindings. The constructor sets
 * the page title and icon, then builds the whole view tree once through CreateLayout. That tree
 * holds a header image, a name block, account and maintenance rows, help and about rows, and two
 * collapsible dropdowns. Both dropdowns scroll the shared scrollView field when they open or
 * close, and the troubleshooting one also notifies an ISpecialFeatures service. Most bindings
 * resolve against the view model set as BindingContext on the inner stack, while a few
 * special-features bindings name SpecialFeaturesContext as an explicit source instead.
 */
using System.Threading.Tasks;
using SharedCore;
using SharedCore.ApplicationConfiguration;
using SharedResources.AutomationIds;
using SharedResources.Images;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.DropDownLists;
using SharedUI.Helpers;
using SharedUI.Pages;
using DalviDex.AssistedLiving.DigitalKey;
using QuabeLio.Viewmodels.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using System;
using SharedUI.Navigation;

namespace QuabeLio.Pages.Common.Flyout
{
    public class FlyoutMenuPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = "FlyoutMenuPage";

        /// <summary>
        /// Assigned once at the end of CreateLayout and read by all four dropdown handlers to
        /// scroll. The constructor builds the layout before the page can be shown, so the field is
        /// set before any dropdown can fire.
        /// </summary>
        private ScrollView scrollView;

        public FlyoutMenuPage(INavigationService navigation, FlyoutMenuViewModel viewModel)
            : base(navigation, viewModel, false, true)
        {
            // Must be assigned before CreateLayout runs, because the layout code reads ViewModel
            // directly (ChangeLogLevelCommand, CrashWithDelayText, SpecialFeaturesContext) and
            // would hit a null reference otherwise.
            ViewModel = viewModel;
            BackgroundColor = SharedStyles.BackgroundColor;

            this.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.Page);
            Title = "Menu";
            IconImageSource = SharedControls.LoadIconAsSource(IconFont.Hamburger, SharedStyles.SnowWhite);
            Content = CreateLayout();
        }

        #region Properties

        /// <summary>
        /// Get-only, so the bindings and the direct reads made while building the layout all refer
        /// to the same instance for the life of the page.
        /// </summary>
        public FlyoutMenuViewModel ViewModel { get; }
        #endregion Properties

        private Layout CreateLayout()
        {
            // Children are added in on-screen order, so the order of the Add calls below is the
            // top-to-bottom order of the menu.
            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = SharedStyles.BackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 1
            };

            var flyoutHeaderImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            // The binding paths use nameof, but they are not resolved yet: they resolve against
            // the BindingContext set on this stack near the end of CreateLayout.
            flyoutHeaderImage.SetBinding(Image.SourceProperty, nameof(ViewModel.HeaderImageSource));

            stackLayout.Children.Add(flyoutHeaderImage);

            StackLayout nameLayout = new StackLayout
            {
                Margin = new Thickness(16, 0, 0, 16)
            };

            var nameText = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = SharedStyles.PrimaryTextColor,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            nameText.SetBinding(Label.TextProperty, nameof(ViewModel.ResourceName));

            var idText = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = SharedStyles.SecondaryTextColor,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            idText.SetBinding(Label.TextProperty, nameof(ViewModel.ResourceId));

            nameLayout.Children.Add(nameText);
            nameLayout.Children.Add(idText);
            // Visibility is bound on the container rather than on each label, so the name and the
            // id always show or hide together.
            nameLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowResourceSegment));
            nameLayout.SetAutomationId(AutomationIds.DorreVik.CommonDorreVik.FlyoutMenuPage.ResourceSegment);

            stackLayout.Children.Add(nameLayout);

            var topSpacer = SharedControls.GetSpacerMicro(SharedStyles.SpacingGrayColor);
            // Only this first divider follows IsLoggedIn; the two later dividers have no
            // visibility binding and are always shown.
            topSpacer.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.IsLoggedIn));
            stackLayout.Children.Add(topSpacer);


            // Each menu row below repeats the same pattern: bind its command, bind visibility to a
            // Show flag on the view model, and set an automation id so UI tests can find it.
            var upgradeSegment = new InformationSegmentWithHeaderAndIcons(SharedResource.TextAppInfoUpgrade, SharedResource.TextAppInfoUpgradeDesc, SharedControls.LoadIconAsSource(IconFont.Boxcogarrow), null, true);

            upgradeSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.UpgradeCommand));
            upgradeSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowUpgradeSegment));
            upgradeSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.UpgradeAppButton);
            stackLayout.Children.Add(upgradeSegment);

            var reregisterSegment = new InformationSegmentWithHeaderAndIcons(SharedResource.TextAppInfoReRegister, SharedResource.TextAppInfoReRegisterDesc, SharedControls.LoadIconAsSource(IconFont.Cyclingarrows), null, true);
            reregisterSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.ReregisterCommand));
            reregisterSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowReregisterSegment));
            reregisterSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.ReregisterButton);
            stackLayout.Children.Add(reregisterSegment);

            var deleteLocalSegment = new InformationSegmentWithHeaderAndIcons(SharedResource.TextAppInfoEraseData, SharedResource.TextAppInfoEraseDataDesc, SharedControls.LoadIconAsSource(IconFont.Trashbin), null, true);
            deleteLocalSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.DeleteDataCommand));
            deleteLocalSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowDeleteDataSegment));
            deleteLocalSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.DeleteAllDataButton);
            stackLayout.Children.Add(deleteLocalSegment);

            var logoutSegment = new InformationSegmentWithIcons(SharedResource.TextAccountLogout, SharedControls.LoadIconAsSource(IconFont.Logout), null);
            logoutSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.LogoutCommand));
            logoutSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowLogoutSegment));
            logoutSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.LogoutButton);
            stackLayout.Children.Add(logoutSegment);

            var syncDataSegment = new InformationSegmentWithIcons(SharedResource.TextAppInfoSyncData, SharedControls.LoadIconAsSource(IconFont.Cyclingarrows), null);
            syncDataSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.SyncDataCommand));
            syncDataSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowSyncDataSegment));
            syncDataSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.SyncDataButton);
            stackLayout.Children.Add(syncDataSegment);

            var lockAppSegment = new InformationSegmentWithIcons(SharedResource.TextAccountLockApp, SharedControls.LoadIconAsSource(IconFont.Mobiledevicepadlock), null);
            lockAppSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.LockAppCommand));
            lockAppSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowLockAppSegment));
            lockAppSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.ScreenLockButton);
            stackLayout.Children.Add(lockAppSegment);

            var changePasswordSegment = new InformationSegmentWithIcons(SharedResource.ChangePassword, SharedControls.LoadIconAsSource(IconFont.Padlock), SharedControls.LoadIconAsSource(IconFont.Chevronright));
            changePasswordSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.ChangePasswordCommand));
            changePasswordSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowChangePasswordSegment));
            changePasswordSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.ChangePasswordButton);
            stackLayout.Children.Add(changePasswordSegment);

            var lowerTopSpacer = SharedControls.GetSpacerMicro(SharedStyles.SpacingGrayColor);

            stackLayout.Children.Add(lowerTopSpacer);

            var helpAFriendSegment = new InformationSegmentWithIconAndIconButton(SharedResource.TextHelpAFriend, SharedControls.LoadIconAsSource(IconFont.Play), SharedControls.LoadIconAsSource(IconFont.Infocircle, iconColor: SharedStyles.BlueMonday), SharedStyles.BlueMonday12);
            helpAFriendSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.HelpAFriendCommand));
            helpAFriendSegment.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowHelpAFriendSegment));
            helpAFriendSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.HelpAFriendButton);
            // The info icon gets its own command binding, separate from the HelpAFriendCommand
            // bound on the row itself.
            helpAFriendSegment.IconButton.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.HelpAFriendInfoCommand));
            stackLayout.Children.Add(helpAFriendSegment);

            // The About row has no visibility binding, so it is shown in every state.
            var aboutSegment = new InformationSegmentWithIcons(SharedResource.TextAppInfoAbout, SharedControls.LoadIconAsSource(IconFont.Infocircle), SharedControls.LoadIconAsSource(IconFont.Chevronright));
            aboutSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.AboutCommand));
            aboutSegment.SetAutomationId(AutomationIds.DorreVik.CommonDorreVik.FlyoutMenuPage.AboutButton);
            stackLayout.Children.Add(aboutSegment);

            var secondLowerTopSpacer = SharedControls.GetSpacerMicro(SharedStyles.SpacingGrayColor);
            stackLayout.Children.Add(secondLowerTopSpacer);

            stackLayout.Children.Add(GetTroubleshootingLayout());
            stackLayout.Children.Add(GetSpecialFeaturesLayout());

            // ScrollView is a feature that wraps another view and adds ability to scroll
            scrollView = new ScrollView
            {
                Content = stackLayout
            };
            // Set after all children are added. Every child, including the rows inside both
            // dropdowns, inherits this context, so each nameof path above resolves against
            // ViewModel.
            stackLayout.BindingContext = ViewModel;

            return scrollView;
        }

        /// <summary>
        /// Builds the troubleshooting group: four rows in a gray stack, wrapped in a DropdownList
        /// whose open and close events drive scrolling and the special-features notifications.
        /// </summary>
        private DropdownList GetTroubleshootingLayout()
        {
            var toggleLegacyModeSection = new InformationSegmentWithIcons(SharedResource.TextActivateLegacyMode, SharedControls.LoadIconAsSource(IconFont.Play), null);
            toggleLegacyModeSection.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.ActivateLegacyModeCommand));
            toggleLegacyModeSection.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowLegacyModeSegment));
            // The row's label text and icon are both bound. Once the context applies, the text
            // passed to the constructor is replaced by LegacyModeText and the Play icon by
            // LegacyModeIcon.
            toggleLegacyModeSection.Information.SetBinding(Label.TextProperty, nameof(ViewModel.LegacyModeText));
            toggleLegacyModeSection.Icon.SetBinding(Image.SourceProperty, nameof(ViewModel.LegacyModeIcon));
            toggleLegacyModeSection.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.ActivateLegacyModeButton);

            // This row has no visibility binding, so it always appears inside the dropdown. Its
            // starting icon is replaced by ServerConnectionImageSource once the binding resolves.
            var checkServerConnection = new InformationSegmentWithIcons(SharedResource.TextAboutCheckServerConnection, SharedControls.LoadIconAsSource("\uE953"), null);
            checkServerConnection.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.CheckServerConnectionButton);
            checkServerConnection.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.CheckServerConnectionCommand));
            checkServerConnection.Icon.SetBinding(Image.SourceProperty, nameof(ViewModel.ServerConnectionImageSource));

            var reportProblemSegment = new InformationSegmentWithHeaderAndIcons(SharedResource.TextReportAProblemMenuHeader, SharedResource.TextReportAProblemMenuInformation, SharedControls.LoadIconAsSource(IconFont.Warningtriangle, SharedStyles.RoadConeOrange), null, true);

            reportProblemSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.ReportProblemButton);
            reportProblemSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.ReportProblemCommand));

            // Unlike the other rows, Command is assigned directly instead of bound. The row keeps
            // the command object that existed at build time and will not follow a later change to
            // the property's value.
            var changeLogLevel = new InformationSegmentWithHeaderAndIcons(SharedResource.ChangeLogLevelHeader, SharedResource.ChangeLogLevelText, SharedControls.LoadIconAsSource(IconFont.Padtext), null, true)
            {
                Command = ViewModel.ChangeLogLevelCommand
            };
            changeLogLevel.SetAutomationId(AutomationIds.PI.CommonPI.FlyoutMenuPage.ChangeLogLevelButton);

            var dropDownLayout = new StackLayout
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                Spacing = 1,
                Margin = 0
            };

            dropDownLayout.Children.Add(toggleLegacyModeSection);
            dropDownLayout.Children.Add(checkServerConnection);
            dropDownLayout.Children.Add(reportProblemSegment);
            dropDownLayout.Children.Add(changeLogLevel);

            var template = new DropDownTemplate(SharedResource.DropDownTroubleshooting);

            template.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.FlyoutMenuPage.TroubleshootingDropdown);
            var dropDownlist = new DropdownList(template, dropDownLayout, false);
            dropDownlist.AfterExpanding += TroubleshootingDropDown_AfterExpanding;
            dropDownlist.BeforeCollapsing += TroubleshootingDropDown_BeforeCollapsing;

            return dropDownlist;
        }

        /// <summary>
        /// On collapse, the ScrollToAsync call targets the dropdown's Parent, which is the outer
        /// menu stack that fills the scroll view from its top. The menu therefore scrolls back to
        /// its start instead of staying at a position the shrinking list no longer fills.
        /// </summary>
        private async Task TroubleshootingDropDown_BeforeCollapsing(object sender, System.EventArgs e)
        {
            if (sender is DropdownList dropDownlist)
            {
                // Turns set the special features context to unactivated
                DependencyService.Get<ISpecialFeatures>()?.OnClosingTroubleshooting();
                await scrollView.ScrollToAsync(dropDownlist.Parent, ScrollToPosition.Start, true);
            }
        }

        /// <summary>
        /// After expanding, the dropdown itself is scrolled to the top of the view, so its newly
        /// shown rows come into sight below the header.
        /// </summary>
        private async Task TroubleshootingDropDown_AfterExpanding(object sender, System.EventArgs e)
        {
            if (sender is DropdownList dropDownlist)
            {
                // Turns set the special features context to activated
                DependencyService.Get<ISpecialFeatures>()?.OnOpeningTroubleshooting();
                await scrollView.ScrollToAsync(dropDownlist, ScrollToPosition.Start, true);
            }
        }

        /// <summary>
        /// Builds the special-features group. Unlike the troubleshooting group, its own visibility
        /// and one row's visibility come from SpecialFeaturesContext rather than from the inherited
        /// context.
        /// </summary>
        private DropdownList GetSpecialFeaturesLayout()
        {
            var stackLayout = SharedControls.GetStackLayout();

            stackLayout.Spacing = 1;
            stackLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;

            var crashSegment = new InformationSegmentWithIcons("Crash app", SharedControls.LoadIconAsSource(IconFont.Warningtriangle), null);
            crashSegment.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.CrashCommand));
            stackLayout.Children.Add(crashSegment);

            // The first text is read straight from the view model, and the binding on the next
            // lines then keeps the label in step with later changes to CrashWithDelayText.
            var crashSegmentWithDelay = new InformationSegmentWithIcons(ViewModel.CrashWithDelayText, SharedControls.LoadIconAsSource(IconFont.Warningtriangle), null);
            crashSegmentWithDelay.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.CrashWithDelayCommand));
            crashSegmentWithDelay.Information.SetBinding(Label.TextProperty, nameof(ViewModel.CrashWithDelayText));
            stackLayout.Children.Add(crashSegmentWithDelay);

            // The switch's starting state is read once from CoreInfo, falling back to false when
            // CoreInfo is null. Its Toggled event goes straight to the view model handler, so the
            // switch reports changes but does not follow later changes made elsewhere.
            var disableAllServerCommunicationToggle = new SwitchWithText(SharedResource.TextDisableServerCommunication, VelriVex.AbstractVelriVex.Core.CoreInfo?.DisableAllServerCommunication ?? false);
            disableAllServerCommunicationToggle.Toggled += ViewModel.CellDisableServerCommunication_Toggled;
            stackLayout.Children.Add(disableAllServerCommunicationToggle);

            var testLocks = new InformationSegmentWithIcons("Lock Testinator", SharedControls.LoadIconAsSource(IconFont.Keysafe), null);
            testLocks.SetBinding(CommandGridLayout.CommandProperty, nameof(ViewModel.TestLocksCommand));
            // The Binding's last argument sets an explicit source that overrides the inherited
            // BindingContext. This row shows only while SpecialFeaturesElevated is true on
            // SpecialFeaturesContext.
            testLocks.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ViewModel.SpecialFeaturesElevated), BindingMode.Default, null, null, null, ViewModel.SpecialFeaturesContext));
            stackLayout.Children.Add(testLocks);

            DropdownList dropdownList = new DropdownList(new DropDownTemplate("Special features"), stackLayout, false);

            dropdownList.AfterExpanding += SpecialFeaturesDropdown_AfterExpanding;
            dropdownList.BeforeCollapsing += SpecialFeaturesDropdown_BeforeCollapsing;
            // The whole dropdown is shown only while SpecialFeaturesEnabled is true on
            // SpecialFeaturesContext. When it is hidden, none of its rows, including the crash
            // rows and the switch, can be reached.
            dropdownList.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ViewModel.SpecialFeaturesEnabled), BindingMode.Default, null, null, null, ViewModel.SpecialFeaturesContext));
            return dropdownList;
        }

        /// <summary>
        /// Scrolls the same way as the troubleshooting collapse handler, back to the start of the
        /// menu, but sends no service notification.
        /// </summary>
        private async Task SpecialFeaturesDropdown_BeforeCollapsing(object sender, System.EventArgs e)
        {
            if (sender is DropdownList dropDownlist)
            {
                await scrollView.ScrollToAsync(dropDownlist.Parent, ScrollToPosition.Start, true);
            }
        }

        /// <summary>
        /// Brings the opened dropdown to the top of the view, matching the troubleshooting expand
        /// behaviour without the notification.
        /// </summary>
        private async Task SpecialFeaturesDropdown_AfterExpanding(object sender, System.EventArgs e)
        {
            if (sender is DropdownList dropDownlist)
            {
                await scrollView.ScrollToAsync(dropDownlist, ScrollToPosition.Start, true);
            }
        }

        /// <summary>
        /// Nothing is left to prepare here, because the constructor has already built the full
        /// layout and the bindings fill it from the view model.
        /// </summary>
        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

    }
}
