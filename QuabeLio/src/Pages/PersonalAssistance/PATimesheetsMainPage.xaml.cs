/*
 * Shows a personal assistant's timesheets in two tabs picked with a segment control: a to-do tab
 * with rejected, unsigned, pending and awaiting sections, and a completed tab with signed and
 * cosigned sections. The constructor builds both tabs into the same grid cell and shows only the
 * one that matches the selected segment. InitializePage asks the timesheet manager to load
 * timesheets, and each time the page appears UpdateTimesheets rebuilds the six bound collections
 * from the manager's lists and hides any section that is empty. UpdateTimesheets reads whatever
 * the manager holds at that moment, so the load must have finished for the lists to reflect it.
 * Every row in every section shares one tap handler, which resolves the timesheet's client,
 * prepares a details page and pushes it while a progress indicator is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using QuabeLio.CustomControls.Repeaters.TimeSheets;
using QuabeLio.Viewmodels.PersonalAssistance;
using SharedCore.Logging;
using SharedCore.Time;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.SegmentControls;
using SharedUI.DropDownLists;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;

namespace QuabeLio.Pages.PersonalAssistance
{
    public class PATimesheetsMainPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(PATimesheetsMainPage);

        /// <summary>
        /// Both tab views go into row 1 of the outer grid, one on top of the other, so exactly one
        /// of them must be visible at a time; the segment handler keeps that true.
        /// </summary>
        private readonly ScrollView todoGrid;
        private readonly ScrollView completedGrid;

        /// <summary>
        /// These section layouts are assigned inside the Create*Tab methods rather than in the
        /// constructor, which is why they are not readonly. UpdateTimesheets sets their visibility,
        /// so the tabs must be built before the page first appears.
        /// </summary>
        private StackLayout cosignedTimesheetsLayout;
        private StackLayout signedTimesheetsLayout;
        private StackLayout rejectedTimesheetsLayout;
        private StackLayout unsignedTimesheetsLayout;
        private StackLayout pendingTimesheetsLayout;
        private StackLayout awaitingTimesheetsLayout;

        private readonly SegmentControl segmentControl;

        /// <summary>
        /// Each collection is bound once as a repeater's ItemsSource and is never replaced.
        /// UpdateTimesheets clears and refills it in place, because assigning a new collection to
        /// the field would leave the repeater bound to the old one.
        /// </summary>
        private readonly TimesheetItemCollection timesheetsAwaiting = new TimesheetItemCollection();
        private readonly TimesheetItemCollection timesheetsPending = new TimesheetItemCollection();
        private readonly TimesheetItemCollection timesheetsUnsigned = new TimesheetItemCollection();
        private readonly TimesheetItemCollection timesheetsRejected = new TimesheetItemCollection();
        private readonly TimesheetItemCollection timesheetsCosigned = new TimesheetItemCollection();
        private readonly TimesheetItemCollection timesheetsSigned = new TimesheetItemCollection();

        /// <summary>
        /// allowBack goes to the base page and also controls whether the navigation bar shows a
        /// back button.
        /// </summary>
        public PATimesheetsMainPage(INavigationService navigation, PATimesheetsMainViewModel viewModel, bool allowBack) : base(navigation, viewModel, allowBack, true)
        {
            this.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimeSheetMainPage.Page);
            
            NavigationPage.SetBackButtonTitle(this, SharedResource.TextNavigationBack);
            NavigationPage.SetHasBackButton(this, allowBack);
            NavigationPage.SetHasNavigationBar(this, true);

            // The same icon glyph is loaded twice, in blue for the focused state and in gray for
            // the unfocused one, both at size 24.
            FocusedIconImageSource = SharedControls.LoadIconAsSource("\uE91D", SharedStyles.RenritoBlue, 24);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\uE91D", SharedStyles.PidgeonGray, 24);

            PageTitle = SharedResource.TextWelcome;

            BackgroundColor = SharedStyles.BackgroundGrayColor;

            // The auto row sizes to the segment control, and the star row gives all remaining
            // height to whichever tab is visible.
            var grid = SharedControls.GetGrid();
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
            };

            // This is the only column, so its star width of 100 is just a proportion and it takes
            // the full width.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star)},
            };

            segmentControl = new SegmentControl();
            segmentControl.SelectedSegmentIndexChanged += SegmentControl_SelectedSegmentChanged;
            // This colour matches case 0 in the segment handler, because the first segment starts
            // out selected.
            segmentControl.SelectedBackgroundColor = SharedStyles.BlueMonday;
            segmentControl.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimeSheetMainPage.TimesheetTabs);

            segmentControl.HorizontalOptions = LayoutOptions.Fill;
            segmentControl.Margin = SharedStyles.GetThickness08();

            grid.Children.Add(segmentControl, 0, 0);

            // The segment handler switches on the index, so the order of AddSegment calls matters:
            // to-do is added first and becomes index 0, completed is added second and becomes
            // index 1.
            segmentControl.AddSegment(SharedResource.TabTimesheetsTodo);

            todoGrid = CreateTodoTimesheetsTab();
            // The to-do tab starts visible and the completed tab hidden, which matches segment 0
            // being selected at first.
            todoGrid.IsVisible = true;
            grid.Children.Add(todoGrid, 0, 1);

            segmentControl.AddSegment(SharedResource.TabTimesheetsCompleted);

            completedGrid = CreateCompletedTimesheetsTab();
            completedGrid.IsVisible = false;
            grid.Children.Add(completedGrid, 0, 1);

            Content = grid;
        }

        /// <summary>
        /// Builds the completed tab with signed timesheets in row 0 and cosigned ones in row 1.
        /// Both rows are auto-sized, so the grid grows with its lists, and the ScrollView lets it
        /// scroll past the screen height. As a side effect it assigns signedTimesheetsLayout and
        /// cosignedTimesheetsLayout. These sections start visible, and UpdateTimesheets later hides
        /// any that have no items.
        /// </summary>
        private ScrollView CreateCompletedTimesheetsTab()
        {
            var grid = SharedControls.GetGrid();
            grid.BackgroundColor = SharedStyles.BackgroundGrayColor;

            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)}
            };

            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star)},
            };

            signedTimesheetsLayout = SharedControls.GetStackLayout();
            signedTimesheetsLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            signedTimesheetsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            signedTimesheetsLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            signedTimesheetsLayout.Padding = SharedStyles.GetThicknessNone();

            var signedRepeater = new TimesheetsRepeater<TimesheetViewCell>
            {
                ItemsSource = timesheetsSigned
            };

            // Every repeater on the page feeds the same tap handler, so it has to work for a
            // timesheet in any state.
            signedRepeater.ItemTapped +=
                Timesheet_ItemTapped;

            var signedHeader = SharedControls.GetLabel(SharedResource.TextHeaderSignedTimesheets, NamedSize.Medium, 0, null, SharedStyles.BackgroundGrayColor);
            signedHeader.Margin = SharedStyles.GetThickness16();

            signedTimesheetsLayout.Children.Add(signedHeader);
            signedTimesheetsLayout.Children.Add(signedRepeater);

            grid.Children.Add(signedTimesheetsLayout, 0, 0);

            cosignedTimesheetsLayout = SharedControls.GetStackLayout();
            cosignedTimesheetsLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            cosignedTimesheetsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            cosignedTimesheetsLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            cosignedTimesheetsLayout.Padding = SharedStyles.GetThicknessNone();

            var cosignedRepeater = new TimesheetsRepeater<TimesheetViewCell>
            {
                ItemsSource = timesheetsCosigned
            };

            cosignedRepeater.ItemTapped +=
                Timesheet_ItemTapped;

            var cosignedHeader = SharedControls.GetLabel(SharedResource.TextHeaderCosignedTimesheets, NamedSize.Medium, 0, null, SharedStyles.BackgroundGrayColor);
            cosignedHeader.Margin = SharedStyles.GetThickness16();

            cosignedTimesheetsLayout.Children.Add(cosignedHeader);
            cosignedTimesheetsLayout.Children.Add(cosignedRepeater);

            grid.Children.Add(cosignedTimesheetsLayout, 0, 1);

            var scroll = new ScrollView
            {
                Content = grid
            };

            return scroll;
        }

        /// <summary>
        /// Builds the to-do tab with four auto-sized rows, in this order: rejected, unsigned,
        /// pending and awaiting. All four sections start hidden and become visible only once
        /// UpdateTimesheets finds items for them. Like the completed tab, it assigns the section
        /// layout fields as a side effect and wraps the grid in a ScrollView.
        /// </summary>
        private ScrollView CreateTodoTimesheetsTab()
        {
            var grid = SharedControls.GetGrid();
            grid.BackgroundColor = SharedStyles.BackgroundGrayColor;

            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)}
            };

            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star)},
            };

            rejectedTimesheetsLayout = SharedControls.GetStackLayout();
            rejectedTimesheetsLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            rejectedTimesheetsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            rejectedTimesheetsLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            rejectedTimesheetsLayout.Padding = SharedStyles.GetThicknessNone();
            rejectedTimesheetsLayout.IsVisible = false;

            var rejectedRepeater = new TimesheetsRepeater<TimesheetViewCell>
            {
                ItemsSource = timesheetsRejected
            };

            rejectedRepeater.ItemTapped +=
                Timesheet_ItemTapped;

            var rejectedHeader = SharedControls.GetLabel(SharedResource.TextHeaderRejectedTimesheets, NamedSize.Medium);
            rejectedHeader.Margin = SharedStyles.GetThickness16();

            rejectedTimesheetsLayout.Children.Add(rejectedHeader);
            rejectedTimesheetsLayout.Children.Add(rejectedRepeater);

            grid.Children.Add(rejectedTimesheetsLayout, 0, 0);

            unsignedTimesheetsLayout = SharedControls.GetStackLayout();
            unsignedTimesheetsLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            unsignedTimesheetsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            unsignedTimesheetsLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            unsignedTimesheetsLayout.Padding = SharedStyles.GetThicknessNone();
            unsignedTimesheetsLayout.IsVisible = false;

            var unsignedRepeater = new TimesheetsRepeater<TimesheetViewCell>
            {
                ItemsSource = timesheetsUnsigned,
            };

            unsignedRepeater.ItemTapped +=
                Timesheet_ItemTapped;

            var unsignedHeader = SharedControls.GetLabel(SharedResource.TextHeaderUnsignedTimesheets, NamedSize.Medium);
            unsignedHeader.Margin = SharedStyles.GetThickness16();

            unsignedTimesheetsLayout.Children.Add(unsignedHeader);
            unsignedTimesheetsLayout.Children.Add(unsignedRepeater);

            grid.Children.Add(unsignedTimesheetsLayout, 0, 1);

            pendingTimesheetsLayout = SharedControls.GetStackLayout();
            pendingTimesheetsLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            pendingTimesheetsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            pendingTimesheetsLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            pendingTimesheetsLayout.Padding = SharedStyles.GetThicknessNone();
            pendingTimesheetsLayout.IsVisible = false;

            var pendingRepeater = new TimesheetsRepeater<TimesheetViewCell>
            {
                ItemsSource = timesheetsPending,
            };

            pendingRepeater.ItemTapped +=
                Timesheet_ItemTapped;

            var pendingHeader = SharedControls.GetLabel(SharedResource.TextHeaderPendingTimesheets, NamedSize.Medium);
            pendingHeader.Margin = SharedStyles.GetThickness16();

            pendingTimesheetsLayout.Children.Add(pendingHeader);
            pendingTimesheetsLayout.Children.Add(pendingRepeater);

            grid.Children.Add(pendingTimesheetsLayout, 0, 2);

            awaitingTimesheetsLayout = SharedControls.GetStackLayout();
            awaitingTimesheetsLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            awaitingTimesheetsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            awaitingTimesheetsLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            awaitingTimesheetsLayout.Padding = SharedStyles.GetThicknessNone();
            awaitingTimesheetsLayout.IsVisible = false;

            var awaitingRepeater = new TimesheetsRepeater<TimesheetViewCell>
            {
                ItemsSource = timesheetsAwaiting,
            };

            awaitingRepeater.ItemTapped +=
                Timesheet_ItemTapped;

            // Unlike the other sections, the awaiting list sits inside a dropdown instead of under
            // a header label. The dropdown's caption is the current local month abbreviated with
            // "MMM" and upper-cased; a March date, for example, gives "MAR" under an English
            // culture. The caption is computed once here, so it does not change while this page
            // instance lives.
            var awaitingMonthDropdown = new DropdownList(
                new DropDownTemplate(TimeManager.GetUnverifiedTimeLocal().ToString("MMM").ToUpper()),
                awaitingRepeater,
                true);

            awaitingMonthDropdown.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimeSheetMainPage.AwaitingTimeSheetDropDown);

            // The spacer and the line frame the dropdown; the awaiting repeater itself is added
            // only through the dropdown.
            awaitingTimesheetsLayout.Children.Add(SharedControls.GetSpacerSmall());
            awaitingTimesheetsLayout.Children.Add(awaitingMonthDropdown);
            awaitingTimesheetsLayout.Children.Add(SharedControls.GetLineHorizontal());

            grid.Children.Add(awaitingTimesheetsLayout, 0, 3);

            var scrollView = new ScrollView
            {
                Content = grid
            };

            return scrollView;
        }

        /// <summary>
        /// Opens the details page for a tapped timesheet. The client lookup runs before the
        /// progress indicator is shown. If it returns no client, the user sees an error alert and
        /// nothing is pushed.
        /// </summary>
        private async void Timesheet_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var itemObj = e.Item;

            // Taps on items that are not a TimesheetItem are ignored.
            if (itemObj is TimesheetItem item)
            {
                // Any exception is kept here instead of being handled in the catch, so the finally
                // block can first hide the progress indicator and only then log the error and show
                // the alert.
                Exception toThrow = null;

                var client = await item.Item.GetClient(VelriVex.AbstractVelriVex.Core.AssistedLivingManager.Model, VelriVex.AbstractVelriVex.Core.AssistedLivingManager.Authorization, VelriVex.AbstractVelriVex.Core.Settings);
                
                if (client == null)
                {
                    await navigation.ShowErrorAlert(SharedResource.TextUnknownClientForTimesheet);

                    return;
                }

                try
                {
                    await navigation.ShowProgress(SharedResource.TextLoadingFromServer, false, true, null, nameof(Timesheet_ItemTapped));

                    // The details view model needs a fresh app token, and its Init must finish
                    // before the page that uses it is constructed.
                    var viewModel = new PATimesheetDetailsViewModel(navigation, VelriVex.AbstractVelriVex.Core, await SharedAppUI.AppToken());

                    await viewModel.Init();

                    var detailsPage = new PATimesheetDetails(navigation, viewModel, item.Item, true);

                    // The details page loads its data before it is pushed, so it appears already
                    // filled rather than filling in after navigation.
                    await detailsPage.InitializePage();

                    await navigation.PushAsync(detailsPage);
                }
                catch (Exception ex)
                {
                    toThrow = ex;
                }
                finally
                {
                    // This runs on both success and failure, using the same name tag that was
                    // passed to ShowProgress so the two calls pair up.
                    await navigation.HideProgress(false, nameof(Timesheet_ItemTapped));

                    if (toThrow != null)
                    {
                        Logger.Error(DEBUG_TAG, $"Exception when attempting to view Timesheet {item.Item.ObjectId} with status {item.Status} details. Exception: {toThrow}", toThrow, nameof(Timesheet_ItemTapped));

                        await navigation.ShowErrorAlert(toThrow);
                    }
                }
            }
        }

        /// <summary>
        /// Index 0 shows the to-do tab with a blue highlight, and index 1 shows the completed tab
        /// with a green one. Any other index changes nothing. The event expects a Task-returning
        /// handler, so a completed Task is returned.
        /// </summary>
        private Task SegmentControl_SelectedSegmentChanged(object sender, int e)
        {
            switch (e)
            {
                case 0:
                    segmentControl.SelectedBackgroundColor = SharedStyles.BlueMonday;
                    todoGrid.IsVisible = true;
                    completedGrid.IsVisible = false;
                    break;
                case 1:
                    segmentControl.SelectedBackgroundColor = SharedStyles.PayDayGreen;
                    todoGrid.IsVisible = false;
                    completedGrid.IsVisible = true;
                    break;
                default:
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only asks the manager to load timesheets. Filling the on-screen collections from the
        /// loaded data happens in UpdateTimesheets when the page appears.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing", nameof(InitializePage));

            await VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.LoadTimesheets(VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.Authorization);
        }

        /// <summary>
        /// Refreshes the lists every time the page appears, including when the user comes back from
        /// a details page, so changes to a timesheet's state show up.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await UpdateTimesheets();
        }

        /// <summary>
        /// Each collection is cleared and refilled from its matching manager list. Items are
        /// created one at a time in list order, each awaited before the next starts. Section
        /// visibility is set only after all six collections are filled.
        /// </summary>
        private async Task UpdateTimesheets()
        {
            #region rejected
            timesheetsRejected.Clear();

            foreach (var item in VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.RejectedTimesheets)
            {
                timesheetsRejected.Add(await TimesheetItem.CreateTimesheetItem(item, VelriVex.AbstractVelriVex.Core));
            }
            #endregion

            #region unsigned
            timesheetsUnsigned.Clear();

            foreach (var item in VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.UnsignedTimesheets)
            {
                timesheetsUnsigned.Add(await TimesheetItem.CreateTimesheetItem(item, VelriVex.AbstractVelriVex.Core));
            }
            #endregion

            #region pending
            timesheetsPending.Clear();

            foreach (var item in VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.PendingTimesheets)
            {
                timesheetsPending.Add(await TimesheetItem.CreateTimesheetItem(item, VelriVex.AbstractVelriVex.Core));
            }

            #endregion

            #region awaiting
            timesheetsAwaiting.Clear();

            foreach (var item in VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.AwaitingTimesheets)
            {
                timesheetsAwaiting.Add(await TimesheetItem.CreateTimesheetItem(item, VelriVex.AbstractVelriVex.Core));
            }

            #endregion

            #region signed
            timesheetsSigned.Clear();

            foreach (var item in VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.SignedTimesheets)
            {
                timesheetsSigned.Add(await TimesheetItem.CreateTimesheetItem(item, VelriVex.AbstractVelriVex.Core));
            }
            #endregion

            #region cosigned
            timesheetsCosigned.Clear();

            foreach (var item in VelriVex.AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.CosignedTimesheets)
            {
                timesheetsCosigned.Add(await TimesheetItem.CreateTimesheetItem(item, VelriVex.AbstractVelriVex.Core));
            }

            #endregion

            // A section is shown only when its collection has items. For example, with no rejected
            // timesheets and two unsigned ones, the rejected section stays hidden and the unsigned
            // section shows both.
            signedTimesheetsLayout.IsVisible = timesheetsSigned.Count() != 0;
            cosignedTimesheetsLayout.IsVisible = timesheetsCosigned.Count() != 0;

            // The four to-do sections follow the same rule; if all four are empty, the to-do tab
            // shows nothing below the segment control.
            rejectedTimesheetsLayout.IsVisible = timesheetsRejected.Count() != 0;
            unsignedTimesheetsLayout.IsVisible = timesheetsUnsigned.Count() != 0;
            pendingTimesheetsLayout.IsVisible = timesheetsPending.Count() != 0;
            awaitingTimesheetsLayout.IsVisible = timesheetsAwaiting.Count() != 0;
        }
    }
}
