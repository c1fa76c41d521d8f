/*
 * Builds a tabbed client screen for digital key management entirely in code. A segment control at
 * the top is bound two-way to the view model's SelectedSegmentIndex, and each tab's container
 * derives its own visibility from that same property. The All and Latest tabs each pair a search
 * bar with a list of clients. Each search bar pushes its text one way into a filter property on
 * ClientsViewModel. The All list also requests more clients as the user scrolls. A third tab for
 * finding locks is added only when digital key management is permitted, and it reaches
 * LockSearchViewModel through direct references to its collection and commands rather than through
 * the page's binding context.
 */
using SharedUI;
using SharedCore.Logging;

using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Controls.SegmentControls;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using static SharedUI.SharedControls;

using VelriVex;
using VelriVex.Appearance;
using VelriVex.CustomControls;
using VelriVex.CustomControls.BindingConverters;
using QuabeLio.Viewmodels.DigitalKey;

using Xamarin.Forms;

using EqualityConverter = SharedUI.ValueConveters.EqualityConverter;

using Resource = SharedResources.Resources.SharedResource;

namespace QuabeLio.Pages.DigitalKey
{
    internal class ClientsPage : AbstractRenritoPage
    {

        #region Constants

        private const string DEBUG_TAG = nameof(ClientsPage);

        #endregion

        #region Properties

        public ClientsViewModel ClientsViewModel { get; }

        public LockSearchViewModel LockSearchViewModel { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// The base page receives only clientsViewModel, so this page alone holds the lock search
        /// view model, through the LockSearchViewModel property.
        /// </summary>
        internal ClientsPage(INavigationService navigation, ClientsViewModel clientsViewModel, LockSearchViewModel lockSearchViewModel) : base(navigation, clientsViewModel, false, true)
        {

            // Both view models are stored before any UI is built because the item templates and
            // the search button handler read them through these properties.
            ClientsViewModel = clientsViewModel;
            LockSearchViewModel = lockSearchViewModel;

            PageTitle = Resource.TextClient;
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.Page);

            FocusedIconImageSource = SharedControls.LoadIconAsSource("\uE91E",
                                                                                   SharedResources.Styles.SharedStyles.RenritoBlue);

            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\uE91E",
                                                                                     SharedResources.Styles.SharedStyles.PidgeonGray);

            StackLayout pageStackLayout = new StackLayout()
            {
                BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor,
            };

            //SegmentLayout

            SegmentControl clientSegmentControl = new SegmentControl
            {
                HorizontalOptions = LayoutOptions.Fill,
            };

            clientSegmentControl.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.ChangeSegmentController);
            // A segment change reaches ClientsViewModel both through this event handler and
            // through the two-way binding on the next line.
            clientSegmentControl.SelectedSegmentIndexChanged += clientsViewModel.SegmentControl_SelectedSegmentChanged;
            
            // The path resolves against the BindingContext inherited from the page, which is
            // assigned at the end of the constructor; TwoWay lets the view model switch tabs by
            // setting SelectedSegmentIndex as well as following taps.
            clientSegmentControl.SetBinding(SegmentControl.SelectedIndexProperty, "SelectedSegmentIndex", BindingMode.TwoWay);

            StackLayout clientSegmentLayout = new StackLayout()
            {
                Padding = new Thickness(8, 8, 8, 8)
            };

            clientSegmentLayout.Children.Add(clientSegmentControl);

            pageStackLayout.Children.Add(clientSegmentLayout);

            //All

            clientSegmentControl.AddSegment(Resource.TabAll);

            // Segments are added in the order All, Latest, Search, each next to its container, and
            // a segment's index is its position; that order must stay aligned with the
            // ClientViewsSortModes value each container passes to its visibility converter.
            StackLayout allContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
            };

            // The container starts hidden; after BindingContext is set, its visibility is computed
            // from SelectedSegmentIndex, with the All mode's integer as the converter parameter.
            allContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedSegmentIndex", converter: new EqualityConverter(), converterParameter: (int) ClientViewsSortModes.All));

            CustomSearchBar allSearchBar = new CustomSearchBar
            {
                Text = string.Empty,
                HeightRequest = 48,
            };

            allSearchBar.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.SearchAllClientsBar);
            // Each edit reaches the view model twice: through this TextChanged handler and through
            // the OneWayToSource binding below.
            allSearchBar.TextChanged += clientsViewModel.AllSearchBar_TextChanged;
            allSearchBar.SearchIconFocusedColor = SharedResources.Styles.SharedStyles.RenritoBlue;
            // OneWayToSource writes the bar's text into ClientsFilter, but a change to
            // ClientsFilter made by the view model never updates the bar.
            allSearchBar.SetBinding(SearchBar.TextProperty, "ClientsFilter", BindingMode.OneWayToSource);

            // Setting RemainingItemsThreshold to 5 makes the CollectionView run LoadClientsCommand
            // when only five items remain below the visible ones. This gives incremental loading
            // of Clients.
            CollectionView clientsCollectionView = new CollectionView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = ClientsViewModel.Clients,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 1 },
                RemainingItemsThreshold = 5,
                RemainingItemsThresholdReachedCommand = clientsViewModel.LoadClientsCommand,
                BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor,
                ItemTemplate = new DataTemplate(() => new ClientItemLayout(clientsViewModel.OpenClientDetailPageCommand,
                                                                           AbstractVelriVex.Core.AssistedLivingManager.Authorization,
                                                                           AbstractVelriVex.Core.DigitalKeyManager.Authorization,
                                                                           AbstractVelriVex.Core.TimeAndAttendance.Authorization)),
            };

            allContainer.Children.Add(allSearchBar);
            allContainer.Children.Add(clientsCollectionView);

            pageStackLayout.Children.Add(allContainer);

            //Latest

            clientSegmentControl.AddSegment(Resource.TabLatest);

            StackLayout latestContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
            };

            // This is the same visibility rule as the All container, keyed to the Latest mode's
            // integer.
            latestContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedSegmentIndex", converter: new EqualityConverter(), converterParameter: (int) ClientViewsSortModes.Latest));

            CustomSearchBar latestSearchBar = new CustomSearchBar
            {
                Text = string.Empty,
                HeightRequest = 48,
            };

            latestSearchBar.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.SearchLatestClientsBar);
            latestSearchBar.TextChanged += clientsViewModel.LatestSearchBar_TextChanged;
            latestSearchBar.SearchIconFocusedColor = SharedResources.Styles.SharedStyles.RenritoBlue;
            // The path string names the view model property exactly as it stands; an unmatched
            // binding path is not caught at compile time.
            latestSearchBar.SetBinding(SearchBar.TextProperty, "LatestsClientsFilter", BindingMode.OneWayToSource);

            // No RemainingItemsThreshold is set, so this list never requests more items on scroll
            // and shows whatever LatestClients holds.
            CollectionView latestCollectionView = new CollectionView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = ClientsViewModel.LatestClients,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 1 },
                BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor,
                ItemTemplate = new DataTemplate(() => new ClientItemLayout(clientsViewModel.OpenClientDetailPageCommand,
                    AbstractVelriVex.Core.AssistedLivingManager.Authorization,
                    AbstractVelriVex.Core.DigitalKeyManager.Authorization,
                    AbstractVelriVex.Core.TimeAndAttendance.Authorization)),
            };

            latestContainer.Children.Add(latestSearchBar);
            latestContainer.Children.Add(latestCollectionView);

            pageStackLayout.Children.Add(latestContainer);

            // The permission is read once, at construction. Without it, only two segments exist,
            // and the Search container and button are never created.
            if (AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
            {
                //Search
                clientSegmentControl.AddSegment(Resource.TabSearch);

                StackLayout searchContainer = SharedControls.GetStackLayout();
                searchContainer.BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor;
                searchContainer.VerticalOptions = LayoutOptions.FillAndExpand;
                searchContainer.IsVisible = false;
                // Visibility is forced off first and then taken over by the binding keyed to the
                // Search mode's integer.
                searchContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedSegmentIndex", converter: new EqualityConverter(), converterParameter: (int) ClientViewsSortModes.Search));

                RenritoImageButton searchButton = new RenritoImageButton(Resource.TextStartSearch, "", SharedResources.Styles.SharedStyles.RenritoBlue, SharedControls.LoadImageSource(DalviDexSharedImages.SearchLocks), 72)
                {
                    Margin = new Thickness(16, 0, 16, 8),
                };

                searchButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.DigitalKeyManagement.ClientsPage.SearchDevicesButton);
                searchButton.Clicked += (sender, data) =>
                {
                    // Execute is called with a null parameter. The handler is an anonymous lambda,
                    // so it cannot be detached on its own and lives as long as the button.
                    LockSearchViewModel.SearchLocksCommand.Execute(null);
                };

                // ItemsSource comes from LockSearchViewModel while the page's BindingContext is
                // ClientsViewModel. Inside the template, each item's BindingContext is its element
                // of SearchResult, so the relative paths below resolve against lock items, not
                // view models.
                CollectionView lockCollectionView = new CollectionView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ItemsSource = LockSearchViewModel.SearchResult,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Image batteryStatusImage = SharedControls.LoadIconAsImage("\uE90C", SharedResources.Styles.SharedStyles.TomatoRed);
                        batteryStatusImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowBatteryStatus"));
                        // The red icon loaded above is only the initial image. ShowBatteryStatus
                        // decides whether it shows, and BatteryStatusImageConverter replaces its
                        // source from BatteryStatus.
                        batteryStatusImage.SetBinding(Image.SourceProperty, new Binding("BatteryStatus", converter: new BatteryStatusImageConverter(SharedResources.Styles.SharedStyles.TomatoRed)));

                        // The label text starts empty and is filled by the DisplayName binding
                        // below. Every item shares the one LockTappedCommand instance and tells it
                        // apart only by the bound parameter.
                        InformationSegmentWithMultipleIcons lockSegment = new InformationSegmentWithMultipleIcons(string.Empty, batteryStatusImage)
                        {
                            Command = LockSearchViewModel.LockTappedCommand,
                        };

                        // Each lock item passes its own RenritoMixedListItem as the tap command
                        // parameter.
                        lockSegment.SetBinding(CommandGridLayout.CommandParameterProperty, ".");
                        lockSegment.SetAutomationBindingWithName("TestAutomationId");

                        lockSegment.Information.SetBinding(Label.TextProperty, nameof(RenritoMixedListItem.DisplayName));


                        return lockSegment;
                    }),
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 1 },
                };

                searchContainer.Children.Add(searchButton);
                searchContainer.Children.Add(lockCollectionView);

                pageStackLayout.Children.Add(searchContainer);
            }
            // BindingContext is assigned last, so every path-based binding created above resolves
            // against ClientsViewModel at this point, including those on child controls.
            BindingContext = ClientsViewModel;
            Content = pageStackLayout;
        }
        #endregion

        #region AbstractDalviDexPage

        public override System.Threading.Tasks.Task InitializePage()
        {
            // Besides logging, nothing else runs; an already completed task is returned.
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return System.Threading.Tasks.Task.CompletedTask;
        }
        #endregion

    }
}
