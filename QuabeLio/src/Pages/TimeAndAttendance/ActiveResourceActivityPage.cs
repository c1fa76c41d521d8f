/*
 * Builds the screen for one resource activity: an optional planned-time section and
 * planned-activity text, a list of resource tasks, a toolbar button for removing the activity, and
 * a fixed button for ending it. The constructor builds everything synchronously from the view
 * model, and the private builders read the stored view model field, so it is assigned before any
 * of them run. User actions are forwarded to view-model commands: task selection, removal and
 * ending. Visibility bindings resolve once the view model becomes the page's BindingContext.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SharedResources.Resources;
using SharedResources.Styles;
using SharedResources.AutomationIds;

using SharedUI;
using SharedUI.Controls.Buttons;
using SharedUI.Pages;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.ViewModels;

using Xamarin.Forms;

using QuabeLio.Viewmodels.TimeAndAttendance;
using QuabeLio.CustomControls.Repeaters.ResourceTasks;
using QuabeLio.CustomControls.Layouts;

namespace QuabeLio.Pages.TimeAndAttendance
{
    class ActiveResourceActivityPage : AbstractRenritoPage
    {
        /// <summary>
        /// Holds the same view model passed to the base page, so the builder methods can read its
        /// values and commands directly.
        /// </summary>
        private readonly ActiveResourceActivityViewModel activeResourceActivityViewModel;

        /// <summary>
        /// The resource activity id is formatted into the page automation id, so each activity page
        /// gets a distinct id.
        /// </summary>
        public ActiveResourceActivityPage(INavigationService navigation, ActiveResourceActivityViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            activeResourceActivityViewModel = viewModel;
            PageTitle = activeResourceActivityViewModel.Title;

            BackgroundColor = SharedStyles.BackgroundGrayColor;

            // Add a automation id for Automated Testing
            AutomationExtension.SetAutomationId(this, string.Format(AutomationIds.HomeCare.TimeAndAttendance.ActiveResourceActivityPage.PageId, activeResourceActivityViewModel.ResourceActivityId));

            // The outer grid holds the scroll view in row 0 and the end button in row 1, so the
            // end button stays outside the scroll view and does not scroll with the content.
            var topLayout = SharedControls.GetMainGrid();
            var layout = SharedControls.GetGrid();
            // Rows are, in order, time section, planned description, tasks header and task list;
            // each is Auto-sized so its height follows its content.
            layout.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
            };
            layout.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            var timeLayout = GetTimeLayout();
            // Shown only for planned activities; the binding resolves against the view model once
            // it becomes BindingContext below.
            timeLayout.SetBinding(IsVisibleProperty, nameof(activeResourceActivityViewModel.IsPlannedActivity));
            layout.Children.Add(timeLayout, 0, 0);

            var plannedActivityDescriptionLayout = GetPlannedActivityDescriptionLayout();
            // Uses the same IsPlannedActivity property as the time section, written as a literal
            // name, so both sections appear and disappear together.
            plannedActivityDescriptionLayout.SetBinding(IsVisibleProperty, "IsPlannedActivity");
            layout.Children.Add(plannedActivityDescriptionLayout, 0, 1);

            layout.Children.Add(SharedControls.GetHeaderLabel(SharedResource.TextResourceTasks), 0, 2);

            // Tasks are sorted ascending by Item.SortOrder; OrderBy produces a separate sequence,
            // so the repeater shows the order that holds when it enumerates the items.
            var taskRepeater = new ResourceTaskRepeater<ResourceTaskSelectorCell>
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = activeResourceActivityViewModel.ResourceTaskItems.OrderBy(o => o.Item.SortOrder)
            };
            taskRepeater.ItemSelected += (sender, e) =>
            {
                // The selection event args themselves are passed as the command parameter, so the
                // command must accept that type.
                activeResourceActivityViewModel.ResourceTaskItemSelectedCommand.Execute(e);
            };

            layout.Children.Add(taskRepeater, 0, 3);

            AddToolbarItems();

            // Setting the context here activates every SetBinding call made above; child views
            // inherit this context.
            BindingContext = activeResourceActivityViewModel;

            // Wrap layout in scrollview to make it future proof for non phone devices.
            var scrollView = new ScrollView
            {
                Content = layout
            };

            topLayout.Children.Add(scrollView, 0, 0);
            // Built after the scroll view so it sits in the second row of the outer grid.
            topLayout.Children.Add(GetEndResourceActivityButton(), 0, 1);

            Content = topLayout;
        }

        /// <summary>
        /// All UI is created in the constructor, so no asynchronous setup is needed and an already
        /// completed task is returned.
        /// </summary>
        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The toolbar item's Text is the same automation id string that is also set through
        /// SetAutomationId; tapping it runs RemoveResourceActivityCommand with no parameter.
        /// </summary>
        private void AddToolbarItems()
        {
            var removeResourceActivityToolbarButton = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\ue94b", SharedStyles.NavigationBarContentColor, 24),
                Command = activeResourceActivityViewModel.RemoveResourceActivityCommand,
                Text = AutomationIds.HomeCare.TimeAndAttendance.ActiveResourceActivityPage.RemoveResourceActivityIcon,
                Order = ToolbarItemOrder.Primary,
            };

            AutomationExtension.SetAutomationId(removeResourceActivityToolbarButton,
                AutomationIds.HomeCare.TimeAndAttendance.ActiveResourceActivityPage.RemoveResourceActivityIcon);
            ToolbarItems.Add(removeResourceActivityToolbarButton);
        }

        /// <summary>
        /// The right label gets the ActivityTime string once here rather than through a binding, so
        /// it shows the value the view model held when the page was built.
        /// </summary>
        private StackLayout GetTimeLayout()
        {
            var topStackLayout = SharedControls.GetStackLayout();

            var headerStackLayout = SharedControls.GetStackLayout();
            headerStackLayout.Orientation = StackOrientation.Horizontal;
            headerStackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerStackLayout.VerticalOptions = LayoutOptions.Center;

            headerStackLayout.Children.Add(SharedControls.GetHeaderLabel(SharedResource.TextTime));

            var timeLayout = new IconAndTwoLabelsLayout(SharedControls.LoadIconAsSource("\ue917"));

            timeLayout.Padding = SharedStyles.GetThickness16();
            timeLayout.LeftLabel.Text = SharedResource.TextPlannedTime;
            timeLayout.RightLabel.Text = activeResourceActivityViewModel.ActivityTime;

            topStackLayout.Children.Add(headerStackLayout);
            topStackLayout.Children.Add(timeLayout);

            return topStackLayout;
        }

        /// <summary>
        /// With a name, a header label is shown; with no name but a description, a small spacer is
        /// added instead; a description label then follows if one exists. For example, an empty
        /// name with description "X" yields spacer then description, and if both are blank the
        /// layout stays empty.
        /// </summary>
        private StackLayout GetPlannedActivityDescriptionLayout()
        {
            var topStackLayout = SharedControls.GetStackLayout();

            if (!string.IsNullOrWhiteSpace(activeResourceActivityViewModel.PlannedActivityName))
            {
                // Clears children from the freshly created layout before the name header is added
                // as its first child.
                topStackLayout.Children.Clear();

                var nameLabel = SharedControls.GetHeaderLabel(activeResourceActivityViewModel.PlannedActivityName);
                topStackLayout.Children.Add(nameLabel);
            }
            else if (!string.IsNullOrWhiteSpace(activeResourceActivityViewModel.PlannedActivityDescription))
            {
                topStackLayout.Children.Add(SharedControls.GetSpacerSmall());
            }

            if (!string.IsNullOrWhiteSpace(activeResourceActivityViewModel.PlannedActivityDescription))
            {
                var descriptionStackLayout = SharedControls.GetStackLayout();

                var descriptionLabel = SharedControls.GetLabel(activeResourceActivityViewModel.PlannedActivityDescription,
                                                               NamedSize.Medium, 0);
                // 16 horizontal and 8 vertical margin inset the description text from the page
                // edges.
                descriptionLabel.Margin = new Thickness(16, 8, 16, 8);
                descriptionStackLayout.Children.Add(descriptionLabel);

                topStackLayout.Children.Add(descriptionStackLayout);
            }

            return topStackLayout;
        }

        /// <summary>
        /// The end button fills the width of a transparent stack layout, so only the red button
        /// shows against the page background.
        /// </summary>
        private StackLayout GetEndResourceActivityButton()
        {
            var layout = SharedControls.GetStackLayout();

            layout.BackgroundColor = Color.Transparent;

            var endResourceActivityButton = new RenritoButton
            {
                Text = SharedResource.ButtonEndResourceActivity,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.TomatoRed,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Add automation id for Automated Testing
            AutomationExtension.SetAutomationId(endResourceActivityButton,
                AutomationIds.HomeCare.TimeAndAttendance.ActiveResourceActivityPage.EndButton);

            endResourceActivityButton.Clicked += (object sender, EventArgs e) =>
            {
                // The click's EventArgs are passed as the command parameter.
                activeResourceActivityViewModel.EndResourceActivityCommand.Execute(e);
            };

            layout.Children.Add(endResourceActivityButton);

            return layout;
        }
    }
}
