/*
 * Builds a modal page where the user searches for and picks one location, with all behaviour held
 * in a LocksmithSelectLocationViewModel. Typed text reaches the view model two ways: a TextChanged
 * handler and a one-way-to-source binding on LocationsFilter. The list shows the view model's
 * Locations collection and asks for more through LoadLocationsCommand as the user nears its end.
 * Picking a row writes SelectedLocationItem and runs ChangeSelectionCommand, and the Select button
 * takes its command and its styling from the same view model.
 */
using RenritoProAPI = TellaRen.RenritoPhoneCoreApi;
using SharedUI.Controls.Buttons;
using System;
using SharedUI.Pages;
using Xamarin.Forms;
using SharedResources.Styles;
using SharedUI.Navigation;
using SharedUI;
using QuabeLio.Viewmodels.Locksmith;
using SharedResources.Resources;
using SharedUI.ViewModels;
using SharedUI.Helpers;
using SharedResources.AutomationIds;
using SharedUI.Controls;
using System.Threading.Tasks;
using VelriVex.CustomControls;
using SharedCore.Logging;
using VelriVex.Appearance;

namespace QuabeLio.Pages.LockSmith
{
    public class LockSmithSelectLocationPage : AbstractRenritoModalPage
    {
        private const string DEBUG_TAG = nameof(LockSmithSelectLocationPage);

        /// <summary>
        /// Kept so the constructor can hand commands, the Locations collection and the TextChanged
        /// handler straight to the view model instead of going through bindings.
        /// </summary>
        readonly LocksmithSelectLocationViewModel locksmithSelectLocationViewModel;
        public LockSmithSelectLocationPage(INavigationService navigation, LocksmithSelectLocationViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            locksmithSelectLocationViewModel = viewModel;

            this.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectLocationPage.Page);
            Title = SharedResource.TextLocations;
            IconImageSource = SharedUI.SharedControls.LoadIconAsSource("\uE92D", SharedStyles.BlueMonday, 24);

            // Two rows: the first takes all remaining height for the search bar and list, and the
            // second sizes to the Select button.
            var viewGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                ColumnSpacing = 0,
                RowSpacing = 1,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },                                                          //Locations ElementList
                    new RowDefinition { Height = new GridLength(56, GridUnitType.Auto) },                                                         //Select Location Button
                },

                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            StackLayout accessLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            var locationsSearchBar = new CustomSearchBar
            {
                HeightRequest = SharedStyles.LargeElementHeight,
            };

            locationsSearchBar.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectLocationPage.LocationsSearchBar);
            // Set before the TextChanged handler is attached, so this initial assignment never
            // reaches the view model's handler.
            locationsSearchBar.Text = string.Empty;
            locationsSearchBar.TextChanged += locksmithSelectLocationViewModel.LocationsSearchBar_TextChanged;
            locationsSearchBar.SearchIconFocusedColor = SharedStyles.RenritoBlue;
            // OneWayToSource: text typed here is copied into LocationsFilter, but a change the
            // view model makes to LocationsFilter is not pushed back into the bar.
            locationsSearchBar.SetBinding(SearchBar.TextProperty, nameof(locksmithSelectLocationViewModel.LocationsFilter), BindingMode.OneWayToSource);

            var locationsListStackLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            locationsListStackLayout.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectLocationPage.LocationsListLayout);
            // Each row is a new LocationSelectorLayout that binds to the location it shows.
            // ItemsSource is assigned once, not bound, so the page keeps this collection instance
            // and only changes made inside it can appear. With a threshold of 5,
            // LoadLocationsCommand runs when scrolling comes within five items of the end, which
            // pages in more locations.
            var collectionView = new CollectionView
            {
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(() =>
                {
                    var selectorLayout = new LocationSelectorLayout();

                    return selectorLayout;
                }),
                SelectionMode = SelectionMode.Single,
                SelectionChangedCommand = locksmithSelectLocationViewModel.ChangeSelectionCommand,
                RemainingItemsThreshold = 5,
                RemainingItemsThresholdReachedCommand = locksmithSelectLocationViewModel.LoadLocationsCommand,
                ItemsSource = locksmithSelectLocationViewModel.Locations
            };

            // Writes the row the user picks into SelectedLocationItem; SelectionMode.Single allows
            // only one picked location at a time.
            collectionView.SetBinding(CollectionView.SelectedItemProperty, nameof(locksmithSelectLocationViewModel.SelectedLocationItem));

            locationsListStackLayout.Children.Add(collectionView);

            // The collection view is not wrapped in a ScrollView: unbounded height would stop the
            // remaining-items threshold from firing as expected.
            locationsListStackLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;

            // The search bar and the list share one vertical stack, so together they fill the
            // star-sized first grid row.
            accessLayout.Children.Add(locationsSearchBar);
            accessLayout.Children.Add(locationsListStackLayout);

            // Tapping runs SelectLocationCommand. The bindings below let the view model set the
            // button's text colour, background and border width.
            RenritoButton selectLocationButton = new RenritoButton
            {
                Text = SharedResource.ButtonSelect,
                BorderColor = SharedStyles.JackBlack87,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = locksmithSelectLocationViewModel.SelectLocationCommand
            };

            selectLocationButton.SetAutomationId(AutomationIds.HomeCare.Locksmith.SelectLocationPage.SelectLocationButton);
            selectLocationButton.SetBinding(Button.TextColorProperty, nameof(locksmithSelectLocationViewModel.SelectLocationButtonTextColor));
            selectLocationButton.SetBinding(BackgroundColorProperty, nameof(locksmithSelectLocationViewModel.SelectLocationButtonBackgroundColor));
            selectLocationButton.SetBinding(Button.BorderWidthProperty, nameof(locksmithSelectLocationViewModel.SelectLocationButtonBorderWidth));

            viewGrid.Children.Add(accessLayout, 0, 0);
            viewGrid.Children.Add(selectLocationButton, 0, 1);

            Content = viewGrid;
            // Makes the view model the source for every name-based binding set above, including
            // the filter text and the selected item.
            BindingContext = locksmithSelectLocationViewModel;
        }

        /// <summary>
        /// Does no asynchronous work; it only logs and returns an already completed task.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return Task.CompletedTask;
        }
    }
}
