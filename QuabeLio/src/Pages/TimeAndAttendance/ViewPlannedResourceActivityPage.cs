/*
 * Builds a view of one planned resource activity: a scrolling column with the activity's name and
 * description, a header and a repeater of its resource tasks, with a start button placed below the
 * scroll area. The constructor assigns the viewModel field first, because both private layout
 * builders read it. Choosing a task in the repeater reveals the start button, which runs the view
 * model's StartVisitCommand. The name, spacer and description visibilities are bound by property
 * name and resolve against the view model once BindingContext is set at the end of the
 * constructor.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedUI;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ValueConveters;
using Xamarin.Forms;
using QuabeLio.CustomControls.Repeaters.ResourceTasks;
using QuabeLio.Viewmodels.TimeAndAttendance;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class ViewPlannedResourceActivityPage : AbstractRenritoPage
    {
        /// <summary>
        /// Tag passed to Logger.Info so this page's log lines can be told apart.
        /// </summary>
        private const string DEBUG_TAG = "ViewResourceActivityPage";
        private StackLayout startActivityButtonLayout;
        /// <summary>
        /// Same instance handed to the base constructor; kept here so the layout builders can read
        /// its properties and commands.
        /// </summary>
        public ViewPlannedResourceActivityViewModel viewModel;

        public ViewPlannedResourceActivityPage(INavigationService navigation, ViewPlannedResourceActivityViewModel viewModel) : base(navigation, viewModel)
        {
            this.viewModel = viewModel;
            PageTitle = viewModel.Title;
            // The format fills in the activity's ObjectId, so each activity opened gets its own
            // page automation id.
            this.SetAutomationId(string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedResourceActivityPage.PageId, viewModel.PlannedResourceActivity.ObjectId));
            BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor;
            var mainGrid = SharedControls.GetMainGrid();
            var grid = SharedControls.GetGrid();
            // Three content-sized rows: description block, task header, task repeater.
            grid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)}
            };

            // With a single column, the star factor of 100 only makes it take the full width.
            grid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star)}
            };

            var plannedActivityDescriptionLayout = GetPlannedActivityDescriptionLayout();
            grid.Children.Add(plannedActivityDescriptionLayout, 0, 0);

            grid.Children.Add(SharedControls.GetHeaderLabel(SharedResources.Resources.SharedResource.TextResourceTasks), 0, 1);
            var resourceTaskRepeater = new ResourceTaskRepeater<ResourceTaskSelectorCell>
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = viewModel.ResourceTaskItems
            };
            // Any item tap reveals the start button; the handler ignores which task was chosen.
            resourceTaskRepeater.ItemSelected += ResourceTaskRepeater_ItemSelected;

            grid.Children.Add(resourceTaskRepeater, 0, 2);

            startActivityButtonLayout = GetStartActivityButton();
            // Hidden until the first task selection; the handler below is the only code here that
            // shows it again.
            startActivityButtonLayout.IsVisible = false;
            var scrollView = new ScrollView
            {
                Content = grid
            };

            // The scroll view and button sit in separate rows of the main grid, so scrolling the
            // tasks does not move the button.
            mainGrid.Children.Add(scrollView, 0, 0);
            mainGrid.Children.Add(startActivityButtonLayout, 0, 1);

            Content = mainGrid;
            BindingContext = viewModel;
        }

        private void ResourceTaskRepeater_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            // Nothing in this page hides the button again once it has been shown.
            startActivityButtonLayout.IsVisible = true;
        }

        private StackLayout GetPlannedActivityDescriptionLayout()
        {
            var mainLayout = SharedControls.GetStackLayout();

            // Text is read once here, not bound, so later changes to PlannedResourceActivityName
            // do not update the label.
            var activityNameLabel = SharedControls.GetHeaderLabel(viewModel.PlannedResourceActivityName);
            activityNameLabel.SetBinding(IsVisibleProperty, nameof(viewModel.ShowPlannedResourceActivityName));
            mainLayout.Children.Add(activityNameLabel);

            var spacerSmall = SharedControls.GetSpacerSmall();
            // ShowPlannedResourceActivityName goes through NotValueConverter and
            // ShowPlannedResourceActivityDescription goes in unchanged; AndValueConverter combines
            // the two into the spacer's visibility.
            spacerSmall.SetBinding(IsVisibleProperty, new MultiBinding
            {
                Bindings = { new Binding(nameof(viewModel.ShowPlannedResourceActivityName), BindingMode.Default, new NotValueConverter()), new Binding(nameof(viewModel.ShowPlannedResourceActivityDescription)) },
                Converter = new AndValueConverter()
            });
            mainLayout.Children.Add(spacerSmall);


            var activityDescriptionLayout = SharedControls.GetStackLayout();
            activityDescriptionLayout.SetBinding(IsVisibleProperty, new Binding(nameof(viewModel.ShowPlannedResourceActivityDescription)));

            // Description text is also read once rather than bound; only the surrounding layout's
            // visibility follows the view model.
            var plannedActivityDescriptionLabel = SharedControls.GetLabel(viewModel.PlannedResourceActivityDescription, NamedSize.Medium);
            // 16 units of horizontal inset and 8 vertical.
            plannedActivityDescriptionLabel.Margin = new Thickness(16, 8, 16, 8);
            activityDescriptionLayout.Children.Add(plannedActivityDescriptionLabel);
            mainLayout.Children.Add(activityDescriptionLayout);

            return mainLayout;
        }

        private StackLayout GetStartActivityButton()
        {
            // Assigns the field directly as well as returning the layout, so the constructor's
            // assignment stores the same instance.
            startActivityButtonLayout = SharedControls.GetStackLayout();
            startActivityButtonLayout.IsVisible = VelriVex.AbstractVelriVex.Core.TimeAndAttendance.Authorization.Permissions.AllowStartResourceActivity;
            startActivityButtonLayout.BackgroundColor = Color.Transparent;

            var startVisitButton = new SharedUI.Controls.Buttons.RenritoButton
            {
                Text = SharedResources.Resources.SharedResource.ButtonStartResourceActivity,
                TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedResources.Styles.SharedStyles.PayDayGreen,
                Margin = SharedResources.Styles.SharedStyles.GetThickness08(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = viewModel.StartVisitCommand
            };
            startVisitButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedResourceActivityPage.StartButton);

            startActivityButtonLayout.Children.Add(startVisitButton);

            return startActivityButtonLayout;
        }

        /// <summary>
        /// No asynchronous work: it only logs and returns an already completed task.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            return Task.CompletedTask;
        }
    }
}
