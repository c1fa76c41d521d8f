/*
 * Builds the personal assistance start page, where the user picks a client from one of two lists
 * and starts a workshift for that client. The constructor lays out a segment control, an info
 * label, an All list and a Latest list inside a scroll view, with the start button in a separate
 * row below. InitializePage does the data work: it loads timesheets and the toolbar item when
 * permitted, fills both lists with only the clients that have an ordered assistance service, then
 * subscribes to cache synchronization so both lists reload after a sync. Selection in either list
 * drives the start button's state, switching segments clears the selection in the list being
 * hidden, and starting a workshift sends a request only when none is active before moving to the
 * main view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SharedCore.Device;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.Repeaters.RepeaterView;
using SharedUI.Controls.SegmentControls;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using DalviDex.AssistedLiving;
using Settings = DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Request;
using DalviDex.AssistedLiving.PersonalAssistance.Server;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using TellaRen;
using TellaRen.Exceptions;
using VelriVex;
using VelriVex.CustomControls.Repeaters.ClientsRepeater;
using QuabeLio.Appearance;
using QuabeLio.Viewmodels.PersonalAssistance;

namespace QuabeLio.Pages.PersonalAssistance
{
    public class PAMainPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(PAMainPage);

        /// <summary>
        /// Created only by AddToolbarItems when the timesheets permission is on, so it stays null
        /// otherwise; OnAppearing checks for null before updating its icon.
        /// </summary>
        private ToolbarItem timesheetsToolbarItem;

        /// <summary>
        /// The All and Latest list containers; the constructor and the segment handler set their
        /// IsVisible so that at most one of them is shown at a time.
        /// </summary>
        private StackLayout clientsListLayout;
        private StackLayout latestClientsListLayout;

        /// <summary>
        /// Both repeaters share ClientsList_SwitchToggled as their selection handler, and
        /// StartWorkshiftButton_Clicked scans both ItemsSource lists to find the selected client.
        /// </summary>
        private ClientRepeater<ClientSelectorCell> clientsRepeater;
        private ClientRepeater<ClientSelectorCell> latestClientsRepeater;

        /// <summary>
        /// Created in the constructor before the list builders run, because each builder adds its
        /// own segment to this control.
        /// </summary>
        private readonly SegmentControl segmentControl;
        /// <summary>
        /// Defaults to the Clients tab and is replaced by the stored setting when core info is
        /// available; its numeric value is used directly as the segment index.
        /// </summary>
        private readonly Settings.DefaultClientsTab startTab = Settings.DefaultClientsTab.Clients;

        // Layouts - Bottom
        private Button startWorkshiftButton;
        /// <summary>
        /// Placed in row 1 of the main grid, outside the scroll view, so the start button stays
        /// below the lists instead of scrolling with them.
        /// </summary>
        private StackLayout startWorkshiftButtonLayout;

        /// <summary>
        /// Set once the rejected-timesheets alert has been shown, so this page instance shows it at
        /// most once.
        /// </summary>
        private bool onAppearingDoneOnce;

        /// <summary>
        /// Creates every child view but loads no data; both lists stay empty until InitializePage
        /// runs.
        /// </summary>
        public PAMainPage(INavigationService navigation, PAMainViewModel viewModel) : base(navigation, viewModel, false)
        {
            this.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.MainPage.Page);

            IconImageSource = SharedControls.LoadIconAsSource("\uE91D", SharedStyles.RenritoBlue, 24);
            PageTitle = SharedResource.TextWelcome;
            BackgroundColor = SharedStyles.BackgroundGrayColor;

            // Layouts - Whole view
            var mainGrid = SharedControls.GetMainGrid();
            var layout = SharedControls.GetGrid();
            layout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            // Four auto-height rows, in order: segment control, info label, All list, Latest list.
            layout.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
            };
            // A single star column, so every child spans the full width.
            layout.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            // Layouts - Top

            // Segment Controller
            segmentControl = new SegmentControl { HorizontalOptions = LayoutOptions.Fill };
            segmentControl.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.MainPage.ChangeSegmentController);
            segmentControl.SelectedSegmentIndexChanged += SegmentControl_SelectedSegmentChanged;

            var segmentControlLayout = new StackLayout { Padding = new Thickness(16, 16, 16, 0) };
            segmentControlLayout.Children.Add(segmentControl);
            layout.Children.Add(segmentControlLayout, 0, 0);

            // Information layout - label asking to choose a client to start the workshift
            var infoLayout = GetInfoLayout();
            layout.Children.Add(infoLayout, 0, 1);

            // Contains all clients layout
            layout.Children.Add(GetClientListLayout(), 0, 2);

            // Contains all latest clients layout
            layout.Children.Add(GetLatestClientListLayout(), 0, 3);

            // Set the start tab according to default clients tab settings
            if (AbstractVelriVex.Core.CoreInfo != null)
            {
                startTab = AbstractVelriVex.Core.CoreInfo.DefaultClientsTab;
            }
            // Segment 0 is All and segment 1 is Latest only because GetClientListLayout is called
            // before GetLatestClientListLayout above, so the Clients value must cast to 0 and
            // VisitedClients to 1.
            segmentControl.SelectedSegmentIndex = (int)startTab;

            // Together with the next check this hides every list that doesn't match the start tab:
            // Clients leaves only the All list visible, VisitedClients only the Latest list, and
            // any other value hides both.
            if (startTab != Settings.DefaultClientsTab.Clients)
            {
                clientsListLayout.IsVisible = false;
            }

            if (startTab != Settings.DefaultClientsTab.VisitedClients)
            {
                latestClientsListLayout.IsVisible = false;
            }

            // Add layout with the segment control, info layout and client lists
            var layoutScroll = new ScrollView { Content = layout };

            // Content
            mainGrid.Children.Add(layoutScroll, 0, 0);

            // Must run before any client loading, because both load methods and the selection
            // handler set properties on startWorkshiftButton.
            SetStartWorkshiftButtonLayout();
            mainGrid.Children.Add(startWorkshiftButtonLayout, 0, 1);

            Content = mainGrid;
        }

        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            // Only load the Timesheets if the Permissions allows it.
            if (AbstractVelriVex.Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled)
            {
                // Errors from the connection check or the load are logged and swallowed, so the
                // client lists below still load and the toolbar item is still added.
                try
                {
                    // Timesheets shouldn't be loaded in the IntroPage. Instead it should be done in the login as PA
                    if (AbstractVelriVex.Core.CoreInfo != null &&
                        !AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.HasLoadedFromServer &&
                        (await AbstractVelriVex.Core.CoreInfo.Connection.GetConnectionStatus<ServerConnection>()) == SharedCore.Server.ServerConnectionState.Connected)
                    {
                        // Skipped once the timesheet manager reports it has loaded from the
                        // server, when CoreInfo is missing, or when the connection status is
                        // anything but Connected.
                        await AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.LoadTimesheets(AbstractVelriVex.Core.PersonalAssistanceManager.Authorization);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"Exception while loading Timesheets during loging. Hiding Exception, cant be allowed to crash. Exception: {e}", e);
                }

                AddToolbarItems();
            }

            // Failures from LoadClientsWithAssistanceService are not caught here and reach the
            // caller; the latest list is loaded with an empty search filter.
            await LoadClientsWithAssistanceService();
            await LoadLatestClientsDisplay(string.Empty);
            // Attached only after both lists are filled; CleanUpPage and
            // StartWorkshiftButton_Clicked remove it again.
            AbstractVelriVex.Core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted += Cache_OnCacheSynchronizeCompleted;
        }

        /// <summary>
        /// The cache's event holds a reference to this handler, so without removing it cache syncs
        /// would keep reloading this page's lists after cleanup.
        /// </summary>
        public override void CleanUpPage()
        {
            base.CleanUpPage();
            AbstractVelriVex.Core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted -= Cache_OnCacheSynchronizeCompleted;
        }

        /// <summary>
        /// Runs on every appearance, including after navigating back, so the toolbar icon follows
        /// the current timesheet counts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only check the status of the Timesheets if Timesheets is Visible in the program
            if (AbstractVelriVex.Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled &&
                timesheetsToolbarItem != null)
            {
                // Change the image if there are any timesheets to sign
                if (AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.PendingTimesheets.Count > 0 ||
                    AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.RejectedTimesheets.Count > 0 ||
                    AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.UnsignedTimesheets.Count > 0)
                {
                    // Pending, rejected or unsigned timesheets all pick this icon; for example 0
                    // pending, 1 rejected and 0 unsigned still selects it.
                    timesheetsToolbarItem.IconImageSource = SharedControls.LoadIconAsSource("\uE909", SharedStyles.NavigationBarContentColor, 24);
                }
                else
                {
                    timesheetsToolbarItem.IconImageSource = SharedControls.LoadIconAsSource("\uE938", SharedStyles.NavigationBarContentColor, 24);
                }
            }

            // Show the AlertView if there is any Rejected Timesheets. onAppearingDoneOnce is used to ensure that the
            // AlertView is only shown once, as navigating back would lead to the OnAppearing be triggered again.
            if (AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.RejectedTimesheets.Count > 0 && !onAppearingDoneOnce)
            {
                // The flag is set before awaiting the alert so an OnAppearing raised while the
                // alert is open does not show a second one.
                this.onAppearingDoneOnce = true;
                await navigation.ShowAlert(SharedResource.TextRejectedTimesheetFound);
            }
        }

        /// <summary>
        /// Called from InitializePage, which already checks the same permission, and sets the
        /// initial icon that OnAppearing later keeps current.
        /// </summary>
        private void AddToolbarItems()
        {
            // Show the Timesheets feature if Permissions allows it.
            if (AbstractVelriVex.Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled)
            {
                // The command builds the timesheets view model and page and initializes both
                // before pushing, so the pushed page already has its data.
                timesheetsToolbarItem = new ToolbarItem
                {
                    Text = AutomationIds.HomeCare.PersonalAssistance.MainPage.OpenTimesheetsButton,
                    Command = new Command(async () =>
                    {
                        // An exception from either catch branch is stored here and handled in
                        // finally after the progress indicator is hidden, so the error alert is
                        // not shown beneath it.
                        Exception exception = null;

                        try
                        {
                            await navigation.ShowProgress(SharedResource.TextLoadingFromServer, false, true);

                            var viewModel = new PATimesheetsMainViewModel(navigation, AbstractVelriVex.Core, await SharedAppUI.AppToken());
                            await viewModel.Init();

                            var timesheetsMainPage = new PATimesheetsMainPage(navigation, viewModel, true);
                            await timesheetsMainPage.InitializePage();

                            await navigation.PushAsync(timesheetsMainPage);

                        }
                        catch (TellaRenException ex)
                        {
                            exception = ex;
                        }
                        catch (Exception e)
                        {
                            exception = e;
                        }
                        finally
                        {
                            await navigation.HideProgress();

                            // Null means the page was pushed without error.
                            if (exception != null)
                            {
                                Logger.Error(DEBUG_TAG, $@"Exception when loading PATimesheetsMainPage. Exception: {exception}", exception);
                                await navigation.ShowErrorAlert(exception);
                            }
                        }
                    }),
                    Order = ToolbarItemOrder.Default,
                    IconImageSource = SharedControls.LoadIconAsSource("\uE900", SharedStyles.NavigationBarContentColor, 24)
                };

                timesheetsToolbarItem.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.MainPage.OpenTimesheetsButton);

                // Change the image if there are any timesheets to sign, Pending, Rejected or Unsigned.
                if (AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.PendingTimesheets.Count > 0 ||
                    AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.RejectedTimesheets.Count > 0 ||
                    AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.UnsignedTimesheets.Count > 0)
                {
                    // Same rule as in OnAppearing, applied once when the item is created.
                    timesheetsToolbarItem.IconImageSource = SharedControls.LoadIconAsSource("\uE909", SharedStyles.NavigationBarContentColor, 24);
                }
                else
                {
                    timesheetsToolbarItem.IconImageSource = SharedControls.LoadIconAsSource("\uE938", SharedStyles.NavigationBarContentColor, 24);
                }

                ToolbarItems.Add(timesheetsToolbarItem);
            }
        }

        #region Layout methods

        /// <summary>
        /// Returns a left-aligned horizontal stack, padded 16 on the left, holding one 50-high
        /// medium-size label that prompts for a client.
        /// </summary>
        private View GetInfoLayout()
        {
            // Layout
            var infoLayout = SharedControls.GetStackLayout();
            infoLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            infoLayout.Orientation = StackOrientation.Horizontal;
            infoLayout.HorizontalOptions = LayoutOptions.Start;
            infoLayout.VerticalOptions = LayoutOptions.Center;
            infoLayout.Padding = new Thickness(16, 0, 0, 0);

            // Label
            var selectClientLabel = SharedControls.GetLabelCenter(SharedResource.TextSelectClientToStartWorkshift, fontSize: NamedSize.Medium, height: 50);
            infoLayout.Children.Add(selectClientLabel);

            // Return View
            return infoLayout;
        }

        /// <summary>
        /// Adds the All segment, which becomes index 0 because the constructor calls this first,
        /// and creates the repeater that LoadClientsWithAssistanceService fills.
        /// </summary>
        private View GetClientListLayout()
        {
            segmentControl.AddSegment(SharedResource.TabAll);

            clientsListLayout = new StackLayout();
            clientsListLayout.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.MainPage.ClientsListLayout);

            clientsRepeater = new ClientRepeater<ClientSelectorCell>
            {
                BackgroundColor = Color.Transparent
            };
            clientsRepeater.ItemSelected += ClientsList_SwitchToggled;

            clientsListLayout.Children.Add(clientsRepeater);

            return clientsListLayout;
        }

        /// <summary>
        /// Adds the Latest segment as index 1 and creates the repeater that
        /// LoadLatestClientsDisplay fills.
        /// </summary>
        private View GetLatestClientListLayout()
        {
            segmentControl.AddSegment(SharedResource.TabLatest);

            latestClientsListLayout = new StackLayout();
            latestClientsListLayout.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.MainPage.LatestClientsListLayout);

            latestClientsRepeater = new ClientRepeater<ClientSelectorCell>
            {
                BackgroundColor = Color.Transparent
            };
            latestClientsRepeater.ItemSelected += ClientsList_SwitchToggled;

            latestClientsListLayout.Children.Add(latestClientsRepeater);

            return latestClientsListLayout;
        }

        private void SetStartWorkshiftButtonLayout()
        {
            startWorkshiftButtonLayout = SharedControls.GetStackLayout();
            startWorkshiftButtonLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            startWorkshiftButtonLayout.HeightRequest = 64;

            // Starts disabled with a 1-wide border, the same disabled look that the load methods
            // and the selection handler restore.
            startWorkshiftButton = new RenritoButton
            {
                Text = SharedResource.ButtonStartWorkshift.ToUpper(),
                IsEnabled = false,
                BorderColor = SharedStyles.JackBlack87,
                BorderWidth = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            startWorkshiftButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.MainPage.StartWorkshiftButton);
            startWorkshiftButton.Clicked += StartWorkshiftButton_Clicked;

            startWorkshiftButtonLayout.Children.Add(startWorkshiftButton);
        }

        #endregion

        #region Buttons Clicked

        /// <summary>
        /// The selected client is read from the repeaters' items at click time rather than from a
        /// stored field.
        /// </summary>
        private async void StartWorkshiftButton_Clicked(object sender, EventArgs e)
        {
            // If there is a selected client - start workshift for this client
            Client selectedClient = null;

            // Takes the first selected item in the All list.
            foreach (ClientItem cell in clientsRepeater.ItemsSource)
            {
                if (cell.IsSelected)
                {
                    selectedClient = cell.Item;
                    break;
                }
            }

            // Then scans the Latest list; if both lists held a selection, the Latest one replaces
            // the All one.
            foreach (ClientItem cell in latestClientsRepeater.ItemsSource)
            {
                if (cell.IsSelected)
                {
                    selectedClient = cell.Item;
                    break;
                }
            }

            // With no selection the method returns before the progress indicator is shown, so
            // there is nothing to hide.
            if (selectedClient == null)
            {
                await navigation.ShowErrorAlert(SharedResource.TextNoSelectedClient);
                return;
            }

            await navigation.ShowProgress();

            try
            {
                // Check that no workshift is running in database
                if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
                {
                    // Sent only when no workshift is active; if one already is, the request is
                    // skipped and the page still moves to the main view.
                    var workshiftRequest = new StartPersonalAssistanceWorkshiftRequest
                    {
                        Token = await SharedAppUI.AppToken(),
                        ClientId = selectedClient.ObjectId
                    };
                    await AbstractVelriVex.Core.ProcessRequest<StartPersonalAssistanceWorkshiftRequest, StartWorkshiftResponse>(workshiftRequest);
                }

                // Removed before navigating away so later cache syncs no longer reload this page's
                // lists.
                AbstractVelriVex.Core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted -= Cache_OnCacheSynchronizeCompleted;

                await RenritoViews.PushMainView(navigation);
            }
            catch (Exception ex)
            {
                await navigation.ShowErrorAlert(ex);
            }
            finally
            {
                // Runs on success and failure alike, so the progress indicator never stays up.
                await navigation.HideProgress();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Both loads set UI properties (ItemsSource and button state), so they run on the main
        /// thread; if LoadLatestClientsDisplay finds the page busy it returns at once and only the
        /// All list is refreshed.
        /// </summary>
        private async Task Cache_OnCacheSynchronizeCompleted()
        {
            await navigation.ShowProgress();
            await SharedEssentials.GetMainThread.InvokeOnMainThreadAsync<Task>(async () =>
            {
                await LoadClientsWithAssistanceService();
                await LoadLatestClientsDisplay(string.Empty);
            });
            await navigation.HideProgress();
        }

        /// <summary>
        /// Shared by both repeaters and called directly by the segment handler; the button mirrors
        /// the IsSelected of the item passed in: true gives enabled, PayDayGreen and no border,
        /// false gives disabled, transparent and a 1-wide border. Items that are not ClientItem are
        /// ignored.
        /// </summary>
        private void ClientsList_SwitchToggled(object sender, ItemTappedEventArgs e)
        {
            // Enable/Disable Start Workshift button
            if (e.Item is ClientItem cell)
            {
                if (cell.IsSelected)
                {
                    startWorkshiftButton.IsEnabled = true;
                    startWorkshiftButton.BackgroundColor = SharedStyles.PayDayGreen;
                    startWorkshiftButton.BorderWidth = 0;
                }
                else
                {
                    startWorkshiftButton.IsEnabled = false;
                    startWorkshiftButton.BackgroundColor = Color.Transparent;
                    startWorkshiftButton.BorderWidth = 1;
                }
            }
        }

        /// <summary>
        /// Returns a completed task at once; the switching work is queued on the main thread and
        /// runs after the handler returns. Tab values other than 0 and 1 change nothing.
        /// </summary>
        private Task SegmentControl_SelectedSegmentChanged(object sender, int tab)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ItemTappedEventArgs tappedArgs;

                // This is the "All" tab
                if (tab == 0)
                {
                    // Uncheck latest client
                    foreach (var item in latestClientsRepeater.ItemsSource)
                    {
                        // Only the first selected item in the hidden Latest list is cleared;
                        // routing it through ClientsList_SwitchToggled with synthetic tapped args
                        // resets the button's colour and border, and index 0 is passed whatever
                        // the item's position.
                        if (item.IsSelected)
                        {
                            item.IsSelected = false;
                            tappedArgs = new ItemTappedEventArgs(latestClientsRepeater.ItemsSource, item, 0);
                            ClientsList_SwitchToggled(item, tappedArgs);
                            break;
                        }
                    }

                    // Disable the 'Start workshift'- button
                    startWorkshiftButton.IsEnabled = false;

                    //Hide the recent clients on this tab
                    latestClientsListLayout.IsVisible = false;
                    clientsListLayout.IsVisible = true;
                }

                // This is the "Last visited" tab
                if (tab == 1)
                {
                    // Same as the All branch, but clears the first selected item in the hidden All
                    // list.
                    foreach (var item in clientsRepeater.ItemsSource)
                    {
                        if (item.IsSelected)
                        {
                            item.IsSelected = false;
                            tappedArgs = new ItemTappedEventArgs(clientsRepeater.ItemsSource, item, 0);
                            ClientsList_SwitchToggled(item, tappedArgs);
                            break;
                        }
                    }

                    // Disable the 'Start workshift'- button
                    startWorkshiftButton.IsEnabled = false;

                    //Hide the "All" clients on this tab
                    clientsListLayout.IsVisible = false;
                    latestClientsListLayout.IsVisible = true;
                }

            });
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Makes one list request, then one ordered-services request per client, awaited one after
        /// another, so load time grows with the number of clients. Nothing here catches errors; a
        /// failure propagates and leaves the All list unchanged, since ItemsSource is only assigned
        /// at the end.
        /// </summary>
        private async Task LoadClientsWithAssistanceService()
        {
            // Get filtered list of clients
            var req = new GetClientsRequest
            {
                Token = await SharedAppUI.AppToken()
            };

            var response = await AbstractVelriVex.Core.ProcessRequest<GetClientsRequest, GetClientsResponse>(req);

            // Create list of ClientViewItems
            var clientViewItems = new List<ClientItem>();

            // Filter list for customer with the right serviceCode
            foreach (var client in response.Clients)
            {
                // Get the list of ordered services by client ID
                var getOrderedServicesRequest = new GetOrderedServicesByClientIdRequest
                {
                    Token = await SharedAppUI.AppToken(),
                    ClientId = client.ObjectId
                };
                var getOrderedServicesResponse = await AbstractVelriVex.Core.ProcessRequest<GetOrderedServicesByClientIdRequest, GetServicesResponse>(getOrderedServicesRequest);

                // Contains service with usage assistance
                if (getOrderedServicesResponse.Services.Find(s => s.Usage == ServiceUsage.AssistanceService) is Service)
                {
                    // Find returns null when no service matches and a null never passes the is
                    // Service test, so only clients with an assistance service are kept; for
                    // clients A (assistance and other), B (other only) and C (no services), only A
                    // is listed.
                    clientViewItems.Add(await ClientItem.CreateClientItem(AbstractVelriVex.Core, client));
                }
            }

            // Disable button from starting work with client
            startWorkshiftButton.IsEnabled = false;
            startWorkshiftButton.BackgroundColor = Color.Transparent;
            startWorkshiftButton.BorderWidth = 1;

            // The new items replace the old ones, so any earlier selection is gone, which is why
            // the button is reset just above.
            clientsRepeater.ItemsSource = clientViewItems;
        }

        /// <summary>
        /// The filter is passed to the server as the client search filter.
        /// </summary>
        private async Task LoadLatestClientsDisplay(string filter)
        {
            // Uses the page's IsBusy as a guard, so a call made while another load is running
            // returns without loading anything.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            Logger.Info(DEBUG_TAG, $"Loading Latest Clients");

            try
            {
                // Stays null when the list request fails, so the code below builds an empty list
                // instead of aborting.
                GetClientConvenienceListResponse response = null;
                try
                {
                    var req = new GetLastVisitedClientListRequest
                    {
                        // Get the AccessToken
                        Token = await SharedAppUI.AppToken(),
                        ClientSearchFilter = filter
                    };
                    response = await AbstractVelriVex.Core.ProcessRequest<GetLastVisitedClientListRequest, GetClientConvenienceListResponse>(req);
                    Logger.Debug(DEBUG_TAG, $"No of clients: {response.Clients?.Count ?? 0}");
                }
                catch (Exception e)
                {
                    // Logs any exception, not only that type, and carries on with a null response.
                    Logger.Error(DEBUG_TAG, $"TellaRenException when loading clients: {e}", e);
                }

                var clientViewItems = new List<ClientItem>();

                // A null response or a null Clients list leaves the item list empty, which clears
                // any latest clients shown before.
                if (response?.Clients != null)
                {
                    foreach (var client in response.Clients)
                    {
                        // Only add client IF the listed services contains AssistanceService
                        var getOrderedServicesRequest = new GetOrderedServicesByClientIdRequest
                        {
                            Token = await SharedAppUI.AppToken(),
                            ClientId = client.ObjectId
                        };
                        // Unlike the list request, errors here are not caught inside this method
                        // and leave it through the finally below.
                        var getOrderedServicesResponse = await AbstractVelriVex.Core.ProcessRequest<GetOrderedServicesByClientIdRequest, GetServicesResponse>(getOrderedServicesRequest);

                        if (getOrderedServicesResponse.Services.Find(s => s.Usage == ServiceUsage.AssistanceService) is Service)
                        {
                            // Same assistance-service test as in LoadClientsWithAssistanceService.
                            clientViewItems.Add(await ClientItem.CreateClientItem(AbstractVelriVex.Core, client));
                        }
                    }
                }

                // Disable the 'Start workshift'-button
                startWorkshiftButton.IsEnabled = false;
                startWorkshiftButton.BackgroundColor = Color.Transparent;
                startWorkshiftButton.BorderWidth = 1;

                // Assign the repeater a list to view
                latestClientsRepeater.ItemsSource = clientViewItems;

                Logger.Info(DEBUG_TAG, $"Completed Loading Latest Clients, ItemSource assigned");
            }
            finally
            {
                // This also runs when a services request above throws, so the page is not left busy
                // and later calls do not return at the guard.
                IsBusy = false;
            }
        }
    }
}
