/*
 * Builds a two-tab page for locksmith work. One tab lists disconnected locks from
 * LocksmithStartViewModel, and the other starts a lock search and lists the results from
 * LocksmithLockSearchViewModel. A SegmentControl switches tabs: AddSegment returns each tab's
 * index, which is stored on the start view model and passed to an EqualityConverter, so each
 * list's visibility follows SelectedSegmentIndex. Only the start view model becomes the page's
 * BindingContext, so everything taken from the search view model is wired by direct assignment.
 * Rows in both lists bind to their own item and pass it to their tap command.
 */
using Xamarin.Forms;
using static DalviDex.AssistedLiving.DigitalKey.Helpers.FirmwareHelpers;
using TellaRen;
using VelriVex.Appearance;
using VelriVex.CustomControls;
using VelriVex.CustomControls.BindingConverters;
using QuabeLio.CustomControls.Grids;
using QuabeLio.ValueConverters;
using QuabeLio.Viewmodels.Locksmith;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Controls.SegmentControls;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ValueConveters;

namespace QuabeLio.Pages.LockSmith
{
    class LockSmithStartPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(LockSmithStartPage);
        public LocksmithStartViewModel LocksmithStartViewModel { get; }
        /// <summary>
        /// Never the binding context of this page; its collection and commands are handed to
        /// controls directly.
        /// </summary>
        public LocksmithLockSearchViewModel LocksmithLockSearchViewModel { get; }

        public LockSmithStartPage(INavigationService navigation, LocksmithStartViewModel startViewModel, LocksmithLockSearchViewModel lockSearchViewModel) : base(navigation, startViewModel, false, true)
        {
            LocksmithStartViewModel = startViewModel;
            LocksmithLockSearchViewModel = lockSearchViewModel;

            this.SetAutomationId(AutomationIds.HomeCare.Locksmith.StartPage.Page);
            FocusedIconImageSource = SharedControls.LoadIconAsSource("\uE905", SharedStyles.RenritoBlue, SharedStyles.ImageSizeMedium);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\uE905", SharedStyles.PidgeonGray, SharedStyles.ImageSizeMedium);
            PageTitle = LocksmithStartViewModel.Title;

            //Segment Controller
            var segmentController = new SegmentControl
            {
                Margin = new Thickness(SharedStyles.MarginWide, SharedStyles.MarginSmall),
            };

            segmentController.SetAutomationId(AutomationIds.HomeCare.Locksmith.StartPage.SegmentController);
            // TwoWay: tapping a segment writes SelectedSegmentIndex, and setting that property in
            // the view model moves the segment selection.
            segmentController.SetBinding(SegmentControl.SelectedIndexProperty, nameof(LocksmithStartViewModel.SelectedSegmentIndex), BindingMode.TwoWay);

            //disconnected locks
            var titleLabel = SharedControls.GetHeaderLabel(SharedResource.TextLockSmithUnConnected);

            // Shows the start view model's DisconnectedLocks collection, which is assigned once
            // rather than bound, so this page keeps that instance.
            var collectionView = new CollectionView
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = LocksmithStartViewModel.DisconnectedLocks,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    ItemSpacing = 1,
                },
                ItemTemplate = new DataTemplate(() =>
                {
                    // Every row shares DisconnectedLockTappedCommand; which lock it acts on comes
                    // from the CommandParameter binding below.
                    var grid = new InformationSegment(string.Empty)
                    {
                        Command = LocksmithStartViewModel.DisconnectedLockTappedCommand
                    };

                    // The "." path binds to the row's own item, so the tapped lock object itself
                    // is passed to the command.
                    grid.SetBinding(CommandGridLayout.CommandParameterProperty, ".");
                    grid.SetAutomationBindingWithName("SerialNumber", AutomationIds.HomeCare.Locksmith.StartPage.LockItem.Item);
                    // Resolves against the row's lock, not the page's view model, because item
                    // templates take each item as their binding context.
                    grid.Information.SetBinding(Label.TextProperty, nameof(DalviDex.AssistedLiving.DigitalKey.Model.Lock.SerialNumber));

                    return grid;
                }),
            };

            collectionView.SetAutomationId(AutomationIds.HomeCare.Locksmith.StartPage.DisconnectedLocksList);

            StackLayout disconnectedLocksList = new StackLayout
            {
                Children =
                {
                    titleLabel,
                    collectionView
                }
            };

            // The index must be stored before the visibility binding on the next line is built.
            // That binding captures DisconnectedLocksLayoutIndex as its converter parameter when
            // it is constructed, so a later assignment would not reach it.
            LocksmithStartViewModel.DisconnectedLocksLayoutIndex = segmentController.AddSegment(SharedResource.TabAll);
            disconnectedLocksList.SetBinding(IsVisibleProperty, new Binding(nameof(LocksmithStartViewModel.SelectedSegmentIndex), BindingMode.Default, new EqualityConverter(), LocksmithStartViewModel.DisconnectedLocksLayoutIndex));

            //start search 
            var searchButton = new RenritoImageButton(SharedResource.TextStartSearch, "", SharedStyles.RenritoBlue, SharedControls.LoadImageSource(DalviDexSharedImages.SearchLocks), SharedStyles.LargeButtonSize)
            {
                Margin = new Thickness(SharedStyles.MarginWide, 0, SharedStyles.MarginWide, SharedStyles.MarginWide),
                VerticalOptions = LayoutOptions.Start // search should always be top
            };

            searchButton.SetAutomationId(AutomationIds.HomeCare.Locksmith.StartPage.SearchButton);

            // Calls Execute with a null parameter instead of setting the button's Command, so the
            // button's enabled state does not follow the command's CanExecute.
            searchButton.Clicked += (sender, data) =>
             {
                 LocksmithLockSearchViewModel.SearchLocksCommand.Execute(null);
             };

            // Lists the search view model's SearchResult, assigned once. Each row binds to a
            // RenritoMixedListItem and sends that item to LockTappedCommand when tapped.
            var locksListsView = new CollectionView
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = LocksmithLockSearchViewModel.SearchResult,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    ItemSpacing = 1
                },
                ItemTemplate = new DataTemplate(() =>
                {
                    // Starts as a red glyph image. Once the row is bound, its Source comes from
                    // BatteryStatus through the converter, and it is shown only while
                    // ShowBatteryStatus is true.
                    var batteryStatusIcon = SharedControls.LoadIconAsImage("\uE90C", SharedStyles.TomatoRed, SharedStyles.ImageSizeMedium);
                    batteryStatusIcon.SetBinding(IsVisibleProperty, nameof(RenritoMixedListItem.ShowBatteryStatus));
                    batteryStatusIcon.SetBinding(Image.SourceProperty, new Binding(nameof(RenritoMixedListItem.BatteryStatus), BindingMode.Default, new BatteryStatusImageConverter(SharedStyles.TomatoRed)));

                    var grid = new InformationSegmentWithMultipleIcons(string.Empty, new Image[] { batteryStatusIcon })
                    {
                        Command = LocksmithLockSearchViewModel.LockTappedCommand,
                    };

                    grid.SetBinding(CommandGridLayout.CommandParameterProperty, ".");
                    grid.SetAutomationBindingWithName("TestAutomationId", null);
                    grid.Information.SetBinding(Label.TextProperty, nameof(RenritoMixedListItem.DisplayName));
                    return grid;
                }),
            };

            locksListsView.SetAutomationId(AutomationIds.HomeCare.Locksmith.StartPage.SearchLocksList);

            StackLayout searchLocksList = new StackLayout
            {
                Children =
                {
                    searchButton,
                    locksListsView
                }
            };

            // Added after the disconnected-locks segment, so this tab gets its own index. The same
            // rule applies: store the index before the binding on the next line captures it as the
            // converter parameter.
            LocksmithStartViewModel.SearchLocksLayoutIndex = segmentController.AddSegment(SharedResource.TabSearch);
            searchLocksList.SetBinding(IsVisibleProperty, new Binding(nameof(LocksmithStartViewModel.SelectedSegmentIndex), BindingMode.Default, new EqualityConverter(), LocksmithStartViewModel.SearchLocksLayoutIndex));

            //add to UI
            TopLayout.Children.Add(segmentController);
            // Both lists stay in the layout; only their bound visibility decides which one the
            // user sees.
            TopLayout.Children.Add(disconnectedLocksList);
            TopLayout.Children.Add(searchLocksList);

            // From here, the segment index and both visibility bindings resolve against the start
            // view model, while item templates still bind to their own items.
            BindingContext = LocksmithStartViewModel;
        }

        /// <summary>
        /// Only logs; nothing is loaded here, and an already completed task is returned.
        /// </summary>
        public override System.Threading.Tasks.Task InitializePage()
        {
            SharedCore.Logging.Logger.Info(DEBUG_TAG, "Page is initializing");

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
