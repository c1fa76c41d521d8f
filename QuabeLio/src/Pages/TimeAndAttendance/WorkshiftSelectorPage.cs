/*
 * Builds a tab page that lists today's and future workshifts and offers a button to start an
 * unplanned workshift. The constructor lays out a three-row grid: a banner image, then either the
 * workshift lists or an empty-state layout in the same cell, then the button. Visibility of the
 * two middle layouts is driven by the view model's ShowTodaysWorkshifts and ShowFutureWorkshifts
 * flags. When the view model raises OnUnplannedWorkshiftStarted, the page asks the navigation
 * service to exchange this tab for the page carried by the event. CleanUpPage removes that
 * subscription again.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using Xamarin.Forms;
using SharedStyles = SharedResources.Styles.SharedStyles;
using QuabeLio.Appearance;
using QuabeLio.CustomControls.Repeaters.Workshifts;
using QuabeLio.Viewmodels.TimeAndAttendance;
using SharedResource = SharedResources.Resources.SharedResource;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ValueConveters;
using TellaRen;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class WorkshiftSelectorPage : AbstractRenritoPage
    {
        private readonly WorkshiftSelectorViewModel viewModel;
        /// <summary>
        /// Tag passed to Logger so log lines from this page can be told apart.
        /// </summary>
        private readonly string DEBUG_TAG = nameof(WorkshiftSelectorPage);

        public WorkshiftSelectorPage(INavigationService navigation, WorkshiftSelectorViewModel viewModel) : base(navigation, viewModel)
        {
            this.viewModel = viewModel;

            // The handler returns a Task, so the raiser can await the tab exchange. CleanUpPage
            // detaches it, so the view model stops holding and navigating from this page after
            // cleanup.
            viewModel.OnUnplannedWorkshiftStarted += ViewModel_OnUnplannedWorkshiftStarted;

            PageTitle = viewModel.Title;

            // The focused and unfocused tab icons use the same glyph at size 24 and differ only in
            // colour.
            FocusedIconImageSource = SharedControls.LoadIconAsSource("\uE997", SharedStyles.RenritoBlue, 24);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\uE997", SharedStyles.PidgeonGray, 24);

            AutomationExtension.SetAutomationId(this, AutomationIds.HomeCare.TimeAndAttendance.WorkshiftSelectorPage.Page);

            var mainGrid = SharedControls.GetMainGrid();
            // Rows 0 and 2 size to the banner and the button. Row 1 is the only star row, so the
            // weight 6 has nothing to compete with and it takes all remaining height.
            mainGrid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(6, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
            };

            // iOS uses Fill and other platforms use AspectFill for the banner. The 8-unit bottom
            // margin separates it from the content in row 1.
            mainGrid.Children.Add(new Image()
            {
                Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.Fill : Aspect.AspectFill,
                Source = SharedControls.LoadImageSource(DalviDexImages.PanoramaWorkshifts),
                Margin = new Thickness(0, 0, 0, 8)
            }, 0, 0);

            var workshiftLayout = GetWorkshiftLayout();
            // The list layout shows when either flag is set, combined through OrValueConverter.
            workshiftLayout.SetBinding(IsVisibleProperty, new MultiBinding()
            {
                Bindings =
                {
                    new Binding(nameof(viewModel.ShowTodaysWorkshifts)),
                    new Binding(nameof(viewModel.ShowFutureWorkshifts))
                },
                Converter = new OrValueConverter()
            });

            var noWorkshiftsLayout = GetNoAvaibleWorkshiftsLayout();
            // Each flag is negated and the results are ANDed. For example, ShowTodaysWorkshifts
            // true and ShowFutureWorkshifts false gives false here and true on the Or binding
            // above, so only the lists show.
            noWorkshiftsLayout.SetBinding(IsVisibleProperty, new MultiBinding()
            {
                Bindings =
                {
                    new Binding(nameof(viewModel.ShowTodaysWorkshifts), converter: new NotValueConverter()),
                    new Binding(nameof(viewModel.ShowFutureWorkshifts), converter: new NotValueConverter())
                },
                Converter = new AndValueConverter()
            });

            // Both layouts go into the same cell, row 1, and overlap. Their opposite visibility
            // bindings decide which one is seen.
            mainGrid.Children.Add(workshiftLayout, 0, 1);
            mainGrid.Children.Add(noWorkshiftsLayout, 0, 1);
            mainGrid.Children.Add(GetStartUnplannedWorkshiftButton(), 0, 2);

            Content = mainGrid;
            // Bindings created by property name on the child views inherit this context, so they
            // all resolve against the view model.
            BindingContext = viewModel;
        }

        public override Task InitializePage()
        {
            // Nothing is loaded here; the method only logs and returns a completed task.
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
            // The event is detached before the base cleanup runs.
            viewModel.OnUnplannedWorkshiftStarted -= ViewModel_OnUnplannedWorkshiftStarted;

            base.CleanUpPage();
        }

        private View GetNoAvaibleWorkshiftsLayout()
        {
            var mainLayout = SharedControls.GetMainLayout();
            mainLayout.VerticalOptions = LayoutOptions.Fill;
            mainLayout.BackgroundColor = Color.Transparent;

            Image image = new Image()
            {
                Margin = new Thickness(56, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            // The image source, header and description are all bound by name, so the empty-state
            // text and picture come from the view model.
            image.SetBinding(Image.SourceProperty, nameof(viewModel.NoWorkshiftImageSource));

            Label headerLabel = SharedControls.GetLabelCenter(string.Empty, NamedSize.Large, 50, SharedStyles.BlueMonday);
            headerLabel.SetBinding(Label.TextProperty, nameof(viewModel.NoWorkshiftHeader));

            Label descriptionLabel = SharedControls.GetLabelCenter(string.Empty, NamedSize.Medium, 0, SharedStyles.SecondaryTextColor);
            descriptionLabel.SetBinding(Label.TextProperty, nameof(viewModel.NoWorkshiftDescription));

            mainLayout.Children.Add(image);
            mainLayout.Children.Add(headerLabel);
            mainLayout.Children.Add(descriptionLabel);

            // CenterAndExpand keeps the empty-state content vertically centred in row 1 and still
            // lets it scroll when it is taller than the row.
            return new ScrollView()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = mainLayout
            };
        }

        private ScrollView GetWorkshiftLayout()
        {
            var workshiftGrid = SharedControls.GetGrid();
            workshiftGrid.BackgroundColor = SharedStyles.BackgroundGrayColor;
            // There are five auto rows, one for each child added below: the today header, the
            // today list, the divider, the future header and the future list.
            workshiftGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
            };
            workshiftGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            var todaysHeaderLabel = SharedControls.GetHeaderLabel(SharedResource.TextTodaysWorkshifts);
            // The header hides together with its list, because both bind to the same flag.
            todaysHeaderLabel.SetBinding(IsVisibleProperty, nameof(viewModel.ShowTodaysWorkshifts));

            // ItemsSource is assigned, not bound, so the repeater keeps the collection instance
            // present when the page is built.
            var todaysWorkshiftRepeater = new WorkshiftRepeater<WorkshiftTodayCell>()
            {
                Spacing = 8,
                ItemClickCommand = viewModel.SelectWorkshiftCommand,
                ItemsSource = viewModel.TodaysWorkshifts
            };
            todaysWorkshiftRepeater.SetBinding(IsVisibleProperty, nameof(viewModel.ShowTodaysWorkshifts));

            // The divider has no visibility binding. It shows whenever the list layout does, even
            // if only one section is visible.
            var imageSeparator = new Image()
            {
                Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.Fill : Aspect.AspectFill,
                Source = SharedControls.LoadImageSource(DalviDexImages.Divider),
                Margin = new Thickness(32, 16, 32, 0)
            };

            var futureHeaderLabel = SharedControls.GetHeaderLabel(SharedResource.TextFutureWorkshifts);
            futureHeaderLabel.SetBinding(IsVisibleProperty, nameof(viewModel.ShowFutureWorkshifts));

            // Both repeaters send a tapped workshift to the same SelectWorkshiftCommand, whichever
            // section it is in.
            var futureWorkshiftRepeater = new WorkshiftRepeater<WorkshiftFutureCell>()
            {
                Spacing = 8,
                ItemClickCommand = viewModel.SelectWorkshiftCommand,
                ItemsSource = viewModel.FutureWorkshifts
            };
            futureWorkshiftRepeater.SetBinding(IsVisibleProperty, nameof(viewModel.ShowFutureWorkshifts));

            workshiftGrid.Children.Add(todaysHeaderLabel, 0, 0);
            workshiftGrid.Children.Add(todaysWorkshiftRepeater, 0, 1);
            workshiftGrid.Children.Add(imageSeparator, 0, 2);
            workshiftGrid.Children.Add(futureHeaderLabel, 0, 3);
            workshiftGrid.Children.Add(futureWorkshiftRepeater, 0, 4);

            return new ScrollView()
            {
                Content = workshiftGrid
            };
        }

        private View GetStartUnplannedWorkshiftButton()
        {
            // The transparent stack layout wraps the button so that it sits in the auto-sized
            // bottom row with an 8-unit margin all round.
            var layout = SharedControls.GetStackLayout();
            layout.BackgroundColor = Color.Transparent;

            RenritoButton startUnplannedWorkshiftButton = new RenritoButton()
            {
                Text = SharedResource.ButtonStartUnplannedWorkshift,
                BorderColor = SharedStyles.JackBlack87,
                BorderWidth = 1,
                Margin = SharedStyles.GetThickness08(true, true, true, true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = viewModel.StartUnplannedWorksfhitCommand
            };
            AutomationExtension.SetAutomationId(startUnplannedWorkshiftButton, AutomationIds.HomeCare.TimeAndAttendance.WorkshiftSelectorPage.StartUnplannedWorkshiftButton);

            layout.Children.Add(startUnplannedWorkshiftButton);

            return layout;
        }

        /// <summary>
        /// The event argument is the page that should replace this one in the tab. Returning the
        /// navigation task lets the caller await the exchange.
        /// </summary>
        private Task ViewModel_OnUnplannedWorkshiftStarted(object sender, AbstractRenritoPage e)
        {
            return navigation.ExchangeTabPage(this, e);
        }
    }
}
