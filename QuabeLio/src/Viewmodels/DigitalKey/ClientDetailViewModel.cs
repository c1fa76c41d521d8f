/*
 * Backs the client detail screen. The constructor picks the starting tab index from the requested
 * tab and the enabled features. Init loads the client's non-secret addresses and phone numbers,
 * the client's comments and, when time and attendance is enabled, the ordered services into
 * bindable lists. StartVisitCommand, StartVisitText and StartVisitColor all read the current
 * time-and-attendance workspace, so the view sees one button that either shows the running
 * activity or starts a new one. All actions except the future-activities one set IsBusy while they
 * run, and OnIsBusyChanged refreshes the commands it lists so taps stay blocked until IsBusy is
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Request;
using SharedCore.Response;
using SharedResources;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using Resources = SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using TellaRen;
using TellaRen.Exceptions;
using TellaRen.Request;
using TellaRen.Response;
using VelriVex.Enums;
using VelriVex.Helpers;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using QuabeLio.Helpers;
using QuabeLio.Pages.DigitalKey;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.TimeAndAttendance;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeLio.Viewmodels.DigitalKey
{
    /// <summary>
    /// Client detail view model
    /// </summary>
    public class ClientDetailViewModel : HomeCareViewModel
    {
        /// <summary>
        /// Tag passed to every Logger call in this class so its log entries can be told apart.
        /// </summary>
        private const string DEBUG_TAG = nameof(ClientDetailViewModel);

        /// <summary>
        /// StartVisitCommand hands out one of these three commands depending on workspace state.
        /// Each has its own CanExecute predicate, which lets the start command also require an
        /// active workshift.
        /// </summary>
        private readonly Command activeClientActivityCommand;
        private readonly Command activeResourceActivityCommand;
        private readonly Command startVisitCommand;

        /// <summary>
        /// Index into the view's segment control, not a ClientDetailTab value.
        /// GetSelectedSegmentIndex converts between the two, because the same tab maps to different
        /// indexes depending on which features are enabled.
        /// </summary>
        private int selectedSegmentIndex;
        /// <summary>
        /// Set from the start-client-activity permission in the constructor. Later changes go only
        /// through the AllowStartClientActivity setter.
        /// </summary>
        private bool allowStartClientActivity;
        private Client client;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientDetailViewModel"/> class
        /// </summary>
        /// <param name="navigation">Navigation instance</param>
        /// <param name="core">Core instance</param>
        /// <param name="coreToken">Core token</param>
        /// <param name="client">Client</param>
        /// <param name="selectedSegment">Selected segment</param>
        public ClientDetailViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken, Client client, ClientDetailTab selectedSegment = ClientDetailTab.ClientInformation)
            : base(navigation, core, coreToken)
        {
            // The client is stored first because Title and the Show* properties read from it. A
            // null client throws here at client.Fullname.
            this.client = client;
            Title = client.Fullname;

            // Runs after the base constructor has completed, so the permission-backed properties
            // read by GetSelectedSegmentIndex are evaluated here. Assigning through the property
            // also raises its change notification.
            SelectedSegmentIndex = GetSelectedSegmentIndex(selectedSegment);
            allowStartClientActivity = core.TimeAndAttendance.Authorization.Permissions.AllowStartClientActivity;

            // Command takes a synchronous action, so each Task-returning method is handed to
            // ForgetOrThrow instead of being awaited. CanCommandExecute ties every command except
            // the start command to IsBusy alone.
            ShowFuturePlannedClientActivitiesCommand = new Command(execute: () => ShowFuturePlannedClientActivities().ForgetOrThrow(), canExecute: CanCommandExecute);
            activeClientActivityCommand = new Command(execute: () => OnActiveClientActivity().ForgetOrThrow(), canExecute: CanCommandExecute);
            activeResourceActivityCommand = new Command(execute: () => OnActiveResourceActivity().ForgetOrThrow(), canExecute: CanCommandExecute);
            // Only this command uses CanStartVisitCommandExecute, which also requires an active
            // workshift.
            startVisitCommand = new Command(execute: () => OnStartVisit().ForgetOrThrow(), canExecute: CanStartVisitCommandExecute);
            OpenValmedorDocumentationCommand = new Command(execute: () => OpenValmedorDocumentation().ForgetOrThrow(), canExecute: CanCommandExecute);
            // This one is an AsyncCommand, so it takes the Task-returning method directly without
            // ForgetOrThrow.
            OpenFenrarenSigningCommand = new AsyncCommand(execute: () => OpenFenrarenSigning(), canExecute: CanCommandExecute);

            // Init fills these lists, and the ShowClient* properties are derived from their
            // counts.
            ClientAddresses = new ConcurrentObservableList<ClientAddress>();
            ClientPhoneNumbers = new ConcurrentObservableList<ClientPhoneNumber>();
            ClientComments = new ConcurrentObservableList<ClientComment>();
            OrderedServices = new ConcurrentObservableList<ServiceItem>();
        }

        /// <summary>
        /// Gets the show planed client activity command
        /// </summary>
        public Command ShowFuturePlannedClientActivitiesCommand { get; }

        /// <summary>
        /// Gets the start visit command
        /// </summary>
        public Command StartVisitCommand
        {
            get
            {
                // The order of the checks sets precedence. An active client activity wins over an
                // active resource activity, and the start command is returned only when neither
                // exists.
                if (core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null)
                {
                    return activeClientActivityCommand;
                }
                else if (core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity != null)
                {
                    return activeResourceActivityCommand;
                }
                else
                {
                    return startVisitCommand;
                }
            }
        }

        /// <summary>
        /// Gets the open valmedor documentation command
        /// </summary>
        public Command OpenValmedorDocumentationCommand { get; }

        /// <summary>
        /// Gets the open fenraren signing command
        /// </summary>
        public AsyncCommand OpenFenrarenSigningCommand { get; }

        /// <summary>
        /// Gets the client addresses
        /// </summary>
        public ConcurrentObservableList<ClientAddress> ClientAddresses { get; }

        /// <summary>
        /// Gets the client phone numbers
        /// </summary>
        public ConcurrentObservableList<ClientPhoneNumber> ClientPhoneNumbers { get; }

        /// <summary>
        /// Gets the client comments
        /// </summary>
        public ConcurrentObservableList<ClientComment> ClientComments { get; }

        /// <summary>
        /// Gets the ordered services
        /// </summary>
        public ConcurrentObservableList<ServiceItem> OrderedServices { get; }

        /// <summary>
        /// Gets or sets the selected segment index
        /// </summary>
        public int SelectedSegmentIndex
        {
            get => selectedSegmentIndex;
            set => SetProperty(ref selectedSegmentIndex, value, nameof(SelectedSegmentIndex));
        }

        /// <summary>
        /// Gets a value indicating whether to show client addresses
        /// </summary>
        public bool ShowClientAddresses => ClientAddresses.Count > 0;

        /// <summary>
        /// Gets a value indicating whether to show client phone numbers
        /// </summary>
        public bool ShowClientPhoneNumbers => ClientPhoneNumbers.Count > 0;

        /// <summary>
        /// Gets a value indicating whether to show client comments
        /// </summary>
        public bool ShowClientComments => ClientComments.Count > 0;

        /// <summary>
        /// Gets a value indicating whether to show client national id number
        /// </summary>
        public bool ShowClientNationalIdNumber => !string.IsNullOrEmpty(client.NationalIdNumber);

        /// <summary>
        /// Gets a value indicating whether to show client number
        /// </summary>
        public bool ShowClientNumber => !string.IsNullOrEmpty(client.ClientNumber);

        /// <summary>
        /// Gets a value indicating whether to show the valmedor documentation button
        /// </summary>
        public bool ShowDocumentation => IntegrationHelper.ShowValmedorDocumentation(core);

        /// <summary>
        /// Gets a value indicating whether to show the fenraren signing button
        /// </summary>
        public bool ShowFenrarenSigning => core.AssistedLivingManager.Authorization.Permissions.EnableFenrarenSigning;

        /// <summary>
        /// Gets a value indicating whether to allow start client activity
        /// </summary>
        public bool AllowStartClientActivity
        {
            get => allowStartClientActivity;
            // The stored value is the permission ANDed with the incoming value. With the
            // permission false, setting true still stores false.
            set => SetProperty(ref allowStartClientActivity, core.TimeAndAttendance.Authorization.Permissions.AllowStartClientActivity && value, nameof(AllowStartClientActivity));
        }

        /// <summary>
        /// Gets a value indicating whether enable planned time and attendance
        /// </summary>
        public bool IsPlannedTimeAndAttendanceEnabled => core.TimeAndAttendance.Authorization.Permissions.IsPlannedTimeAndAttendanceEnabled;

        /// <summary>
        /// Gets a value indicating whether enable time and attendance
        /// </summary>
        public bool IsTimeAndAttendanceEnabled => core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled;

        /// <summary>
        /// Gets a value indicating whether enable digital key
        /// </summary>
        public bool IsDigitalKeyManagementEnabled => core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled;

        /// <summary>
        /// Gets a value indicating whether enable sending messages to client
        /// </summary>
        public bool EnableClientMessages => core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages;

        /// <summary>
        /// Gets the start visit text
        /// </summary>
        public string StartVisitText
        {
            get
            {
                // The checks run in the same order as StartVisitCommand, so the button label
                // always names the action that command performs.
                if (core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null)
                {
                    return Resources.SharedResource.ButtonShowCurrentActivity;
                }
                else if (core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity != null)
                {
                    return Resources.SharedResource.ButtonShowCurrentResourceActivity;
                }
                else
                {
                    return Resources.SharedResource.ButtonStartActivity;
                }
            }
        }

        /// <summary>
        /// Gets the start visit color
        /// </summary>
        public Color StartVisitColor
        {
            get
            {
                // The workshift check comes first. With no active workshift the button gets the
                // neutral color even when an activity is set, which matches
                // CanStartVisitCommandExecute disabling the start without a workshift.
                if (core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
                {
                    return SharedStyles.DirtyWhite;
                }
                else if (core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null || core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity != null)
                {
                    return SharedStyles.RoadConeOrange;
                }
                else
                {
                    return SharedStyles.PayDayGreen;
                }
            }
        }

        /// <summary>
        /// Gets or sets the client
        /// </summary>
        public Client Client
        {
            get => client;
            set => SetProperty(ref client, value, nameof(Client));
        }

        /// <inheritdoc/>
        public override async Task Init()
        {
            Logger.Info(DEBUG_TAG, "ViewModel is initializing");
            // Base initialization is awaited before any client data is loaded.
            await base.Init();

            // Address
            var clientAdresses = (await client.ClientAddresses(core.AssistedLivingManager.Model))
                .OrderBy(x => x.AddressType)
                .ToList();
            // Sorting by address type happens before secret entries are removed, and FindAll keeps
            // that order. Secret addresses never reach the bound list.
            ClientAddresses.AddRange(clientAdresses.FindAll(x => !x.IsSecret));
            // ShowClientAddresses is computed from the list count and has no setter, so its
            // notification is raised by hand after the list changes.
            OnPropertyChanged(nameof(ShowClientAddresses));

            // Phone number
            var clientPhoneNumbers = await client.ClientPhonenumbers(core.AssistedLivingManager.Model);
            // Phone numbers keep the order the model returns them in; only the secret ones are
            // dropped.
            ClientPhoneNumbers.AddRange(clientPhoneNumbers.FindAll(x => !x.IsSecret));
            OnPropertyChanged(nameof(ShowClientPhoneNumbers));

            // Comments
            ClientComments.AddRange(await client.ClientComments(core.AssistedLivingManager.Model));
            // Comments are added without filtering or sorting, unlike addresses and phone numbers.
            OnPropertyChanged(nameof(ShowClientComments));

            // Ordered services for the client
            if (core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled)
            {
                // Ordered services are requested only when time and attendance is enabled;
                // otherwise OrderedServices stays empty.
                GetOrderedServicesByClientIdRequest request = new GetOrderedServicesByClientIdRequest();
                request.Token = coreToken;
                request.ClientId = client.ObjectId;
                // An exception from this request propagates out of Init after the address, phone
                // and comment lists have already been filled.
                GetServicesResponse response = await core.ProcessRequest(request);

                var services = new List<ServiceItem>();
                foreach (var service in response.Services)
                {
                    ServiceItem serviceItem = ServiceItem.CreateServiceViewItem(service, false);
                    services.Add(serviceItem);
                }
                // Sorting happens after wrapping, using the wrapped item's SortOrder. For example,
                // services with SortOrder 3, 1 and 2 are added in the order 1, 2, 3.
                OrderedServices.AddRange(services.OrderBy(s => s.Item.SortOrder));
            }
        }

        /// <inheritdoc/>
        protected override async Task OnIsBusyChanged()
        {
            // Base handling runs first. Then each listed Command's CanExecute is re-queried,
            // because their predicates read IsBusy and bound buttons re-evaluate only when
            // ChangeCanExecute is called.
            await base.OnIsBusyChanged();
            
            ShowFuturePlannedClientActivitiesCommand.ChangeCanExecute();
            activeClientActivityCommand.ChangeCanExecute();
            activeResourceActivityCommand.ChangeCanExecute();
            // The start command's predicate also depends on the active workshift, but this refresh
            // picks up a workshift change only when it coincides with an IsBusy change.
            startVisitCommand.ChangeCanExecute();
            OpenValmedorDocumentationCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Called when the user clicks on the address layout
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        public async void LayoutAddress_OnClick(object sender, TappedEventArgs e)
        {
            // Taps that arrive while another action holds IsBusy are ignored, not queued.
            if (!IsBusy)
            {
                IsBusy = true;

                // The tapped item arrives as the tap parameter. Any value that is not a
                // ClientAddress skips the request but still resets IsBusy.
                if (e.Parameter is ClientAddress clientAddress)
                {
                    var request = new StartGpsNavigationRequest();
                    request.Address = clientAddress;
                    request.Token = coreToken;
                    try
                    {
                        // Failures are logged and shown as an alert, so no exception escapes this
                        // async void handler.
                        await core.ProcessRequest(request);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(DEBUG_TAG, $"User failed to innitiate GPS navigation. Exception: {exception}", exception);
                        await navigation.ShowErrorAlert(exception);
                    }
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Called when the user clicks on the phone number layout
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        public async void LayoutPhoneNumber_OnClick(object sender, TappedEventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;

                // Follows the address handler's pattern, but with a ClientPhoneNumber parameter
                // and a dialer request.
                if (e.Parameter is ClientPhoneNumber clientPhoneNumber)
                {
                    var request = new StartClientPhoneDialerRequest();
                    request.ClientPhoneNumber = clientPhoneNumber;
                    request.Token = coreToken;
                    try
                    {
                        await core.ProcessRequest(request);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(DEBUG_TAG, $"User failed to initiate phone call. Exception: {exception}", exception);
                        await navigation.ShowErrorAlert(exception);
                    }
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Maps the requested tab to a segment index based on the enabled features. DigitalKey
        /// gives 2 with both features on, 1 with only digital key on, and 0 with digital key off.
        /// ClientInformation gives 1 when time and attendance is off but digital key is on, and 0
        /// otherwise. Any tab whose feature is off falls back to 0.
        /// </summary>
        private int GetSelectedSegmentIndex(ClientDetailTab initialSegmentIndex)
        {
            switch (initialSegmentIndex)
            {
                case ClientDetailTab.ClientInformation:
                    if (!IsTimeAndAttendanceEnabled && IsDigitalKeyManagementEnabled)
                    {
                        return 1;
                    }
                    return 0;
                case ClientDetailTab.TimeAndAttendance:
                    // When time and attendance is enabled, its tab is at index 1.
                    return IsTimeAndAttendanceEnabled ? 1 : 0;
                case ClientDetailTab.DigitalKey:
                    if (IsTimeAndAttendanceEnabled)
                    {
                        return IsDigitalKeyManagementEnabled ? 2 : 0;
                    }
                    return IsDigitalKeyManagementEnabled ? 1 : 0;
                default:
                    return 0;
            }
        }

        private bool CanCommandExecute()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Starting needs the view model to be idle and a workshift to be active. The other two
        /// StartVisitCommand variants only need IsBusy to be false.
        /// </summary>
        private bool CanStartVisitCommandExecute()
        {
            return !IsBusy && core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift != null;
        }

        /// <summary>
        /// Does not set IsBusy; the progress indicator covers the whole load instead.
        /// </summary>
        private async Task ShowFuturePlannedClientActivities()
        {
            await navigation.ShowProgress(Resources.SharedResource.TextLoadingFromServer);
            // The exception is stored instead of shown inside the catch blocks, so the alert
            // appears only after HideProgress has run in finally.
            Exception exception = null;
            try
            {
                // The view model and page are initialized before the push, so loading errors
                // surface here and the new page is never shown.
                var viewModel = new ViewFuturePlannedClientActivitiesViewModel(client.ObjectId, navigation, core, coreToken);
                await viewModel.Init();
                var page = new ViewFuturePlannedClientActivitiesPage(navigation, viewModel);
                await page.InitializePage();
                await navigation.PushAsync(page);
            }
            catch (TellaRenException renritoException)
            {
                Logger.Error(DEBUG_TAG, $"RenritoException when loading ViewFuturePlannedClientActivitiesPage. Exception: {renritoException}", renritoException);
                exception = renritoException;
            }
            catch (Exception generalException)
            {
                Logger.Error(DEBUG_TAG, $"Exception when loading ViewFuturePlannedClientActivitiesPage. Exception: {generalException}", generalException);
                exception = generalException;
            }
            finally
            {
                await navigation.HideProgress();
                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception, Resources.SharedResource.TextUnableToLoadFuturePlannedClientActivities);
                }
            }
        }

        private async Task OpenValmedorDocumentation()
        {
            // Any exception from the request is caught and shown as an error alert, after which
            // IsBusy is reset.
            IsBusy = true;
            try
            {
                OpenValmedorDocumentationRequest request = new OpenValmedorDocumentationRequest();
                // The documentation is looked up by the client's external id, not its object id.
                request.ClientExternalId = client.ExternalId;
                request.Token = coreToken;
                await core.ProcessRequest(request);
            }
            catch (Exception e)
            {
                await navigation.ShowErrorAlert(e);
            }
            IsBusy = false;
        }

        private async Task OpenFenrarenSigning()
        {
            IsBusy = true;
            try
            {
                // The client is identified by its sync id, and the provider is fixed to
                // RenritoHomeCare.
                OpenFenrarenMcssRequest request = new OpenFenrarenMcssRequest(client.SyncId, FenrarenProvider.RenritoHomeCare)
                {
                    Token = coreToken
                };
                OpenFenrarenMcssResponse response = await core.ProcessRequest(request);
                // A response without success shows the not-installed message. Exceptions get the
                // generic error alert instead.
                if (!response.Success)
                {
                    await navigation.ShowAlert(Resources.SharedResource.TextFenrarenMcssNotInstalled);
                }
            }
            catch (Exception e)
            {
                await navigation.ShowErrorAlert(e);
            }
            IsBusy = false;
        }

        private async Task OnStartVisit()
        {
            // Nothing in this method catches exceptions. IsBusy is reset in the finally block, so a
            // throwing call does not leave every command disabled.
            IsBusy = true;
            try
            {
                // The planned activities come from the current workspace and are narrowed to this
                // client below.
                ConcurrentObservableList<PlannedClientActivity> plannedClientActivities = core.TimeAndAttendance.CurrentWorkspace.PlannedClientActivities;

                var popup = new ActionsheetPopupPage(navigation, Resources.SharedResource.TextStartClientActivity, "");

                foreach (PlannedClientActivity plannedActivity in plannedClientActivities)
                {
                    // Only uncompleted activities planned for this client become options.
                    if (client.ObjectId == plannedActivity.ClientId && !plannedActivity.IsCompleted)
                    {
                        // Times are shown in local 24-hour HH:mm. A missing start or end leaves
                        // that side blank, so a row with only a start time reads like "08:00-".
                        var startTime = plannedActivity.StartTime.HasValue ? plannedActivity.StartTime.Value.ToLocalTime().ToString(@"HH:mm") : string.Empty;
                        var endTime = plannedActivity.EndTime.HasValue ? plannedActivity.EndTime.Value.ToLocalTime().ToString(@"HH:mm") : string.Empty;
                        var plannedSegmentText = $"{Resources.SharedResource.TextStartNewPlannedClientActivity} {startTime}-{endTime}";
                        // The lambda captures the foreach variable. Each iteration has its own
                        // variable, so every option starts with its own planned activity's id.
                        var plannedRowSegment = new ActionsheetSegment(plannedSegmentText, () => new ActivityOperationHelper(navigation, core, coreToken, client, ActivityOperation.Start, plannedActivity.ObjectId).ProcessActivity(), navigation);
                        // The automation id embeds the same formatted times, so two planned
                        // activities with identical times get identical ids.
                        plannedRowSegment.SetAutomationId(string.Format(AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.PlannedClientActivityOption, startTime, endTime));
                        popup.AddSegment(plannedRowSegment);
                    }
                }

                // At this point Count holds only planned options. The unplanned option is added
                // only when at least one planned option exists, so the sheet never shows a lone
                // unplanned choice.
                if (popup.Count > 0)
                {
                    // An unplanned start passes an empty activity id, the same as the direct start
                    // below.
                    var unplannedRowSegment = new ActionsheetSegment(Resources.SharedResource.TextStartNewUnplannedClientActivity, () => new ActivityOperationHelper(navigation, core, coreToken, client, ActivityOperation.Start, "").ProcessActivity(), navigation);
                    unplannedRowSegment.SetAutomationId(AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.UnplannedClientActivityOption);
                    popup.AddSegment(unplannedRowSegment);
                    await navigation.PushActionsheetAsync(popup);
                }
                else
                {
                    // With no planned options, an unplanned activity is started directly and no
                    // popup is shown.
                    await new ActivityOperationHelper(navigation, core, coreToken, client, ActivityOperation.Start, "").ProcessActivity();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnActiveClientActivity()
        {
            IsBusy = true;
            await navigation.ShowProgress(string.Empty);
            try
            {
                // Takes the ClientDetailPage nearest the top of the navigation stack. If there is
                // none, nothing opens and the method only shows and hides progress.
                AbstractRenritoPage currentPage = navigation.NavigationStack.LastOrDefault(page => page is ClientDetailPage) as AbstractRenritoPage;
                if (currentPage != null)
                {
                    var performedClientActivity = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity;
                    if (performedClientActivity == null)
                    {
                        // This throw happens with progress shown and IsBusy set, and the finally block
                        // clears them. The state is rechecked because it may have changed since the
                        // command was chosen.
                        throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.NoClientActivityStarted);
                    }

                    // The new page is fully initialized before it replaces the detail page, so an
                    // initialization failure leaves the detail page in place.
                    var viewModel = new ActiveClientActivityViewModel(performedClientActivity, navigation, core, coreToken);
                    await viewModel.Init();
                    var activeClientActivity = new ActiveClientActivityPage(navigation, viewModel);
                    await activeClientActivity.InitializePage();
                    // The found detail page is passed as the page to replace, so the active
                    // activity page takes its place.
                    await navigation.ReplacePage(activeClientActivity, currentPage);
                }
            }
            finally
            {
                await navigation.HideProgress();
                IsBusy = false;
            }
        }

        private async Task OnActiveResourceActivity()
        {
            IsBusy = true;
            await navigation.ShowProgress(string.Empty);
            try
            {
                // Uses the same flow as OnActiveClientActivity but has no state recheck. The
                // resource activity view model is built without being given an activity.
                AbstractRenritoPage currentPage = navigation.NavigationStack.LastOrDefault(page => page is ClientDetailPage) as AbstractRenritoPage;
                if (currentPage != null)
                {
                    var viewModel = new ActiveResourceActivityViewModel(navigation, core, coreToken);
                    await viewModel.Init();
                    var activeResourceActivity = new ActiveResourceActivityPage(navigation, viewModel);
                    await activeResourceActivity.InitializePage();
                    await navigation.ReplacePage(activeResourceActivity, currentPage);
                }
            }
            finally
            {
                await navigation.HideProgress();
                IsBusy = false;
            }
        }
    }
}
