/*
 * Builds the active-workshift page: a panorama header image with a start/end resource activity
 * button placed over it, a scrollable list of activities, an empty-state view and a button for
 * undoing the workshift start. Tapping a toolbar item or button only runs view-model commands, and
 * visibility, text and color are driven by bindings to ActiveWorkshiftViewModel. These bindings
 * take effect when the view model becomes the BindingContext at the end of the constructor.
 * Sections are stacked into the base page's TopLayout in a fixed order.
 */
using System.Threading.Tasks;
using QuabeLio.Viewmodels.TimeAndAttendance;

using Xamarin.Forms;

using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Navigation;
using SharedUI.Pages;

using SharedResources.Resources;
using SharedResources.Styles;
using SharedResources.AutomationIds;

using SharedUI.Helpers;
using QuabeLio.CustomControls.Repeaters.Activities;
using Xamarin.CommunityToolkit.ObjectModel;
using QuabeLio.Appearance;
using DalviDex.AssistedLiving.TimeAndAttendance;
using QuabeLio.CustomControls.Layouts;
using SharedCore.Logging;

namespace QuabeLio.Pages.TimeAndAttendance
{
    /// <summary>
    /// Workshift page. Time and attendance
    /// </summary>
    class ActiveWorkshiftPage : AbstractRenritoPage
    {
        /// <summary>
        /// Tag passed to the logger so log lines from this page can be identified.
        /// </summary>
        private const string DEBUG_TAG = nameof(ActiveWorkshiftPage);

        /// <summary>
        /// Exposed publicly and used both as the BindingContext and as the source of the commands
        /// wired below.
        /// </summary>
        public ActiveWorkshiftViewModel ViewModel { get; }

        public ActiveWorkshiftPage(INavigationService navigation, ActiveWorkshiftViewModel viewModel)
            : base(navigation, viewModel, false, true)
        {
            ViewModel = viewModel;

            PageTitle = ViewModel.Title;

            // The same icon is loaded in two colors, one for the focused state and one for the
            // unfocused state.
            FocusedIconImageSource = SharedControls.LoadIconAsSource("\ue997", SharedStyles.RenritoBlue);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\ue997", SharedStyles.PidgeonGray);

            // Add a automation id for Automated Testing
            AutomationExtension.SetAutomationId(this, AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.Page);

            // Tapping it does not end the workshift directly; it runs
            // DisplayEndWorkshiftActionSheetCommand.
            var endWorkshiftToolbarButton = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\ue92e", SharedStyles.NavigationBarContentColor, 24),
                Order = ToolbarItemOrder.Primary,
                Text = AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.LogoutWorkShiftIcon,
                Command = ViewModel.DisplayEndWorkshiftActionSheetCommand
            };

            AutomationExtension.SetAutomationId(endWorkshiftToolbarButton, AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.LogoutWorkShiftIcon);
            ToolbarItems.Add(endWorkshiftToolbarButton);

            // Bound once to the Activities collection from the view model.
            ActivityRepeater activityRepeater = new ActivityRepeater()
            {
                // Need to have the parent LayoutOptions as Start so that the Activities repeater doesn't fill up the entire available space
                VerticalOptions = LayoutOptions.StartAndExpand,
                ItemsSource = ViewModel.Activities
            };

            activityRepeater.ItemTapped += (sender, e) => {
                // Unlike a selection event, this passes the tapped activity item itself as the
                // command parameter, not the event args.
                viewModel.ActivityTappedCommand.Execute(e.Item);
            };

            ActivityEmptyStateLayout activityEmptyStateLayout = new ActivityEmptyStateLayout();
            // The empty-state view is visible whenever the view model reports NoActivities.
            activityEmptyStateLayout.SetBinding(IsVisibleProperty, nameof(viewModel.NoActivities));

            // Starts hidden; the binding added below then controls visibility from
            // AllowRegretStartWorkshift once BindingContext is set.
            RenritoButton regretWorkshiftButton = new RenritoButton()
            {
                Text = SharedResource.ButtonRegretWorkshift,
                Padding = new Thickness(8),
                BorderColor = SharedStyles.JackBlack87,
                BorderWidth = 1,
                IsVisible = false,
                Command = ViewModel.RegretWorkshiftStartCommand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Add automation id for Automated Testing
            AutomationExtension.SetAutomationId(regretWorkshiftButton, AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.RegretWorkshiftButton);

            regretWorkshiftButton.SetBinding(IsVisibleProperty, nameof(viewModel.AllowRegretStartWorkshift));

            Grid upperGrid = SharedControls.GetMainGrid();
            // Start alignment keeps the header grid at its content height instead of stretching
            // down the page.
            upperGrid.VerticalOptions = LayoutOptions.Start;
            upperGrid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                };
            upperGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            // On iOS the image is stretched to fill its cell, and elsewhere it is scaled with
            // aspect ratio kept and cropped to fill.
            upperGrid.Children.Add(new Image()
            {
                Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.Fill : Aspect.AspectFill,
                Source = SharedControls.LoadImageSource(DalviDexImages.PanoramaOneWorkshift),
                Margin = new Thickness(0, 0, 0, 24)
            }, 0, 0);


            // The button goes into the same grid cell as the image and is added after it, so it is
            // drawn on top of the image, aligned to the end on both axes.
            var startEndResourceActivityButton = new RenritoButton()
            {
                TextColor = SharedStyles.PrimaryTextColorLight,
                Padding = new Thickness(16, 0, 16, 0),
                Margin = new Thickness(8, 8, 8, 8),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Command = ViewModel.StartAndEndResourceActivityCommand
            };

            // Add automation id for Automated Testing
            AutomationExtension.SetAutomationId(startEndResourceActivityButton, AutomationIds.HomeCare.TimeAndAttendance.ActiveWorkshiftPage.StartEndResourceActivityButton);

            // Text, background color and visibility all come from view-model properties, so one
            // button acts as either start or end depending on the view model's state.
            startEndResourceActivityButton.SetBinding(RenritoButton.TextProperty, nameof(ViewModel.StartAndEndResourceActivityButtonText));
            startEndResourceActivityButton.SetBinding(RenritoButton.BackgroundColorProperty, nameof(ViewModel.StartAndEndResourceActivityButtonBackgroundColor));
            startEndResourceActivityButton.SetBinding(RenritoButton.IsVisibleProperty, nameof(ViewModel.AllowStartResourceActivity));

            upperGrid.Children.Add(startEndResourceActivityButton, 0, 0);

            // Layout 
            TopLayout.Children.Add(upperGrid);
            // The activity list scrolls on its own with its scroll bar always shown, while the
            // header stays fixed above it.
            TopLayout.Children.Add(new ScrollView()
            {
                Content = activityRepeater,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                VerticalOptions = LayoutOptions.StartAndExpand
            });
            TopLayout.Children.Add(activityEmptyStateLayout);
            // Added last so the regret button appears below the list and the empty-state view.
            TopLayout.Children.Add(regretWorkshiftButton);

            // Assigned after every SetBinding call so all bindings resolve against this view
            // model.
            BindingContext = ViewModel;

        }

        /// <summary>
        /// Only logs that initialization has begun; the whole UI is already built in the
        /// constructor.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return Task.CompletedTask;
        }
    }
}
