/*
 * Shows a scrollable list of a client's planned activities, grouped so that each group gets a date
 * heading and its own repeater. The constructor builds the fixed part of the page: a bordered
 * details button inside a vertical stack, which sits in a scroll view. InitializePage then walks
 * the view model's grouped list and appends the headings and repeaters to that same stack. The
 * stack is created in the constructor, so the constructor must run before InitializePage.
 */
using System.Linq;
using System.Threading.Tasks;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Pages;
using Xamarin.Forms;
using QuabeLio.Viewmodels.TimeAndAttendance;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Navigation;
using QuabeLio.CustomControls.Repeaters.PlannedActivities;
using VelriVex;
using SharedCore.Time;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class ViewFuturePlannedClientActivitiesPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = "ViewFuturePlannedClientActivitiesPage";
        /// <summary>
        /// Shared by the constructor and InitializePage; it holds the details button first, then
        /// one heading and repeater per activity group.
        /// </summary>
        private readonly StackLayout scrollableContent;
        private readonly ViewFuturePlannedClientActivitiesViewModel viewModel;

        internal ViewFuturePlannedClientActivitiesPage(INavigationService navigation,
            ViewFuturePlannedClientActivitiesViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            this.viewModel = viewModel;

            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ViewFuturePlannedClientActivitiesPage.Page);

            PageTitle = viewModel.Title;

            var grid = SharedControls.GetMainGrid();

            var detailsButton = new RenritoButton
            {
                BorderColor = SharedStyles.BlueMonday,
                BorderWidth = 2d,
                Command = viewModel.ShowDetailsCommand
            };

            detailsButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ViewFuturePlannedClientActivitiesPage.ShowDetailsButton);
            // These bindings have no source of their own, so they resolve against the view model
            // set as the page's BindingContext below, inherited through the layout tree.
            detailsButton.SetBinding(BackgroundColorProperty, new Binding("BackgroundColor"));
            detailsButton.SetBinding(Button.TextColorProperty, new Binding("TextColor"));
            detailsButton.SetBinding(Button.TextProperty, new Binding("Text"));

            scrollableContent = SharedControls.GetStackLayout();
            scrollableContent.Orientation = StackOrientation.Vertical;
            scrollableContent.Spacing = 8d;
            scrollableContent.BackgroundColor = SharedStyles.BackgroundGrayColor;
            scrollableContent.Padding = SharedStyles.GetThickness16(true, true, true, true);
            scrollableContent.Children.Add(detailsButton);

            // The scroll view wraps the whole stack, so the button scrolls away together with the
            // activity list.
            grid.Children.Add(new ScrollView
            {
                Content = scrollableContent
            }, 0, 0);

            Content = grid;
            // Set last, after the bound controls are in the tree, so the button's bindings resolve
            // against the view model.
            BindingContext = viewModel;
        }

        /// <summary>
        /// Appends to the stack and never clears it, so each call adds its headings and repeaters
        /// again below the existing ones.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            VelriVex.AbstractVelriVex.Core.Analytics.TrackEvent("View Future Planned Client Activities Page");

            // With an empty list nothing is appended, and the page shows only the details button.
            if (viewModel.PlannedClientActivitiesList.Any())
            {
                foreach (var plannedClientActivity in viewModel.PlannedClientActivitiesList)
                {
                    // The heading for a group comes only from its first activity's start time;
                    // later activities in the group are not checked.
                    var firstActivity = plannedClientActivity.FirstOrDefault().Item;

                    // Only the date parts are compared, so any start time on the current local day
                    // gets the "today" text instead of a date.
                    if (firstActivity.StartTime.HasValue && firstActivity.StartTime.Value.Date == TimeManager.GetTimeLocal().Date)
                    {
                        scrollableContent.Children.Add(SharedControls.GetLabel(SharedResource.TextToday));
                    }
                    else if (firstActivity.StartTime.HasValue)
                    {
                        // Other days show the date as year-month-day, for example a four-digit
                        // year, two-digit month and two-digit day joined by hyphens. With no start
                        // time there is no heading, but the repeater is still added.
                        scrollableContent.Children.Add(SharedControls.GetLabel(firstActivity.StartTime.Value.Date.ToString("yyyy-MM-dd")));
                    }

                    // Each group is given its own repeater, which renders the group's items in
                    // order.
                    var repeater = new PlannedActivityRepeater
                    {
                        BackgroundColor = Color.Transparent,
                        ItemsSource = plannedClientActivity
                    };

                    scrollableContent.Children.Add(repeater);
                }
            }

            return Task.CompletedTask;
        }
    }
}
