/*
 * Adds a timesheets toolbar item to personal-assistance pages. The item runs the view model's
 * OpenTimesheetsCommand, and its visibility follows ShowTimesheetsToolbarItem. Its icon is one of
 * two glyphs, picked by HasTimesheetNotification; it is set in the constructor and loaded again in
 * OnAppearing.
 */
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using Xamarin.Forms;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Navigation;
using SharedUI.Pages;
using QuabeLio.Viewmodels.PersonalAssistance;

namespace QuabeLio.Pages.PersonalAssistance
{
    public abstract class AbstractPAPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(AbstractPAPage);

        private readonly ToolbarItem timesheetsToolbarItem;
        private readonly PAViewModel viewModel;

        public AbstractPAPage(INavigationService navigation, PAViewModel pAViewModel) : base(navigation, pAViewModel)
        {
            viewModel = pAViewModel;

            timesheetsToolbarItem = new BindableToolbarItem
            {
                Text = AutomationIds.HomeCare.PersonalAssistance.AbstractPAPage.OpenTimesheetsButton,
                Command = viewModel.OpenTimesheetsCommand,
                Order = ToolbarItemOrder.Default,
                IconImageSource = SharedControls.LoadIconAsSource(viewModel.HasTimesheetNotification ? "\uE909" : "\uE938",
                                                                               SharedStyles.NavigationBarContentColor)
            };
            this.timesheetsToolbarItem.Parent = this;
            SharedUI.Helpers.AutomationExtension.SetAutomationId(timesheetsToolbarItem, AutomationIds.HomeCare.PersonalAssistance.AbstractPAPage.OpenTimesheetsButton);
            // The path comes from nameof, so it is just the property name. It resolves against the
            // BindingContext set on the next line, which is the view model rather than the page's
            // own context.
            timesheetsToolbarItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(viewModel.ShowTimesheetsToolbarItem));
            timesheetsToolbarItem.BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The icon is a plain value, not a binding, so a HasTimesheetNotification change made
            // while the page was hidden only shows once this runs on the next appearance.
            if (timesheetsToolbarItem != null)
            {
                timesheetsToolbarItem.IconImageSource = SharedControls.LoadIconAsSource(viewModel.HasTimesheetNotification ? "\uE909" : "\uE938",
                                                                                  SharedStyles.NavigationBarContentColor);
            }
        }
    }
}
