using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.Controls.InformationSegments;
using SharedUI.Navigation;
using SharedUI.Popup;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Request;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using TellaRen;

namespace QuabeLio.Viewmodels.Communication
{
    /// <summary>
    /// Lists the colleagues of the organization, online ones first, each group under its header.
    /// The list is filled page by page from the communication manager's online and offline
    /// collections and rebuilt whenever they are refreshed or the search text changes.
    /// </summary>
    public class ConversationsViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(ConversationsViewModel);
        private const int numberOfResourcesToLoad = 20;

        private readonly List<ResourceOnlineStatus> filteredColleagues = new List<ResourceOnlineStatus>();
        private int loadedColleagues;
        private bool isRefreshing;
        private bool showRefreshStatusText;
        private string refreshStatusText = string.Empty;

        public ConversationsViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            // Same rule as the administration messages: no refresh while one runs or other work
            // is in progress.
            RefreshCommand = new Command(() => RefreshOnlineResources().ForgetOrThrow(), () => !isRefreshing && !IsBusy);
            LoadMoreResourcesCommand = new Command(LoadMoreResources);
            MakePhoneCallCommand = new Command((parameter) => MakePhoneCall(parameter).ForgetOrThrow(), (parameter) => !IsBusy);

            OnlineColleagues = new GroupedResourceOnlineStatus();
        }

        public Command RefreshCommand { get; }

        public Command LoadMoreResourcesCommand { get; }

        public Command MakePhoneCallCommand { get; }

        /// <summary>
        /// Header items (OnlineStatus) and colleagues (ResourceOnlineStatus), kept in order by the
        /// collection's comparer: online header, online colleagues, offline header, offline ones.
        /// </summary>
        public GroupedResourceOnlineStatus OnlineColleagues { get; }

        /// <summary>
        /// Written by the search bar; matched case-insensitively against the colleague's name.
        /// </summary>
        public string Filter { get; set; } = string.Empty;

        /// <summary>
        /// A refresh request within this time of the last one is refused by the core.
        /// </summary>
        public TimeSpan RefreshDelay { get; set; } = new TimeSpan(0, 0, 15);

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                SetProperty(ref isRefreshing, value);
                RefreshCommand.ChangeCanExecute();
            }
        }

        public string RefreshStatusText
        {
            get => refreshStatusText;
            set => SetProperty(ref refreshStatusText, value);
        }

        public bool ShowRefreshStatusText
        {
            get => showRefreshStatusText;
            set => SetProperty(ref showRefreshStatusText, value);
        }

        public override async Task Init()
        {
            await base.Init();

            if (core.CommunicationManager != null)
            {
                core.CommunicationManager.ResourceOnlineStatusRefreshed += CommunicationManager_ResourceOnlineStatusRefreshed;

                // The lists are first filled from what is stored, so the page has content before
                // the first refresh from the backend.
                try
                {
                    await core.ProcessRequest(new RefreshOnlineResourcesRequest { RefreshFromBackend = false, MinTimeSinceLastRefreshRequest = TimeSpan.Zero, Token = coreToken });
                }
                catch (Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"Exception when loading stored colleagues: {e}", e);
                }
            }

            BuildColleagueList();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (core.CommunicationManager != null)
            {
                core.CommunicationManager.ResourceOnlineStatusRefreshed -= CommunicationManager_ResourceOnlineStatusRefreshed;
            }
        }

        protected async override Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            RefreshCommand.ChangeCanExecute();
            MakePhoneCallCommand.ChangeCanExecute();
        }

        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter = e.NewTextValue ?? string.Empty;
            BuildColleagueList();
        }

        private void CommunicationManager_ResourceOnlineStatusRefreshed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(BuildColleagueList);
        }

        /// <summary>
        /// Both flags are cleared in finally. A refresh that cannot reach the server shows the
        /// status strip; one refused for being too soon after the last leaves it as it was.
        /// </summary>
        private async Task RefreshOnlineResources()
        {
            IsRefreshing = true;
            IsBusy = true;

            try
            {
                var request = new RefreshOnlineResourcesRequest { MinTimeSinceLastRefreshRequest = RefreshDelay, Token = coreToken };
                await core.ProcessRequest(request);
                ShowRefreshStatusText = false;
            }
            catch (SharedCoreException e) when (e.GetEnumErrorCode() == SharedCoreErrorCode.RequestFrequencyToLow)
            {
                Logger.Debug(DEBUG_TAG, "Colleagues were refreshed recently, skipping refresh");
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when refreshing colleagues: {e}", e);
                RefreshStatusText = SharedResource.TextServerIsNotAvailable;
                ShowRefreshStatusText = true;
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Starts the list again from the first page of the colleagues matching Filter.
        /// </summary>
        private void BuildColleagueList()
        {
            filteredColleagues.Clear();
            loadedColleagues = 0;
            OnlineColleagues.Clear();

            if (core.CommunicationManager == null)
            {
                return;
            }

            var online = core.CommunicationManager.OnlineResources.Where(MatchesFilter).ToList();
            var offline = core.CommunicationManager.OfflineResources.Where(MatchesFilter).ToList();

            // A group header is shown only for a group that has colleagues.
            var headers = new List<OnlineStatus>();
            if (online.Any())
            {
                headers.Add(new OnlineStatus { IsOnline = true });
            }
            if (offline.Any())
            {
                headers.Add(new OnlineStatus { IsOnline = false });
            }
            OnlineColleagues.AddRange(headers);

            filteredColleagues.AddRange(online.OrderBy(x => x, new DalviDex.AssistedLiving.Communication.Model.Comparers.ResourceNameComparer()));
            filteredColleagues.AddRange(offline.OrderBy(x => x, new DalviDex.AssistedLiving.Communication.Model.Comparers.ResourceNameComparer()));

            LoadMoreResources();
        }

        private bool MatchesFilter(ResourceOnlineStatus status)
        {
            return string.IsNullOrEmpty(Filter) || (status.Resource?.Fullname ?? string.Empty).ToLower().Contains(Filter.ToLower());
        }

        /// <summary>
        /// Adds the next page of the filtered colleagues; does nothing once all are shown.
        /// </summary>
        private void LoadMoreResources()
        {
            if (loadedColleagues >= filteredColleagues.Count)
            {
                return;
            }

            var nextColleagues = filteredColleagues.Skip(loadedColleagues).Take(numberOfResourcesToLoad).ToList();
            loadedColleagues += nextColleagues.Count;
            OnlineColleagues.AddRange(nextColleagues);
        }

        /// <summary>
        /// The parameter is the colleague's online devices; one is dialled at once, several are
        /// offered by device name.
        /// </summary>
        private async Task MakePhoneCall(object parameter)
        {
            if (parameter is OnlineDeviceCollection onlineDevices)
            {
                var devices = onlineDevices.Where(d => !string.IsNullOrWhiteSpace(d.Phonenumber)).ToList();
                if (devices.Count == 1)
                {
                    await CallDevice(devices[0]);
                }
                else if (devices.Count > 1)
                {
                    var actionsheet = new ActionsheetPopupPage(navigation, SharedResource.TextClientPhone);
                    foreach (var device in devices)
                    {
                        actionsheet.AddSegment(new ActionsheetSegment(device.Name, () => CallDevice(device), navigation));
                    }

                    await navigation.PushActionsheetAsync(actionsheet);
                }
            }
        }

        private async Task CallDevice(OnlineDevice device)
        {
            try
            {
                await core.ProcessRequest(new StartClientPhoneDialerRequest { ClientPhoneNumber = new ClientPhoneNumber { Number = device.Phonenumber }, Token = coreToken });
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"User failed to initiate phone call to colleague. Exception: {e}", e);
                await navigation.ShowErrorAlert(e);
            }
        }
    }
}
