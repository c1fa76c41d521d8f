/*
 * Shows two client lists for the digital-key area: a paged list of all clients, filtered by name
 * on the device, and a list of recently visited clients filtered on the server. Init subscribes to
 * cache, message and lock-battery events and does the first loads, and Dispose removes the same
 * subscriptions and stops the search timers. All clients are fetched into availableClients and
 * then added to Clients in pages of fifteen, with CurrentClientOffset tracking how far paging has
 * reached. Keystrokes in either search bar restart a one-shot timer, and its tick reloads the
 * matching list on the main thread. The shared IsBusy flag makes the load-more command and the
 * latest-clients load skip while another load runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Response;
using TellaRen;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Model;
using QuabeLio.Pages.DigitalKey;
using VelriVex.Enums;
using VelriVex.CustomControls;
using VelriVex.CustomControls.Repeaters.ClientsRepeater;
using SharedCore;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedUI;
using SharedUI.Navigation;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using QuabeLio.Viewmodels.Common;

namespace QuabeLio.Viewmodels.DigitalKey
{
    public class ClientsViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = nameof(ClientsViewModel);
        /// <summary>
        /// Page size for LoadClientsToDisplay: each call adds at most this many filtered clients to
        /// Clients.
        /// </summary>
        private const int numberOfClientsToLoad = 15;
        /// <summary>
        /// Full client set from the last successful core reload, which paging and name filtering
        /// work over locally. Each successful reload replaces it instead of merging into it.
        /// </summary>
        private ClientCollection availableClients = new ClientCollection();
        private readonly System.Timers.Timer searchAllClientsTimer;
        private readonly System.Timers.Timer searchLatestClientsTimer;
        /// <summary>
        /// Allows one holder at a time, and only OnLoadClientsCommand takes it.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim LoadingClientsMutex;
        /// <summary>
        /// Counts the filtered clients already added to Clients, so it is the index where the next
        /// page starts.
        /// </summary>
        private int currentClientOffset;
        private int selectedSegmentIndex;

        public Command LoadClientsCommand { get; }

        public Command OpenClientDetailPageCommand { get; }

        public ConcurrentObservableList<ClientItem> Clients { get; } = new ConcurrentObservableList<ClientItem>();

        public ConcurrentObservableList<ClientItem> LatestClients { get; } = new ConcurrentObservableList<ClientItem>();

        public ConcurrentObservableList<RenritoMixedListItem> SearchClients { get; } = new ConcurrentObservableList<RenritoMixedListItem>();

        public string ClientsFilter { get; set; }

        public string LatestsClientsFilter { get; set; }

        public int CurrentClientOffset
        {
            // Clamped to the unfiltered count. With 20 available clients, a stored offset of 30
            // reads as 20, and Skip then yields nothing.
            get => currentClientOffset >= availableClients.Count ? availableClients.Count : currentClientOffset;
            set => currentClientOffset = value;
        }

        public int SelectedSegmentIndex
        {
            get => selectedSegmentIndex;
            set => SetProperty(ref selectedSegmentIndex, value);
        }

        #region Constructors

        public ClientsViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            // The filters start empty so the first load matches every client.
            ClientsFilter = string.Empty;
            LatestsClientsFilter = string.Empty;

            LoadingClientsMutex = new System.Threading.SemaphoreSlim(1, 1);

            LoadClientsCommand = new Command(OnLoadClientsCommand);
            // The async open is started without being awaited, so the command's synchronous
            // handler returns at once.
            OpenClientDetailPageCommand = new Command((parameter) => OpenClientDetailPage(parameter).ForgetOrThrow());

            // Each timer fires once, a moment after the last keystroke restarted it.
            searchAllClientsTimer = new System.Timers.Timer(1500) { AutoReset = false };
            searchAllClientsTimer.Elapsed += SearchAllClientsTimer_TimerTick;
            searchLatestClientsTimer = new System.Timers.Timer(1500) { AutoReset = false };
            searchLatestClientsTimer.Elapsed += SearchLatestClientsTimer_TimerTick;
        }

        #endregion


        public override async Task Init()
        {
            await base.Init();

            // Dispose removes these four subscriptions, so any new one added here needs its
            // matching removal there.
            core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted += Cache_OnCacheSynchronizeCompleted;
            this.core.ActiveWorkspace.ClientMessageUpdated += this.ActiveWorkspace_ClientMessageUpdated;
            this.core.ActiveWorkspace.ClientMessageRemoved += this.ActiveWorkspace_ClientMessageRemoved;
            this.core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged += ActiveWorkspace_LockBatteryStatusChanged;

            // Initial load
            await this.SegmentControl_SelectedSegmentChanged(this, this.SelectedSegmentIndex);

            // Loads from core because availableClients stays empty until this reload succeeds.
            await this.LoadClientsToDisplay(reloadClientsFromCore: true, refreshList: true);
            // Loads the latest list with no filter. It runs after LoadClientsToDisplay has cleared
            // IsBusy in its finally, so the IsBusy guard in LoadLatestClientsDisplay does not skip
            // it.
            await this.LoadLatestClientsDisplay(string.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                core.AssistedLivingManager.Cache.OnCacheSynchronizeCompleted -= Cache_OnCacheSynchronizeCompleted;
                this.core.ActiveWorkspace.ClientMessageUpdated -= this.ActiveWorkspace_ClientMessageUpdated;
                this.core.ActiveWorkspace.ClientMessageRemoved -= this.ActiveWorkspace_ClientMessageRemoved;
                this.core.DigitalKeyManager.CurrentWorkspace.LockBatteryStatusChanged -= ActiveWorkspace_LockBatteryStatusChanged;

                // The timers are stopped before their handlers are detached, so a pending search
                // does not start after disposal.
                this.searchAllClientsTimer.Stop();
                this.searchAllClientsTimer.Elapsed -= this.SearchAllClientsTimer_TimerTick;
                this.searchLatestClientsTimer.Stop();
                this.searchLatestClientsTimer.Elapsed -= this.SearchLatestClientsTimer_TimerTick;
            }
        }

        public async Task SegmentControl_SelectedSegmentChanged(
            object sender,
            int tab)
        {
            // If clients tab is shown, refresh client list as client status may have changed.
            if (tab == 1)
            {
                await this.navigation.ShowProgress();
                await this.LoadLatestClientsDisplay(string.Empty);
                await this.navigation.HideProgress();
            }
        }

        public void AllSearchBar_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            // Enabled stays true from Start until the one-shot Elapsed fires, so it marks a search
            // that is still waiting to run.
            if (!this.searchAllClientsTimer.Enabled)
            {
                Logger.Debug("ClientsPage", "Starting search timer");
                this.searchAllClientsTimer.Start();
            }
            else
            {
                Logger.Debug("ClientsPage", "Client search update, reseting timer.");
                // Stop then Start restarts the full 1.5 s wait. Typing four letters with under 1.5
                // s between keys gives one search, 1.5 s after the last letter.
                this.searchAllClientsTimer.Stop();
                this.searchAllClientsTimer.Start();
            }
        }

        public void LatestSearchBar_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            // Uses the same debounce as the all-clients search but with its own timer, so typing
            // in one search bar does not delay the other.
            if (!this.searchLatestClientsTimer.Enabled)
            {
                Logger.Debug("ClientsPage", "Starting search timer");
                this.searchLatestClientsTimer.Start();
            }
            else
            {
                Logger.Debug("ClientsPage", "Client search update, reseting timer.");
                this.searchLatestClientsTimer.Stop();
                this.searchLatestClientsTimer.Start();
            }
        }

        #region eventhandlers
        // When the cache was synchronized, reload clients to update status.
        private async Task Cache_OnCacheSynchronizeCompleted()
        {
            Logger.Info(DEBUG_TAG, "Detected Cache update, reloading page...");

            try
            {
                await SharedUI.SharedAppUI.TestGurka();
                
                // reloadClientsFromCore fetches the updated client set and refreshList restarts
                // paging at offset zero, so earlier pages are dropped and only the first page is
                // rebuilt.
                await this.LoadClientsToDisplay(reloadClientsFromCore: true, refreshList: true);
                // Passes the current latest-clients filter, so an active search stays applied
                // after the reload.
                await this.LoadLatestClientsDisplay(this.LatestsClientsFilter);
            }
            catch (Exception e)
            {
                Logger.Error("ClientsPage", $"Hidden Crash when updating Client-list after cache update. Ex: {e.Message}", e);
            }
            finally
            {
                Logger.Info(DEBUG_TAG, "...reloading due to cache update completed.");
            }
        }

        private async void ActiveWorkspace_LockBatteryStatusChanged(object sender, LockBatteryStatusChangedEventArgs e)
        {
            // This is an async void event handler, so failures are caught and logged here because
            // no caller awaits it.
            try
            {
                var req = new GetClientsWithRelationToLockRequest
                {
                    LockId = e.UpdatedLock.ObjectId,
                    Token = this.coreToken,
                };
                req.SetExecutingCore(this.core);

                var response = await req.Process();
                // IDs of the clients related to the changed lock. Only displayed clients whose ID
                // is in this array refresh their battery state, one after another.
                var clientIds = response.Clients.Select(x => x.ObjectId).ToArray();

                // Only Clients is checked, so items in LatestClients are not refreshed here.
                foreach (var client in this.Clients)
                {
                    if (clientIds.Contains(client.Item.ObjectId))
                    {
                        await client.RefreshLockBatteryStatus();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Unhandled exception when updating lock battery status. Ex: {ex}", ex);
            }
        }

        /// <summary>
        /// Each displayed client's cached messages are searched for the removed id, since storage
        /// no longer holds it. The list is enumerated across awaits, so it can change while
        /// this loop runs.
        /// </summary>
        private async void ActiveWorkspace_ClientMessageRemoved(object sender, string removedMessageId)
        {
            try
            {
                foreach (var client in this.Clients)
                {
                    // With doRefresh false, the messages already held for the client are read. A
                    // refresh happens only for a client where the removed ID is found.
                    var messages = await client.Item.GetClientMessages(
                        modelManager: this.core.AssistedLivingManager.Model,
                        doRefresh: false);

                    if (messages.Any(m => m.ObjectId == removedMessageId))
                    {
                        await client.RefreshMessages();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Unhandled exception when updating client messages after a removal. Ex: {ex}", ex);
            }
        }

        private async void ActiveWorkspace_ClientMessageUpdated(object sender, ClientMessage updatedMessage)
        {
            // Takes the first displayed client whose ID matches the message's ClientId. A client
            // that is not on a loaded page gets no refresh.
            var client = this.Clients.FirstOrDefault(x => x.Item.ObjectId == updatedMessage.ClientId);
            if (client != null)
            {
                // The handler is async void, so a refresh failure is caught and logged here.
                try
                {
                    await client.RefreshMessages();
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Unhandled exception when updating client messages. Ex: {ex}", ex);
                }
            }
        }

        private void SearchAllClientsTimer_TimerTick(object sender, EventArgs e)
        {
            // Elapsed is raised off the UI thread, so the load is posted to run on the main
            // thread.
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    Logger.Debug("ClientsPage", "Timer ticked updating UI-AllClientList");
                    await Task.Delay(10);
                    try
                    {
                        // refreshList clears Clients and restarts at offset zero with the current
                        // ClientsFilter, without fetching from core again.
                        await this.LoadClientsToDisplay(refreshList: true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(DEBUG_TAG, $"Unhandled exception when searching all clients. Ex: {ex}", ex);
                    }
                });
        }

        private void SearchLatestClientsTimer_TimerTick(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    Logger.Debug("ClientsPage", "Timer ticked updating UI-LatestClientList");
                    await Task.Delay(10);
                    
                    try
                    {
                        // Reads LatestsClientsFilter at tick time, so the server query uses the
                        // text that is present when the wait ends.
                        await this.LoadLatestClientsDisplay(this.LatestsClientsFilter);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(DEBUG_TAG, $"Unhandled exception when searching latest clients. Ex: {ex}", ex);
                    }
                });
        }
        #endregion


        #region Methods

        private async Task OpenClientDetailPage(object parameter)
        {
            // While IsBusy is set, OnLoadClientsCommand and LoadLatestClientsDisplay skip, until
            // the page has opened or failed.
            IsBusy = true;

            // A ClientItem is unwrapped to its Client, so both kinds of parameter reach the same
            // case. Any other type matches no case and only toggles IsBusy.
            if (parameter is ClientItem item)
            {
                parameter = item.Item;
            }

            switch (parameter)
            {
                case Client client:
                    await this.navigation.ShowProgress();
                    try
                    {
                        // Both view models are initialized before the page is built, so the detail
                        // page opens with its data loaded. If any step throws, the error is shown
                        // and the finally hides the progress overlay.
                        LockViewModel lockViewModel = new(client, this.navigation, this.core, this.coreToken);
                        await lockViewModel.Init();

                        // Opens the detail view on the client information tab.
                        ClientDetailViewModel clietDetailViewModel = new(this.navigation, this.core, this.coreToken, client, ClientDetailTab.ClientInformation);
                        await clietDetailViewModel.Init();

                        var page = new ClientDetailPage(this.navigation, this.core, clietDetailViewModel, lockViewModel);
                        await page.InitializePage();

                        // Navigate to detail page
                        await this.navigation.PushAsync(page);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(DEBUG_TAG, $"Exception when opening the client detail page: {e}", e);
                        await this.navigation.ShowErrorAlert(e);
                    }
                    finally
                    {
                        await this.navigation.HideProgress();
                    }
                    break;
            }

            IsBusy = false;
        }
        #endregion

        #region Threads

        private void OnLoadClientsCommand()
        {
            // Skips while any load or page opening is running. The request is dropped, not queued.
            if (IsBusy)
            {
                Logger.Debug(DEBUG_TAG, "Wont load additional Client since loading is ongoing.");
                return;
            }

            // The semaphore serializes background page loads so two loads never read and advance
            // the same offset together. It is released in a finally, also when the load throws.
            Task.Run(async () =>
            {
                await this.LoadingClientsMutex.WaitAsync();
                try
                {
                    await this.LoadClientsToDisplay();
                }
                finally
                {
                    this.LoadingClientsMutex.Release();
                }
            }).ForgetOrThrow();
        }

        private async Task LoadClientsToDisplay(bool reloadClientsFromCore = false, bool refreshList = false)
        {
            // Load-more calls stop once Clients holds as many items as the unfiltered set. Either
            // flag bypasses this check.
            if (!reloadClientsFromCore && !refreshList && this.Clients.Count >= this.availableClients.Count)
            {
                return;
            }

            IsBusy = true;

            try
            {
                Logger.Info(DEBUG_TAG, "Loading Clients to List");

                if (refreshList)
                {
                    // The offset is reset together with the cleared list, so the next Skip starts
                    // at the first filtered client.
                    this.CurrentClientOffset = 0;
                    this.Clients.Clear();
                }

                if (reloadClientsFromCore)
                {
                    // A failed reload is logged and the previous availableClients is kept, so the
                    // list is rebuilt from the older set.
                    try
                    {
                        Logger.Info(DEBUG_TAG, "Loading all clients from Core");
                        var request = new GetClientsRequest
                        {
                            Token = this.coreToken
                        };

                        var response = await this.core.ProcessRequest<GetClientsRequest, GetClientsResponse>(request);
                        this.availableClients = response.Clients;

                        Logger.Info(DEBUG_TAG, "Loading clients from Core completed");
                    }
                    catch (Exception e)
                    {
                        Logger.Error(DEBUG_TAG, $"TellaRenException when loading clients: {e}", e);
                    }
                }

                Logger.Debug(
                    DEBUG_TAG,
                    $"Selecting clients using Offest: {this.CurrentClientOffset}  ClientsToLoad: {numberOfClientsToLoad}");
                // availableClients is only filled by a successful core reload; if the first reload
                // fails it stays empty and no clients are listed.
                var filteredClients = this.availableClients.FindAll(
                    client =>
                    {
                        // Both sides are lower-cased, so the match ignores case, and an empty
                        // filter matches every name.
                        return client.Fullname.ToLower().Contains(this.ClientsFilter.ToLower());
                    });
                // With 40 matching clients and offset 0, this takes items 0 to 14 and the offset
                // becomes 15. The next calls move it to 30, and then to 40 after taking the last
                // 10.
                var filteredSubset = filteredClients.Skip(this.CurrentClientOffset).Take(numberOfClientsToLoad);
                // The offset moves forward by the real page size, which is below 15 on the last
                // page and 0 past the end.
                this.CurrentClientOffset += filteredSubset.Count();

                List<ClientItem> clientItems = new();
                foreach (var filteredClient in filteredSubset)
                {
                    // Items are created one after another and then added with a single AddRange,
                    // so the list grows by a whole page at once.
                    clientItems.Add(await ClientItem.CreateClientItem(this.core, filteredClient));
                }
                this.Clients.AddRange(clientItems);

                Logger.Info(DEBUG_TAG, "Completed Loading All Client to List");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadLatestClientsDisplay(string filter)
        {
            // Returns without loading while another load holds IsBusy. A call made during that
            // time is lost, not retried.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            
            try
            {
                Logger.Info(DEBUG_TAG, $"Loading Latest Clients with filter: {filter.MaskWithStars()}");
                // Stays null when the request throws, and the list is then cleared and left empty.
                GetClientConvenienceListResponse response = null;
                try
                {
                    var request = new GetLastVisitedClientListRequest
                    {
                        Token = this.coreToken,
                        ClientSearchFilter = filter
                    };

                    response = await this.core.ProcessRequest<GetLastVisitedClientListRequest, GetClientConvenienceListResponse>(request);
                    Logger.Debug(DEBUG_TAG, $"No of clients: {response.Clients?.Count ?? 0}");
                }
                catch (Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"TellaRenException when loading clients: {e}", e);
                }

            
                List<ClientItem> items = new();
                // A response with a null Clients list is treated like an empty result.
                if (response?.Clients != null)
                {
                    foreach (var client in response.Clients)
                    {
                        items.Add(await ClientItem.CreateClientItem(this.core, client));
                    }
                }

                // The new items are built before the old ones are cleared, so the list is empty
                // only between Clear and AddRange.
                this.LatestClients.Clear();
                this.LatestClients.AddRange(items);

                Logger.Info(DEBUG_TAG, "Completed Loading Latest Clients, ItemSource assigned");
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        #endregion
    }
}
