/*
 * Shows one planned visit before it starts and offers the actions around it. The constructor fixes
 * the texts that come from the planned activity and builds six commands that share one IsBusy
 * gate, refreshed in OnIsBusyChanged. Init then sets Client and fills the address and phone lists,
 * comments, services and client item that the bindings and commands read. Every command except
 * page options and the lock option uses Client, so they expect Init to have finished. Calls and
 * map navigation both go through ChooseAndRun, which runs at once for one entry and opens an
 * action sheet for several.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Popup;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using TellaRen;
using TellaRen.Exceptions;
using TellaRen.Request;
using TellaRen.Response;
using VelriVex.CustomControls.Repeaters.ClientsRepeater;
using VelriVex.Enums;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using QuabeLio.Helpers;
using QuabeLio.Pages.DigitalKey;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.DigitalKey;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    /// <summary>
    /// View model for a planned client visit that has not been started. Init loads the client,
    /// its address, comments, planned services and lock battery state; starting the visit runs the
    /// receipt flow of ActivityOperationHelper for this planned activity.
    /// </summary>
    public class ViewPlannedClientActivityViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(ViewPlannedClientActivityViewModel);

        /// <summary>
        /// Null until Init sets it; Init throws instead of leaving it null when the client cannot
        /// be resolved.
        /// </summary>
        private Client client;
        /// <summary>
        /// Built last in Init; until then the battery properties fall back to hidden and Unknown.
        /// </summary>
        private ClientItem clientItem;
        private string mainAddress = string.Empty;
        private string zipCodeAndCity = string.Empty;
        /// <summary>
        /// Replaced as a whole in Init through the ServiceItems setter, so the binding gets one
        /// change notification rather than one per service.
        /// </summary>
        private ObservableCollection<ServiceItem> serviceItems;
        /// <summary>
        /// Filled by Init with the client's non-secret addresses sorted by AddressType; OnOpenMap
        /// offers them in this order.
        /// </summary>
        private readonly List<ClientAddress> clientAddresses = new List<ClientAddress>();
        /// <summary>
        /// Filled by Init with the client's non-secret numbers in the order the model returns them;
        /// OnMakeCall offers them as they stand.
        /// </summary>
        private readonly List<ClientPhoneNumber> clientPhoneNumbers = new List<ClientPhoneNumber>();

        public ViewPlannedClientActivityViewModel(PlannedClientActivity plannedActivity, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken)
            : base(navigation, core, coreToken)
        {
            PlannedActivity = plannedActivity;

            // Planned times are shown in local time; a missing side stays blank, e.g. "08:00 - ".
            var startTime = plannedActivity.StartTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
            var endTime = plannedActivity.EndTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
            PlannedActivityTime = $"{startTime} - {endTime}";
            // The title has no spaces around the dash, e.g. 08:00 and 09:30 give the activity text
            // followed by " 08:00-09:30".
            Title = string.Format(SharedResource.TextActivity + " {0}-{1}", startTime, endTime);

            // A null name or description becomes empty, which makes the matching Show flag false.
            PlannedClientActivityName = plannedActivity.Name ?? string.Empty;
            PlannedClientActivityDescription = plannedActivity.Description ?? string.Empty;

            PlannedClientActivityCommentCollection = new ConcurrentObservableList<PlannedClientActivityComment>();
            // An empty collection exists from the start, so the page binds to something before
            // Init supplies the services.
            serviceItems = new ObservableCollection<ServiceItem>();

            // Every command is disabled while busy, so a second tap cannot start a parallel flow.
            StartActivityCommand = new Command(() => OnStartActivity().ForgetOrThrow(), () => !IsBusy && core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift != null);
            OpenClientInformationCommand = new Command(() => OpenClientInformation().ForgetOrThrow(), () => !IsBusy);
            OpenDocumentationCommand = new Command(() => OnOpenDocumentation().ForgetOrThrow(), () => !IsBusy);
            MakeCallCommand = new Command(() => OnMakeCall().ForgetOrThrow(), () => !IsBusy);
            OpenMapCommand = new Command(() => OnOpenMap().ForgetOrThrow(), () => !IsBusy);
            PageOptionsCommand = new Command(() => OpenPageOptions().ForgetOrThrow(), () => !IsBusy);
        }

        public PlannedClientActivity PlannedActivity { get; }

        public Command StartActivityCommand { get; }

        public Command OpenClientInformationCommand { get; }

        public Command OpenDocumentationCommand { get; }

        public Command MakeCallCommand { get; }

        public Command OpenMapCommand { get; }

        public Command PageOptionsCommand { get; }

        public Client Client
        {
            get => client;
            // Only Client is notified here; ClientFullName is derived from it and is raised
            // separately by Init.
            private set => SetProperty(ref client, value);
        }

        /// <summary>
        /// Shows the unknown-client text until Init has set Client.
        /// </summary>
        public string ClientFullName => Client?.Fullname ?? SharedResource.TextUnknownClient;

        public string MainAddress
        {
            get => mainAddress;
            private set
            {
                // SetProperty returns true only when the value actually changed, so ShowAddress is
                // raised just then because it is derived from MainAddress.
                if (SetProperty(ref mainAddress, value))
                {
                    OnPropertyChanged(nameof(ShowAddress));
                }
            }
        }

        public string ZipCodeAndCity
        {
            get => zipCodeAndCity;
            private set => SetProperty(ref zipCodeAndCity, value);
        }

        /// <summary>
        /// An address of only spaces counts as missing and hides the address block.
        /// </summary>
        public bool ShowAddress => !string.IsNullOrWhiteSpace(MainAddress);

        public string PlannedActivityTime { get; }

        public string PlannedClientActivityName { get; }

        public string PlannedClientActivityDescription { get; }

        public bool ShowPlannedClientActivityName => !string.IsNullOrEmpty(PlannedClientActivityName);

        public bool ShowPlannedClientActivityDescription => !string.IsNullOrEmpty(PlannedClientActivityDescription);

        public ConcurrentObservableList<PlannedClientActivityComment> PlannedClientActivityCommentCollection { get; }

        /// <summary>
        /// Derived from the collection, so Init raises it by hand after the comments are added.
        /// </summary>
        public bool ShowPlannedClientActivityComments => PlannedClientActivityCommentCollection.Any();

        public ObservableCollection<ServiceItem> ServiceItems
        {
            get => serviceItems;
            private set => SetProperty(ref serviceItems, value);
        }

        public bool ShowClientMessages => core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages;

        public bool ShowDocumentation => VelriVex.Helpers.IntegrationHelper.ShowValmedorDocumentation(core);

        /// <summary>
        /// Read from the client item built in Init; before Init no banner is shown.
        /// </summary>
        public bool ShowBatteryStatus => clientItem?.ShowBatteryStatus ?? false;

        /// <summary>
        /// Unknown until the client item exists, matching the hidden banner of ShowBatteryStatus.
        /// </summary>
        public BatteryStatus WorstLockBatteryStatus => clientItem?.WorstLockBatteryStatus ?? BatteryStatus.Unknown;

        public string StartActivityText => SharedResource.ButtonStartActivity;

        /// <summary>
        /// Neutral while no workshift is active, which is also when the start command is disabled.
        /// </summary>
        public Color StartActivityColor => core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null ? SharedStyles.DirtyWhite : SharedStyles.PayDayGreen;

        /// <summary>
        /// Same rule as BaseClientActivityViewModel: every login method of the app has the lock step.
        /// </summary>
        public bool ShowPageOptions => true;

        /// <summary>
        /// The loads run one after another; any of them throwing ends Init with the earlier
        /// properties already set.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "Initializing ViewModel");

            // The page is built around the client, so a client the resource may not see stops Init.
            Client = await PlannedActivity.GetClient(core.TimeAndAttendance.Model, core.TimeAndAttendance.Authorization, core.Settings) ?? throw new AssistedLivingException(AssistedLivingErrorCode.MissingClient);
            // Client's setter does not notify ClientFullName, so it is raised here.
            OnPropertyChanged(nameof(ClientFullName));

            // Secret addresses and numbers are never offered, as on the client detail page. The
            // main address is preferred, otherwise the first one.
            clientAddresses.Clear();
            // FindAll drops secret addresses and OrderBy sorts by the numeric value of the
            // AddressType enum.
            clientAddresses.AddRange((await Client.ClientAddresses(core.AssistedLivingManager.Model)).FindAll(x => !x.IsSecret).OrderBy(x => x.AddressType));
            // A Home address wins even if it is not first in the sort; with no addresses nothing
            // is set, so MainAddress stays empty and ShowAddress stays false.
            var address = clientAddresses.Find(x => x.AddressType == ClientAddressType.Home) ?? clientAddresses.FirstOrDefault();
            if (address != null)
            {
                MainAddress = address.MainAddress ?? string.Empty;
                // Zip and city are joined by one space, e.g. "12345" and "Springfield" give "12345
                // Springfield"; a null part leaves only the space and the other part.
                ZipCodeAndCity = $"{address.ZipCode} {address.City}";
            }

            clientPhoneNumbers.Clear();
            clientPhoneNumbers.AddRange((await Client.ClientPhonenumbers(core.AssistedLivingManager.Model)).FindAll(x => !x.IsSecret));

            PlannedClientActivityCommentCollection.Clear();
            // Clearing first means a second Init replaces the comments instead of adding them
            // twice.
            PlannedClientActivityCommentCollection.AddRange(await PlannedActivity.GetPlannedClientActivityComments(core.TimeAndAttendance.Model));
            OnPropertyChanged(nameof(ShowPlannedClientActivityComments));

            var plannedServices = await PlannedActivity.GetPlannedServices(core.TimeAndAttendance.Model);
            // Services are shown in ascending SortOrder, whatever order the model returned them
            // in.
            ServiceItems = new ObservableCollection<ServiceItem>(plannedServices.Select(service => ServiceItem.CreateServiceViewItem(service, false)).OrderBy(s => s.Item.SortOrder));

            clientItem = await ClientItem.CreateClientItem(core, Client);
            // Both battery properties read clientItem, so they are raised only after it is
            // assigned.
            OnPropertyChanged(nameof(ShowBatteryStatus));
            OnPropertyChanged(nameof(WorstLockBatteryStatus));
        }

        /// <summary>
        /// The check of LockViewModel for the client: with critical-battery blocking on, every lock of
        /// the client, its key safes, locations and medicine cabinets is checked and the warnings are
        /// shown. Before Init there is no client to check.
        /// </summary>
        public async Task CheckAndShowDischargedBatteryPopup()
        {
            if (Client != null)
            {
                await new LockViewModel(Client, navigation, core, coreToken).CheckAndShowDischargedBatteryPopup();
            }
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            // Every command's CanExecute is re-evaluated here, including the active-workshift
            // condition of StartActivityCommand, which is read again on each change of IsBusy.
            StartActivityCommand.ChangeCanExecute();
            OpenClientInformationCommand.ChangeCanExecute();
            OpenDocumentationCommand.ChangeCanExecute();
            MakeCallCommand.ChangeCanExecute();
            OpenMapCommand.ChangeCanExecute();
            PageOptionsCommand.ChangeCanExecute();
        }

        /// <summary>
        /// The helper asks for the receipt and replaces this page with the active visit page once
        /// the start has been processed.
        /// </summary>
        private async Task OnStartActivity()
        {
            // Set before the try so that the finally always releases it, even when the helper
            // throws.
            IsBusy = true;

            Logger.Info(DEBUG_TAG, "User selected start planned client activity");

            try
            {
                // Unlike the end flow of an active visit, the planned activity's id is passed so
                // the helper starts this specific planned visit.
                await new ActivityOperationHelper(navigation, core, coreToken, Client, ActivityOperation.Start, PlannedActivity.ObjectId).ProcessActivity();
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when starting planned client activity. Exception: {e}", e);
                await navigation.ShowErrorAlert(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OpenClientInformation()
        {
            try
            {
                // Busy covers the whole build, so the page cannot be opened twice by repeated
                // taps.
                IsBusy = true;

                var lockViewModel = new LockViewModel(Client, navigation, core, coreToken);
                // The lock view model is initialised before the page is built because the page
                // receives it already loaded.
                await lockViewModel.Init();
                var viewModel = new ClientDetailViewModel(navigation, core, coreToken, Client, ClientDetailTab.ClientInformation);
                await viewModel.Init();

                var page = new ClientDetailPage(navigation, core, viewModel, lockViewModel);
                // The page is initialised before being pushed, so it appears with its content
                // rather than empty.
                await page.InitializePage();

                await navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                await navigation.ShowErrorAlert(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnOpenDocumentation()
        {
            IsBusy = true;

            try
            {
                // Documentation is looked up by the client's external id, not by its object id.
                var request = new OpenValmedorDocumentationRequest
                {
                    ClientExternalId = Client.ExternalId,
                    Token = coreToken
                };

                // Errors are shown to the user but do not stop IsBusy from being cleared below.
                await core.ProcessRequest<OpenValmedorDocumentationRequest, DalviDex.AssistedLiving.Response.OpenValmedorDocumentationResponse>(request);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when clicking documentation button: {e.Message}", e);
                await navigation.ShowErrorAlert(e);
            }

            IsBusy = false;
        }

        /// <summary>
        /// One number is dialled at once; several are offered in an action sheet, labelled by type.
        /// </summary>
        private Task OnMakeCall()
        {
            // The label comes from a resource key built from the type name, e.g. a type named X
            // looks up "PhoneNumberTypeX", followed by the number.
            return ChooseAndRun(clientPhoneNumbers, SharedResource.TextClientPhone,
                phoneNumber => $"{SharedResource.ResourceManager.GetString("PhoneNumberType" + phoneNumber.PhoneNumberType.ToString(), SharedResource.Culture)}: {phoneNumber.Number}",
                CallPhoneNumber, AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.PhoneOption);
        }

        private async Task CallPhoneNumber(ClientPhoneNumber phoneNumber)
        {
            try
            {
                // The whole phone number object is passed to the dialer request.
                await core.ProcessRequest(new StartClientPhoneDialerRequest { ClientPhoneNumber = phoneNumber, Token = coreToken });
            }
            catch (Exception exception)
            {
                Logger.Error(DEBUG_TAG, $"User failed to initiate phone call. Exception: {exception}", exception);
                await navigation.ShowErrorAlert(exception);
            }
        }

        /// <summary>
        /// One address opens the map at once; several are offered in an action sheet, labelled by
        /// type and street.
        /// </summary>
        private Task OnOpenMap()
        {
            // Labels follow the same scheme as phone numbers, with the "AddressType" prefix and
            // the street from MainAddress.
            return ChooseAndRun(clientAddresses, SharedResource.TextChooseOperation,
                address => $"{SharedResource.ResourceManager.GetString("AddressType" + address.AddressType.ToString(), SharedResource.Culture)}: {address.MainAddress}",
                NavigateToAddress, AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.AddressOption);
        }

        /// <summary>
        /// Runs the action for the only item at once; several items are offered in an action sheet
        /// under the title, one option (text, automation id with its index) an item. No item: nothing.
        /// </summary>
        private async Task ChooseAndRun<T>(List<T> items, string title, Func<T, string> optionText, Func<T, Task> action, string optionAutomationId)
        {
            // With one entry no sheet is shown; the action runs directly and its own error
            // handling applies.
            if (items.Count == 1)
            {
                await action(items[0]);
            }
            else if (items.Count > 1)
            {
                var actionsheet = new ActionsheetPopupPage(navigation, title);
                for (int i = 0; i < items.Count; i++)
                {
                    // A fresh local for each pass gives every lambda its own item; capturing the
                    // loop index would give every option the value it has after the loop ends.
                    var item = items[i];
                    var segment = new ActionsheetSegment(optionText(item), () => action(item), navigation);
                    // The automation id is a format string with the index in it, so the options
                    // get ids for 0, 1, 2 and so on in list order.
                    segment.SetAutomationId(string.Format(optionAutomationId, i));
                    actionsheet.AddSegment(segment);
                }

                await navigation.PushActionsheetAsync(actionsheet);
            }
        }

        private async Task NavigateToAddress(ClientAddress address)
        {
            try
            {
                // The address object is handed to the navigation request as it is; errors are
                // logged and shown rather than thrown to the command.
                await core.ProcessRequest(new StartGpsNavigationRequest { Address = address, Token = coreToken });
            }
            catch (Exception exception)
            {
                Logger.Error(DEBUG_TAG, $"User failed to innitiate GPS navigation. Exception: {exception}", exception);
                await navigation.ShowErrorAlert(exception);
            }
        }

        private async Task OpenPageOptions()
        {
            // Busy holds only while the sheet is built and pushed; the chosen option runs from the
            // sheet afterwards.
            IsBusy = true;

            var actionsheet = new ActionsheetPopupPage(navigation, "", "", "");
            if (ShowPageOptions)
            {
                var lockAppOption = new ActionsheetSegment(SharedResource.TextAccountLockApp, LockScreenLock);
                lockAppOption.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.LockAppOption);
                actionsheet.AddSegment(lockAppOption);
            }

            // The helper starts the planned visit and declines it at once.
            var declineOption = new ActionsheetSegment(SharedResource.TextDeclineVisit, () => new ActivityOperationHelper(navigation, core, coreToken, Client, ActivityOperation.Decline, PlannedActivity.ObjectId).ProcessActivity());
            // The decline option is always added, after the lock option, so it appears below it.
            declineOption.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.DeclineVisitOption);
            actionsheet.AddSegment(declineOption);

            await navigation.PushActionsheetAsync(actionsheet);

            IsBusy = false;
        }

        private async Task LockScreenLock()
        {
            try
            {
                var request = new ScreenLockRequest
                {
                    Token = coreToken,
                    Operation = ScreenLockRequest.ScreenLockRequestType.Lock
                };

                // A failure to lock the app is logged and shown, and the page stays as it was.
                await core.ProcessRequest<ScreenLockRequest, ScreenLockResponse>(request);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during enabling applock: {e}", e);
                await navigation.ShowErrorAlert(e);
            }
        }
    }
}
