/*
 * Backs a read-only view of a client activity that has already been performed. The constructor
 * formats the planned and performed time ranges and creates four commands, each disabled while
 * IsBusy is true. Init reports to the core that the client's information was displayed, then loads
 * the activity's notes and provided services, sorting the services by status into accepted, extra
 * and declined lists. Each command builds and initializes a view model and page before navigating
 * to it. The edit command swaps this page out of the navigation stack instead of pushing a new
 * page on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using TellaRen;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using QuabeLio.Pages.DigitalKey;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.DigitalKey;
using Xamarin.Forms;
using VelriVex.Enums;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedUI.Navigation;
using SharedUI.Pages;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    /// <summary>
    /// Uses navigation, core, coreToken, IsBusy, Title and SetProperty from HomeCareViewModel; core
    /// supplies the workspace model, the permissions and request processing.
    /// </summary>
    public class DoneClientActivityViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(DoneClientActivityViewModel);

        private string plannedClientActivityDescription = string.Empty;
        private string plannedClientActivityName = string.Empty;

        public DoneClientActivityViewModel(PerformedClientActivity clientActivity, Client client, INavigationService navigation,
            RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {
            ClientActivity = clientActivity;
            Client = client;
            Title = SharedResources.Resources.SharedResource.TextPerformedActivity;

            // Each command starts its async method through ForgetOrThrow instead of awaiting it;
            // the canExecute lambda reads IsBusy, so a command stays disabled while busy only
            // after ChangeCanExecute has been raised.
            OpenClientInformationCommand = new Command(() => OpenClientInformation().ForgetOrThrow(), () => !IsBusy);
            OpenNotesCommand = new Command(() => OpenNotes().ForgetOrThrow(), () => !IsBusy);
            OpenSpecifiedTimesCommand = new Command(() => OpenSpecifiedTimes().ForgetOrThrow(), () => !IsBusy);
            EditClientActivityCommand = new Command(() => OnEditClientActivity().ForgetOrThrow(), () => !IsBusy);

            // Times are converted to local time before formatting, so a planned start stored as
            // 06:30 UTC shows as 08:30 on a device at UTC+2. A missing value becomes an empty
            // string instead of throwing.
            var plannedStartTimeText = ClientActivity.PlannedStartTime.HasValue && ClientActivity.PlannedStartTime is not null
                ? ClientActivity.PlannedStartTime.Value.ToLocalTime().ToString("HH:mm")
                : string.Empty;
            var plannedEndTimeText = ClientActivity.PlannedEndTime.HasValue && ClientActivity.PlannedEndTime is not null
                ? ClientActivity.PlannedEndTime.Value.ToLocalTime().ToString("HH:mm")
                : string.Empty;
            // The hyphen is always present: with only a planned start of 08:00 the text is
            // "08:00-", and with neither time it is just "-".
            PlannedTimeText = $"{plannedStartTimeText}-{plannedEndTimeText}";

            // An edited time takes precedence over the recorded one. With StartTime 08:02 and
            // EditedStartTime 08:00 the view shows 08:00. Start and end are chosen independently,
            // so an edited start can be paired with a recorded end.
            var performedStartTime = string.Empty;
            var performedEndTime = string.Empty;
            if (ClientActivity.EditedStartTime.HasValue)
            {
                performedStartTime = ClientActivity.EditedStartTime.Value.ToLocalTime().ToString("HH:mm");
            }
            else if (ClientActivity.StartTime.HasValue)
            {
                performedStartTime = ClientActivity.StartTime.Value.ToLocalTime().ToString("HH:mm");
            }

            if (ClientActivity.EditedEndTime.HasValue)
            {
                performedEndTime = ClientActivity.EditedEndTime.Value.ToLocalTime().ToString("HH:mm");
            }
            else if (ClientActivity.EndTime.HasValue)
            {
                performedEndTime = ClientActivity.EndTime.Value.ToLocalTime().ToString("HH:mm");
            }
            PerformedTimeText = $"{performedStartTime}-{performedEndTime}";

            // Assigned through the properties, not the backing fields, so the matching Show flags
            // get change notifications.
            PlannedClientActivityName = ClientActivity.Name;
            PlannedClientActivityDescription = ClientActivity.Description;


            // The collections start empty and are filled only by Init. Until then the Show flags
            // that read them return false.
            Notes = new ActivityNoteCollection();
            ProvidedServices = new ProvidedServiceCollection();
            AcceptedProvidedServices = new List<ServiceItem>();
            ExtraProvidedServices = new List<ServiceItem>();
            DeclinedProvidedServices = new List<ServiceItem>();
        }

        public Command EditClientActivityCommand { get; }
        public Command OpenClientInformationCommand { get; }
        public Command OpenNotesCommand { get; }
        public Command OpenSpecifiedTimesCommand { get; }
        public Client Client { get; }
        public ActivityNoteCollection Notes { get; private set; }
        public PerformedClientActivity ClientActivity { get; }
        public ProvidedServiceCollection ProvidedServices { get; }
        public List<ServiceItem> AcceptedProvidedServices { get; }
        public List<ServiceItem> ExtraProvidedServices { get; }
        public List<ServiceItem> DeclinedProvidedServices { get; }

        public string PlannedClientActivityDescription
        {
            get => plannedClientActivityDescription;
            set
            {
                // SetProperty returns true only when the value actually changed, so the dependent
                // Show flag is notified only on a real change.
                if (SetProperty(ref plannedClientActivityDescription, value))
                {
                    OnPropertyChanged(nameof(ShowPlannedClientActivityDescription));
                }
            }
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

        public bool IsPrePlanned => ClientActivity.IsPrePlanned;
        public bool IsDoubleManned => ClientActivity.IsDoubleManned;
        /// <summary>
        /// Both permissions are read from core on every get, so they reflect the current
        /// authorization rather than a value cached at construction.
        /// </summary>
        public bool AllowCreateClientActivityNotes => core.TimeAndAttendance.Authorization.Permissions.AllowCreateClientActivityNotes;
        public bool AllowEditEndedClientActivity => core.TimeAndAttendance.Authorization.Permissions.AllowEditEndedClientActivity;
        public bool ShowClientSocialSecurityNumber => !string.IsNullOrEmpty(ClientSocialSecurityNumber);
        public bool ShowClientNumber => !string.IsNullOrEmpty(ClientNumber);
        public bool ShowPlannedClientActivityName => !string.IsNullOrEmpty(PlannedClientActivityName);
        public bool ShowProvidedServices => ProvidedServices.Any();
        public bool ShowAcceptedProvidedServices => AcceptedProvidedServices.Any();
        public bool ShowExtraProvidedServices => ExtraProvidedServices.Any();
        public bool ShowDeclinedProvidedServices => DeclinedProvidedServices.Any();
        public bool ShowPlannedClientActivityDescription => !string.IsNullOrEmpty(PlannedClientActivityDescription);
        public bool ShowValidationFailureMessage => !string.IsNullOrEmpty(ClientActivity.ValidationFailureMessage);
        public bool ShowNotes => Notes.Any();
        /// <summary>
        /// True when the current workspace defines at least one specified-times category.
        /// </summary>
        public bool HasSpecifiedTimes => core.TimeAndAttendance.CurrentWorkspace.AllSpecifiedTimesCategories.Count > 0;
        public string ClientFullName => Client.Fullname;
        public string ClientSocialSecurityNumber => Client.NationalIdNumber;
        public string ClientNumber => Client.ClientNumber;

        public string PlannedTimeText { get; }

        public string PerformedTimeText { get; }

        /// <summary>
        /// Runs in a fixed order: base initialization, a log entry, then the display request
        /// carrying the token, client id and page name. Notes and provided services are loaded
        /// after that request completes.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();
            Logger.Info(DEBUG_TAG, $"Initializing ViewModel", nameof(Init));
            await core.ProcessRequest<ClientInformationDisplayedRequest, ClientInformationDisplayedResponse>(new ClientInformationDisplayedRequest
            {
                Token = coreToken,
                ClientId = Client.ObjectId,
                Page = nameof(DoneClientActivityPage)
            });

            var activityNotes = await ClientActivity.GetNotes(core.TimeAndAttendance.Model, false);
            // The collection is cleared before AddRange, so running Init again replaces the notes
            // instead of duplicating them.
            Notes.Clear();
            Notes.AddRange(activityNotes);

            var services = await LoadProvidedServices();
            ProvidedServices.Clear();
            ProvidedServices.AddRange(services);
        }

        /// <summary>
        /// Clears the three status lists first so a repeated load does not duplicate entries. It
        /// then fetches the services with doRefresh false and puts each one into at most one list
        /// by its status. The full fetched collection is returned, including any service whose
        /// status matches none of the three, and Init copies it into ProvidedServices.
        /// </summary>
        private async Task<ProvidedServiceCollection> LoadProvidedServices()
        {
            AcceptedProvidedServices.Clear();
            ExtraProvidedServices.Clear();
            DeclinedProvidedServices.Clear();

            var providedServices = await ClientActivity.GetProvidedServices(core.TimeAndAttendance.Model, doRefresh: false);
            foreach (var providedService in providedServices)
            {
                // Items are created with allowEdit false, matching the read-only nature of this
                // view.
                if (providedService.Status == ServiceStatus.Accepted)
                    AcceptedProvidedServices.Add(ServiceItem.CreateServiceViewItem(providedService, allowEdit: false));
                else if (providedService.Status == ServiceStatus.Extra)
                    ExtraProvidedServices.Add(ServiceItem.CreateServiceViewItem(providedService, allowEdit: false));
                else if (providedService.Status == ServiceStatus.Declined)
                    DeclinedProvidedServices.Add(ServiceItem.CreateServiceViewItem(providedService, allowEdit: false));
            }

            return providedServices;
        }

        /// <summary>
        /// Re-evaluates CanExecute on the client-information and edit commands so their bound
        /// controls follow IsBusy.
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            OpenClientInformationCommand.ChangeCanExecute();
            EditClientActivityCommand.ChangeCanExecute();
        }

        /// <summary>
        /// The lock view model and the client detail view model, opened on the client information
        /// tab, are both initialized before the page that takes them is built. A failure at any
        /// step shows an error alert, and finally resets IsBusy whether or not navigation
        /// succeeded.
        /// </summary>
        private async Task OpenClientInformation()
        {
            try
            {
                IsBusy = true;

                var lockViewModel = new LockViewModel(Client, navigation, core, coreToken);
                await lockViewModel.Init();
                var viewModel = new ClientDetailViewModel(navigation, core, coreToken, Client, ClientDetailTab.ClientInformation);
                await viewModel.Init();

                var page = new ClientDetailPage(navigation, core, viewModel, lockViewModel);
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

        /// <summary>
        /// Shows a progress indicator, then opens the activity's notes with allowEdit false. The
        /// indicator is hidden and IsBusy cleared only after the page has been pushed.
        /// </summary>
        private async Task OpenNotes()
        {
            IsBusy = true;
            await navigation.ShowProgress(string.Empty, showCancel: false, caller: nameof(OpenNotes));
            var viewModel = new ActivityCommentViewModel(ClientActivity, allowEdit: false, navigation, core, coreToken);
            await viewModel.Init();
            var page = new ActivityCommentPage(navigation, viewModel);
            await page.InitializePage();
            await navigation.PushAsync(page);
            await navigation.HideProgress(caller: nameof(OpenNotes));
            IsBusy = false;
        }

        /// <summary>
        /// Follows the same sequence as OpenNotes, but the specified-times view model is keyed by
        /// the activity's ObjectId and opened read-only.
        /// </summary>
        private async Task OpenSpecifiedTimes()
        {
            IsBusy = true;
            await navigation.ShowProgress(string.Empty, showCancel: false, caller: nameof(OpenSpecifiedTimes));
            var viewModel = new SpecifiedTimesViewModel(ClientActivity.ObjectId, allowEdit: false, navigation, core, coreToken);
            await viewModel.Init();
            var page = new SpecifiedTimesPage(navigation, viewModel);
            await page.InitializePage();
            await navigation.PushAsync(page);
            await navigation.HideProgress(caller: nameof(OpenSpecifiedTimes));
            IsBusy = false;
        }


        /// <summary>
        /// Builds an edit view model and page for the same activity before touching the navigation
        /// stack, so an initialization failure leaves this page in place and shows an error alert.
        /// </summary>
        private async Task OnEditClientActivity()
        {
            Logger.Info(DEBUG_TAG, "User selected Edit a Done ClientActivity", nameof(OnEditClientActivity));
            try
            {
                IsBusy = true;
                await navigation.ShowProgress(string.Empty, showCancel: false, caller: nameof(OnEditClientActivity));
                var viewModel = new EditClientActivityViewModel(ClientActivity, navigation, core, coreToken);
                await viewModel.Init();

                var page = new EditClientActivityPage(navigation, viewModel);
                await page.InitializePage();

                // Replace DoneClientActivityPage
                if (navigation.NavigationStack.LastOrDefault(stackPage => stackPage is DoneClientActivityPage) is AbstractRenritoPage donePage)
                {
                    // Replaces the most recent DoneClientActivityPage, so navigating back from the
                    // edit page skips the read-only view. If the stack holds no such page, nothing
                    // is navigated and only the progress indicator is hidden.
                    await navigation.ReplacePage(page, donePage);
                }

                await navigation.HideProgress(caller: nameof(OnEditClientActivity));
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
    }
}
