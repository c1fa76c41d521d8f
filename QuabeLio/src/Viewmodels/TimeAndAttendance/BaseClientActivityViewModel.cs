using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Request;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Popup;
using SharedUI.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings;
using TellaRen;
using TellaRen.Request;
using TellaRen.Exceptions;
using TellaRen.Response;
using VelriVex.Enums;
using VelriVex.Helpers;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using QuabeLio.Pages.DigitalKey;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.DigitalKey;
using static SharedResources.Resources.SharedResource;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    public class BaseClientActivityViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(BaseClientActivityViewModel);

        private PerformedClientActivity clientActivity;
        private ObservableCollection<ServiceItem> allServices;
        private ObservableCollection<ServiceItem> providedServices;
        private ObservableCollection<ServiceItem> plannedServices;
        private ObservableCollection<ServiceItem> orderedServices;
        private ObservableCollection<ServiceItem> unorderedServices;
        private string clientName;
        private string socialSecurityNumber;
        private string clientNumber;
        private string plannedActivityTime;
        private bool isDoubleManned;
        private string plannedClientActivityName;
        private string plannedClientActivityDescription;

        public BaseClientActivityViewModel(PerformedClientActivity clientActivity, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) :
            base(navigation, core, coreToken)
        {
            // Until Init loads the client, the name shows a placeholder and the other texts stay
            // empty, so the Show* flags are false.
            clientName = TextInfoMissing;
            socialSecurityNumber = string.Empty;
            clientNumber = string.Empty;
            plannedActivityTime = string.Empty;
            plannedClientActivityName = string.Empty;
            plannedClientActivityDescription = string.Empty;

            ClientActivity = clientActivity;
            PlannedActivityComments = new ConcurrentObservableList<PlannedClientActivityComment>();

            OpenClientInformationCommand = new Command(() => OpenClientInformation().ForgetOrThrow(), () => !IsBusy);
            OpenNotesCommand = new Command(() => OnOpenNotes().ForgetOrThrow(), () => !IsBusy);
            OpenSpecifiedTimesCommand = new Command(() => OnOpenSpecifiedTimes().ForgetOrThrow(), () => !IsBusy);
            OpenDocumentationCommand = new Command(() => OnOpenDocumentation().ForgetOrThrow(), () => !IsBusy);
            ShowFuturePlannedClientActivitiesCommand = new Command(() => ShowFuturePlannedClientActivities().ForgetOrThrow(), () => !IsBusy);
            OpenPageOptionsCommand = new Command(() => OpenPageOptions().ForgetOrThrow(), () => !IsBusy);

            allServices = new ObservableCollection<ServiceItem>();
            providedServices = new ObservableCollection<ServiceItem>();
            plannedServices = new ObservableCollection<ServiceItem>();
            orderedServices = new ObservableCollection<ServiceItem>();
            unorderedServices = new ObservableCollection<ServiceItem>();
        }

        public Command OpenClientInformationCommand { get; }

        public Command OpenNotesCommand { get; }

        public Command OpenSpecifiedTimesCommand { get; }

        public Command OpenDocumentationCommand { get; }

        public Command ShowFuturePlannedClientActivitiesCommand { get; }

        public Command OpenPageOptionsCommand { get; }

        public Client Client { get; private set; }

        public PerformedClientActivity ClientActivity
        {
            get => clientActivity;
            set
            {
                // Planned name, description and time are filled in only for a pre-planned activity
                // whose value actually changed. For other activities they keep their empty
                // defaults.
                if (SetProperty(ref clientActivity, value) && value.IsPrePlanned)
                {
                    PlannedClientActivityName = value.Name;
                    PlannedClientActivityDescription = value.Description;

                    // Times are shown in local time. When one is missing, its side stays blank,
                    // giving for example "08:00 - ".
                    var startTime = ClientActivity.PlannedStartTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
                    var endTime = ClientActivity.PlannedEndTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
                    PlannedActivityTime = $"{startTime} - {endTime}";
                }
            }
        }

        public ConcurrentObservableList<PlannedClientActivityComment> PlannedActivityComments { get; private set; }

        public ObservableCollection<ServiceItem> AllServices
        {
            get => allServices;
            set => SetProperty(ref allServices, value);
        }

        public ObservableCollection<ServiceItem> ProvidedServices
        {
            get => providedServices;
            set => SetProperty(ref providedServices, value);
        }

        public ObservableCollection<ServiceItem> PlannedServices
        {
            get => plannedServices;
            set => SetProperty(ref plannedServices, value);
        }

        public ObservableCollection<ServiceItem> OrderedServices
        {
            get => orderedServices;
            set => SetProperty(ref orderedServices, value);
        }

        public ObservableCollection<ServiceItem> UnorderedServices
        {
            get => unorderedServices;
            set => SetProperty(ref unorderedServices, value);
        }

        public string ClientName
        {
            get => clientName;
            set => SetProperty(ref clientName, value);
        }

        public string ClientSocialSecurityNumber
        {
            get => socialSecurityNumber;
            set
            {
                if (SetProperty(ref socialSecurityNumber, value))
                {
                    OnPropertyChanged(nameof(ShowSocialSecurityNumber));
                }
            }
        }

        public string ClientNumber
        {
            get => clientNumber;
            set
            {
                if (SetProperty(ref clientNumber, value))
                {
                    OnPropertyChanged(nameof(ShowClientNumber));
                }
            }
        }

        public string PlannedActivityTime
        {
            get => plannedActivityTime;
            set => SetProperty(ref plannedActivityTime, value);
        }

        public bool IsDoubleManned
        {
            get => isDoubleManned;
            set => SetProperty(ref isDoubleManned, value);
        }

        public string PlannedClientActivityName
        {
            get => plannedClientActivityName;
            set
            {
                if (SetProperty(ref plannedClientActivityName, value))
                {
                    OnPropertyChanged(nameof(ShowPlannedClientActivityName));
                }
            }
        }

        public string PlannedClientActivityDescription
        {
            get => plannedClientActivityDescription;
            set
            {
                if (SetProperty(ref plannedClientActivityDescription, value))
                {
                    OnPropertyChanged(nameof(ShowPlannedClientActivityDescription));
                }
            }
        }

        public bool IsPlannedClientActivity => ClientActivity.IsPrePlanned;

        public bool ShowSocialSecurityNumber => !string.IsNullOrEmpty(ClientSocialSecurityNumber);

        public bool ShowClientNumber => !string.IsNullOrEmpty(ClientNumber);

        public bool ShowPlannedActivityComments => PlannedActivityComments.Any();

        public bool ShowNotes => core.TimeAndAttendance.Authorization.Permissions.AllowCreateClientActivityNotes;

        public bool ShowDocumentation => VelriVex.Helpers.IntegrationHelper.ShowValmedorDocumentation(core);

        public bool ShowPlannedClientActivityName => !string.IsNullOrEmpty(PlannedClientActivityName);

        public bool ShowPlannedClientActivityDescription => !string.IsNullOrEmpty(PlannedClientActivityDescription);

        /// <summary>
        /// Same login-method rule as in SetupPageOptions. If the two are changed, they must stay in
        /// step.
        /// </summary>
        public virtual bool ShowPageOptions => true;

        public bool HasSpecifiedTimes => core.TimeAndAttendance.CurrentWorkspace.AllSpecifiedTimesCategories.Count > 0;

        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "Initializing ViewModel");

            // A missing client is treated as a missing activity, which stops Init before any other
            // field is filled in.
            Client = await ClientActivity.GetClient(core.TimeAndAttendance.Model, core.TimeAndAttendance.Authorization, core.Settings, false) ?? throw new AssistedLivingException(AssistedLivingErrorCode.MissingClient);

            ClientName = Client.Fullname;
            ClientSocialSecurityNumber = Client.NationalIdNumber;
            ClientNumber = Client.ClientNumber;

            // Planned comments and services are loaded before the ordered services.
            // LoadUnorderedServices checks PlannedServices, so it needs them already in place.
            if (ClientActivity.IsPrePlanned)
            {
                PlannedActivityComments.AddRange(await ClientActivity.GetPlannedClientActivityComments(core.TimeAndAttendance.Model, false));
                await LoadPlannedServices();
            }

            IsDoubleManned = ClientActivity.IsDoubleManned;

            // All shows ordered and unordered services together in one list, ordered first.
            // Granted and Grouped fill only the ordered list. Any other or missing
            // mode loads no services here.
            switch (core.CoreInfo?.ServicesDisplayMode)
            {
                case ServicesDisplayMode.All:
                {
                    var orderedServiceItems = await LoadOrderedServices();
                    foreach (var service in orderedServiceItems)
                    {
                        AllServices.Add(service);
                    }

                    var unorderedServiceItems = await LoadUnorderedServices();
                    foreach (var service in unorderedServiceItems)
                    {
                        AllServices.Add(service);
                    }

                    break;
                }
                case ServicesDisplayMode.Granted:
                case ServicesDisplayMode.Grouped:
                    OrderedServices = await LoadOrderedServices();
                    break;
            }
        }

        /// <summary>
        /// Builds the client's ordered services, minus the planned ones, using recorded provided
        /// services where they exist, sorted by SortOrder.
        /// </summary>
        private async Task<ObservableCollection<ServiceItem>> LoadOrderedServices()
        {
            var orderedServiceViewItems = new List<ServiceItem>();

            var providedServices = await ClientActivity.GetProvidedServices(core.TimeAndAttendance.Model, false);
            var plannedServices = await ClientActivity.GetPlannedServices(core.TimeAndAttendance.Model, false);

            var orderedServicesRequest = new GetOrderedServicesByClientIdRequest
            {
                Token = coreToken,
                ClientId = Client.ObjectId
            };

            var orderedServicesResponse = await core.ProcessRequest<GetOrderedServicesByClientIdRequest, GetServicesResponse>(orderedServicesRequest);

            foreach (var service in plannedServices)
            {
                // A service that is both planned and ordered is dropped from the ordered list, so
                // it appears only among the planned services.
                orderedServicesResponse.Services.RemoveAll(s => s.ObjectId == service.ObjectId);
            }

            foreach (var service in orderedServicesResponse.Services)
            {
                ServiceItem viewItem = null;

                // An existing provided service takes the place of the bare service definition, so
                // the row shows what was recorded (toggled state, time, quantity, status) and not
                // the template.
                var providedService = providedServices.Find(s => s.ServiceId == service.ObjectId);
                if (providedService != null)
                {
                    viewItem = ServiceItem.CreateServiceViewItem(providedService);
                }
                else
                {
                    viewItem = ServiceItem.CreateServiceViewItem(service);
                }

                orderedServiceViewItems.Add(viewItem);
            }

            return new ObservableCollection<ServiceItem>(orderedServiceViewItems.OrderBy(s => s.Item.SortOrder).ToList());
        }

        private async Task<ObservableCollection<ServiceItem>> LoadUnorderedServices()
        {
            var notOrderedServiceViewItems = new List<ServiceItem>();

            var providedServices = await ClientActivity.GetProvidedServices(core.TimeAndAttendance.Model, false);

            foreach (var service in core.TimeAndAttendance.CurrentWorkspace.AllServices)
            {
                ServiceItem viewItem = null;

                // Skips any service already listed in AllServices, OrderedServices or
                // PlannedServices, so a service shows in only one list. In All mode
                // AllServices already holds the ordered items when this runs, which keeps them
                // from being added twice.
                if (!AllServices.ToList().Exists(s => s.ServiceId == service.ObjectId) &&
                    !OrderedServices.ToList().Exists(s => s.ServiceId == service.ObjectId) &&
                    !PlannedServices.ToList().Exists(s => s.ServiceId == service.ObjectId))
                {
                    var providedService = providedServices.Find(s => s.ServiceId == service.ObjectId);

                    if (providedService != null)
                    {
                        viewItem = ServiceItem.CreateServiceViewItem(providedService);
                    }
                    else
                    {
                        viewItem = ServiceItem.CreateServiceViewItem(service);
                    }

                    notOrderedServiceViewItems.Add(viewItem);
                }
            }

            // Items already provided come first, then the rest by SortOrder. Each group keeps its
            // SortOrder among itself.
            return new ObservableCollection<ServiceItem>(notOrderedServiceViewItems.OrderByDescending(s => s.IsToggled)
                                                                                    .ThenBy(s => s.Item.SortOrder)
                                                                                    .ToList());
        }

        /// <summary>
        /// Builds the planned services for this activity, replacing each with its provided record
        /// when one exists, sorted by SortOrder.
        /// </summary>
        protected async Task LoadPlannedServices()
        {
            var plannedServiceViewItems = new ObservableCollection<ServiceItem>();

            var providedServices = await ClientActivity.GetProvidedServices(core.TimeAndAttendance.Model, false);
            var services = await ClientActivity.GetPlannedServices(core.TimeAndAttendance.Model, false);

            foreach (var service in services)
            {
                ServiceItem viewItem = null;

                var providedService = providedServices.Find(s => s.ServiceId == service.ObjectId);

                if (providedService != null)
                {
                    viewItem = ServiceItem.CreateServiceViewItem(providedService);
                }
                else
                {
                    viewItem = ServiceItem.CreateServiceViewItem(service);
                }

                plannedServiceViewItems.Add(viewItem);
            }

            PlannedServices = new ObservableCollection<ServiceItem>(plannedServiceViewItems.OrderBy(s => s.Item.SortOrder).ToList());
        }

        public async Task LockScreenLock()
        {
            try
            {
                var request = new ScreenLockRequest
                {
                    Token = coreToken,
                    Operation = ScreenLockRequest.ScreenLockRequestType.Lock
                };

                await core.ProcessRequest<ScreenLockRequest, ScreenLockResponse>(request);
            }
            catch (TellaRenException ex)
            {
                Logger.Error(DEBUG_TAG, $"RenritoException during enabling applock: {ex.Message}", ex);
                await navigation.ShowErrorAlert(ex);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception during enabling applock: {e.ToString()}", e);
                await navigation.ShowErrorAlert(e);
            }
        }

        /// <summary>
        /// The exception is kept and shown only after the progress indicator is hidden, so the
        /// alert is not covered by it. IsBusy is cleared on every path.
        /// </summary>
        private async Task ShowFuturePlannedClientActivities()
        {
            IsBusy = true;

            await navigation.ShowProgress(TextLoadingFromServer);

            Exception exception = null;
            try
            {
                var viewModel = new ViewFuturePlannedClientActivitiesViewModel(Client.ObjectId, navigation, core, coreToken);
                await viewModel.Init();

                var viewFuturePlannedClientActivitiesPage = new ViewFuturePlannedClientActivitiesPage(navigation, viewModel);
                await viewFuturePlannedClientActivitiesPage.InitializePage();

                await navigation.PushAsync(viewFuturePlannedClientActivitiesPage);
            }
            catch (TellaRenException ex)
            {
                Logger.Error(DEBUG_TAG, $"RenritoException when loading ViewFuturePlannedClientActivitiesPage. Exception: {ex}", ex);
                exception = ex;
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when loading ViewFuturePlannedClientActivitiesPage. Exception: {e}", e);
                exception = e;
            }
            finally
            {
                await navigation.HideProgress();

                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception, TextUnableToLoadFuturePlannedClientActivities);
                }

                IsBusy = false;
            }
        }

        public async Task DropDown_BeforeExpanding(object sender, EventArgs e)
        {
            // Unordered services load lazily, on the first expand only. Once loaded, a non-empty
            // list is not fetched again.
            if (!UnorderedServices.Any())
            {
                await navigation.ShowProgress();
                // The short delay gives the progress indicator time to appear before the load
                // starts.
                await Task.Delay(100);
                UnorderedServices = await LoadUnorderedServices();
                await navigation.HideProgress();
            }
        }

        /// <summary>
        /// As in ShowFuturePlannedClientActivities, an exception is shown only after the progress
        /// indicator is hidden, and IsBusy is cleared on every path.
        /// </summary>
        private async Task OnOpenNotes()
        {
            IsBusy = true;

            await navigation.ShowProgress();

            Exception exception = null;
            try
            {
                var viewModel = new ActivityCommentViewModel(clientActivity, true, navigation, core, coreToken);
                await viewModel.Init();

                var activityCommentPage = new ActivityCommentPage(navigation, viewModel);
                await activityCommentPage.InitializePage();
                await navigation.PushAsync(activityCommentPage);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when loading ActivityCommentPage. Exception: {e}", e);
                exception = e;
            }
            finally
            {
                await navigation.HideProgress();

                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// async void event handler: the busy flag drops a second toggle while the first request is
        /// pending. The value sent is the already-bound IsDoubleManned, not the event argument. If
        /// the request throws, the error is shown and IsBusy is reset.
        /// </summary>
        public async void OnDoubleManningToggle(object sender, ToggledEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            SetDoubleMannedRequest request = new SetDoubleMannedRequest
            {
                ClientActivityId = ClientActivity.ObjectId,
                IsDoubleManned = IsDoubleManned,
                Token = coreToken,
            };

            try
            {
                await core.ProcessRequest<SetDoubleMannedRequest, SetDoubleMannedResponse>(request);
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception when setting double manning: {ex.Message}", ex);
                await navigation.ShowErrorAlert(ex);
            }

            IsBusy = false;
        }

        private async Task OnOpenSpecifiedTimes()
        {
            IsBusy = true;

            await navigation.ShowProgress();

            Exception exception = null;
            try
            {
                var viewModel = new SpecifiedTimesViewModel(ClientActivity.ObjectId, true, navigation, core, coreToken);
                await viewModel.Init();

                var page = new SpecifiedTimesPage(navigation, viewModel);
                await page.InitializePage();

                await navigation.PushAsync(page);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when loading SpecifiedTimesPage. Exception: {e}", e);
                exception = e;
            }
            finally
            {
                await navigation.HideProgress();

                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                }

                IsBusy = false;
            }
        }

        private async Task OnOpenDocumentation()
        {
            IsBusy = true;

            try
            {
                DalviDex.AssistedLiving.Request.OpenValmedorDocumentationRequest request = new DalviDex.AssistedLiving.Request.OpenValmedorDocumentationRequest
                {
                    ClientExternalId = Client.ExternalId,
                    Token = coreToken
                };

                await core.ProcessRequest<DalviDex.AssistedLiving.Request.OpenValmedorDocumentationRequest, DalviDex.AssistedLiving.Response.OpenValmedorDocumentationResponse>(request);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"TellaRenException when clicking documentation button: {e.Message}", e);
                await navigation.ShowErrorAlert(e);
            }

            IsBusy = false;
        }

        public async void ServiceList_ItemServiceStatusPicked(object sender, ItemValueChangedEventArgs e)
        {
            ServiceItem viewItem = e.Item;

            if (viewItem.Item is ProvidedService service && sender is ServiceTemplate serviceTemplate)
            {
                var request = new UpdateProvidedServiceRequest
                {
                    ProvidedServiceId = service.ObjectId,
                    Status = (ServiceStatus)serviceTemplate.ServiceStatusPicker.SelectedIndex,
                    Token = coreToken
                };

                try
                {
                    var response = await core.ProcessRequest<UpdateProvidedServiceRequest, UpdateProvidedServiceResponse>(request);

                    viewItem.Item = response.UpdatedProvidedService;
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception when updating provided service: {ex.Message}", ex);
                    await navigation.ShowErrorAlert(ex);
                }
            }
        }

        public async void ServiceList_ItemTimePicked(object sender, ItemValueChangedEventArgs e)
        {
            ServiceItem viewItem = e.Item;

            if (viewItem.Item is ProvidedService service && sender is ServiceTemplate serviceTemplate)
            {
                var request = new UpdateProvidedServiceRequest
                {
                    ProvidedServiceId = service.ObjectId,
                    EstimatedTime = serviceTemplate.HoursPicker.SelectedIndex * 60 + serviceTemplate.MinutesPicker.SelectedIndex,
                    Token = coreToken
                };

                try
                {
                    var response = await core.ProcessRequest<UpdateProvidedServiceRequest, UpdateProvidedServiceResponse>(request);

                    viewItem.Item = response.UpdatedProvidedService;
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception when updating provided service: {ex.Message}", ex);
                    await navigation.ShowErrorAlert(ex);
                }
            }
        }

        public async void ServiceList_ItemQtyPicked(object sender, ItemValueChangedEventArgs e)
        {
            ServiceItem viewItem = e.Item;

            if (viewItem.Item is ProvidedService service && sender is ServiceTemplate serviceTemplate)
            {
                var request = new UpdateProvidedServiceRequest
                {
                    ProvidedServiceId = service.ObjectId,
                    Quantity = serviceTemplate.QuantityPicker.SelectedIndex,
                    Token = coreToken
                };

                try
                {
                    var response = await core.ProcessRequest<UpdateProvidedServiceRequest, UpdateProvidedServiceResponse>(request);

                    viewItem.Item = response.UpdatedProvidedService;
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception when updating provided service: {ex.Message}", ex);
                    await navigation.ShowErrorAlert(ex);
                }
            }
        }

        public async void GenericServiceList_ItemChecked(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is ServiceItem viewItem && sender is ServiceTemplate serviceTemplate)
            {
                // The switch stays disabled while the request runs, so a second tap can't send an
                // overlapping set or remove request for the same row. It is enabled again once the
                // request has returned or failed.
                serviceTemplate.ToggleSwitch.IsEnabled = false;

                try
                {
                    if (serviceTemplate.ToggleSwitch.IsToggled)
                    {
                        SetProvidedServiceRequest request = new SetProvidedServiceRequest
                        {
                            ServiceId = viewItem.Item.ObjectId,
                            Token = coreToken,
                            ClientActivityId = ClientActivity.ObjectId
                        };

                        // Outside All mode, a service that is neither planned nor ordered for
                        // this client is sent as an extra service. In All mode the flag is never
                        // set.
                        if (core.CoreInfo?.ServicesDisplayMode != ServicesDisplayMode.All)
                        {
                            var plannedServices = await ClientActivity.GetPlannedServices(core.TimeAndAttendance.Model, false);

                            var orderedServicesRequest = new GetOrderedServicesByClientIdRequest
                            {
                                Token = coreToken,
                                ClientId = Client.ObjectId
                            };

                            var orderedServicesResponse = await core.ProcessRequest<GetOrderedServicesByClientIdRequest, GetServicesResponse>(orderedServicesRequest);

                            if (plannedServices.Find(service => service.ObjectId == viewItem.Item.ObjectId) == null &&
                                orderedServicesResponse.Services.Find(service => service.ObjectId == viewItem.Item.ObjectId) == null)
                            {
                                request.IsExtraService = true;
                            }
                        }

                        var response = await core.ProcessRequest<SetProvidedServiceRequest, SetProvidedServiceResponse>(request);

                        viewItem.Item = response.CreatedProvidedService;
                    }
                    else
                    {
                        // Here viewItem.Item is the provided service created when the switch was
                        // turned on, so its ObjectId is the provided-service id, not the service id.
                        RemoveProvidedServiceRequest request = new RemoveProvidedServiceRequest
                        {
                            ProvidedServiceId = viewItem.Item.ObjectId,
                            Token = coreToken,
                            ClientActivityId = ClientActivity.ObjectId
                        };

                        // The service id is read before the request, while the item still refers to
                        // the provided service. After removal the row falls back to the plain
                        // workspace service with that id.
                        var serviceId = viewItem.ServiceId;

                        await core.ProcessRequest<RemoveProvidedServiceRequest, RemoveProvidedServiceResponse>(request);

                        // Find returns null if the workspace no longer holds the service, and the row
                        // is then left with no item.
                        viewItem.Item = core.TimeAndAttendance.CurrentWorkspace.AllServices.Find(service => service.ObjectId == serviceId);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception when setting or removing provided service: {ex.Message}", ex);
                    await navigation.ShowErrorAlert(ex);
                }

                serviceTemplate.ToggleSwitch.IsEnabled = true;
            }
        }

        /// <summary>
        /// The lock option is always offered. Subclasses may override this to add options.
        /// </summary>
        protected virtual void SetupPageOptions(ActionsheetPopupPage actionsheet)
        {
            {
                var lockAppOption = new ActionsheetSegment(TextAccountLockApp, LockScreenLock);
                lockAppOption.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditClientActivityPage.LockAppOption);
                actionsheet.AddSegment(lockAppOption);
            }
        }

        private async Task OpenPageOptions()
        {
            IsBusy = true;

            var actionsheet = new ActionsheetPopupPage(navigation, "", "", "");
            SetupPageOptions(actionsheet);

            await navigation.PushActionsheetAsync(actionsheet);

            IsBusy = false;
        }

        private async Task OpenClientInformation()
        {
            IsBusy = true;

            await navigation.ShowProgress();

            Exception exception = null;
            try
            {
                var lockViewModel = new LockViewModel(Client, navigation, core, coreToken);
                await lockViewModel.Init();

                var clientDetailViewModel = new ClientDetailViewModel(navigation, core, coreToken, Client, ClientDetailTab.ClientInformation)
                {
                    AllowStartClientActivity = false
                };
                await clientDetailViewModel.Init();

                var clientDetailPage = new ClientDetailPage(navigation, core, clientDetailViewModel, lockViewModel);
                await clientDetailPage.InitializePage();
                await navigation.PushAsync(clientDetailPage);
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when loading ClientDetailPage. Exception: {e}", e);
                exception = e;
            }
            finally
            {
                await navigation.HideProgress();

                if (exception != null)
                {
                    await navigation.ShowErrorAlert(exception);
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Every command's CanExecute depends on IsBusy, so each has to be re-queried whenever
        /// IsBusy changes, or the buttons keep their old enabled state.
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            OpenClientInformationCommand.ChangeCanExecute();
            OpenNotesCommand.ChangeCanExecute();
            OpenSpecifiedTimesCommand.ChangeCanExecute();
            OpenDocumentationCommand.ChangeCanExecute();
            ShowFuturePlannedClientActivitiesCommand.ChangeCanExecute();
            OpenPageOptionsCommand.ChangeCanExecute();
        }
    }
}
