/*
 * Builds the page for one planned workshift: a panorama image on top, a scrolling list of the
 * shift's activities and a start button at the bottom. The constructor replaces the main grid's
 * rows so the image and button take their natural height and the activity list fills the rest. The
 * button runs the view model's StartPlannedWorkshiftCommand. Its visibility is fixed when the page
 * is built.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedUI;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using QuabeLio.Appearance;
using QuabeLio.CustomControls.Repeaters.Activities;
using QuabeLio.Viewmodels.TimeAndAttendance;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class ViewPlannedWorkshiftPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(ViewPlannedWorkshiftPage);
        private readonly ViewPlannedWorkshiftViewModel viewModel;

        internal ViewPlannedWorkshiftPage(INavigationService navigation, ViewPlannedWorkshiftViewModel viewModel) : base(navigation, viewModel)
        {
            this.viewModel = viewModel;
            PageTitle = viewModel.Title;
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedWorkshiftPage.Page);
            var mainGrid = SharedControls.GetMainGrid();

            // Auto rows size to their content, so the star row, the only one here, takes all
            // remaining height whatever its factor.
            mainGrid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(6, GridUnitType.Star)},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
            };

            // Items come straight from ActivityItems rather than through a binding.
            var activityRepeater = new ActivityRepeater
            {
                ItemsSource = viewModel.ActivityItems
            };

            var startPlannedShiftLayout = SharedControls.GetStackLayout();
            startPlannedShiftLayout.BackgroundColor = Color.Transparent;

            var startPlannedShiftButton = new RenritoButton
            {
                Text = SharedResources.Resources.SharedResource.ButtonStartWorkshift,
                TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedResources.Styles.SharedStyles.PayDayGreen,
                Margin = SharedResources.Styles.SharedStyles.GetThickness08(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = viewModel.StartPlannedWorkshiftCommand,
                IsVisible = !viewModel.IsWorkshiftCompleted
            };
            startPlannedShiftButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedWorkshiftPage.StartWorkshiftButton);

            startPlannedShiftLayout.Children.Add(startPlannedShiftButton);

            var panoramaImage = new Image
            {
                Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.Fill : Aspect.AspectFill,
                Source = SharedControls.LoadImageSource(DalviDexImages.PanoramaOneWorkshift),
                Margin = new Thickness(0, 0, 0, 8)
            };
            mainGrid.Children.Add(panoramaImage, 0,0);

            var scrollView = new ScrollView
            {
                Content = activityRepeater,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always
            };

            mainGrid.Children.Add(scrollView, 0, 1);
            mainGrid.Children.Add(startPlannedShiftLayout, 0, 2);

            Content = mainGrid;
            BindingContext = viewModel;
        }

        public override Task InitializePage()
        {
            // Only logs; the page needs no asynchronous setup.
            Logger.Info(DEBUG_TAG, "Page is initializing");
            return Task.CompletedTask;
        }
    }
}
