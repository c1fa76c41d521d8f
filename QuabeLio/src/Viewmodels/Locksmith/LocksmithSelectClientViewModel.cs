/*
 * Lets the user pick a client to connect to a given lock. Init first fetches the clients already
 * on that lock. It then loads every client from core and shows the first 30 whose names match the
 * filter, skipping clients already on the lock. LoadClientsCommand appends the next page under a
 * semaphore. Search text changes restart a 1.5 second timer whose tick rebuilds the list from
 * offset 0 on the main thread. Picking an item enables the select button, and SelectClient sends
 * the connect request and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.Styles;
using SharedUI.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using TellaRen;
using VelriVex.CustomControls.Repeaters.ClientsRepeater;
using VelriVex.Helpers;
using QuabeLio.Pages.Common;

namespace QuabeLio.Viewmodels.Locksmith
{
    using Common = VelriVex.Helpers.Common;
    public class LocksmithSelectClientViewModel : HomeCareViewModel
    {
        const string DEBUG_TAG = nameof(LocksmithSelectClientViewModel);
        /// <summary>
        /// Page size for each call to LoadClientsToDisplay.
        /// </summary>
        const int numberOfClientsToLoad = 30;

        /// <summary>
        /// Debounce timer for search input; AutoReset is off, so each Start gives a single Elapsed
        /// after 1500 ms.
        /// </summary>
        readonly System.Timers.Timer searchAllClientsTimer;
        /// <summary>
        /// Lets only one LoadClients run at a time, so two page loads cannot read and advance
        /// CurrentClientOffset together.
        /// </summary>
        readonly SemaphoreSlim loadingClientsMutex = new SemaphoreSlim(1);

        /// <summary>
        /// Full client list from core; paging and filtering run over it in memory.
        /// </summary>
        ClientCollection availableClients;
        /// <summary>
        /// Clients already connected to SelectedLock; LoadClientsToDisplay leaves them out of
        /// Clients.
        /// </summary>
        ClientCollection clientsForLock;

        ClientItem selectedClientItem;
        Lock selectedLock;
        int currentClientOffset;
        bool selectClientButtonIsEnabled;

        public LocksmithSelectClientViewModel(Lock selectedLock, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "")
            : base(navigation, core, coreToken)
        {
            SelectedLock = selectedLock;

            LoadClientsCommand = new AsyncCommand(LoadClients, (o) => !IsBusy);
            ChangeSelectionCommand = new Command(ChangeSelection, () => !IsBusy);
            // Can-execute reads SelectClientButtonIsEnabled, so every change to that flag is
            // followed by RaiseCanExecuteChanged.
            SelectClientCommand = new AsyncCommand(SelectClient, (o) => SelectClientButtonIsEnabled);

            Clients = new ConcurrentObservableList<ClientItem>();
            availableClients = new ClientCollection();
            clientsForLock = new ClientCollection();

            searchAllClientsTimer = new System.Timers.Timer(1500);
            searchAllClientsTimer.AutoReset = false;
            searchAllClientsTimer.Elapsed += SearchAllClientsTimer_TimerTick;
        }

        public ConcurrentObservableList<ClientItem> Clients { get; }
        public string ClientsFilter { get; set; } = string.Empty;

        public ClientItem SelectedClientItem
        {
            get => selectedClientItem;
            // Clears the flag on the old item before flagging the new one, so only the item last
            // set through this setter stays marked; setting null just clears it.
            set
            {
                if (selectedClientItem != null)
                    selectedClientItem.IsSelected = false;

                selectedClientItem = value;

                if (selectedClientItem != null)
                    selectedClientItem.IsSelected = true;
            }
        }
        public Lock SelectedLock { get => selectedLock; set => SetProperty(ref selectedLock, value); }
        /// <summary>
        /// Number of filtered matches already paged, clamped to the full list size; with 45 clients
        /// and a stored 60 it returns 45.
        /// </summary>
        public int CurrentClientOffset
        {
            get
            {
                if (currentClientOffset >= availableClients.Count)
                    return availableClients.Count;

                return currentClientOffset;
            }
            set => currentClientOffset = value;
        }
        public bool SelectClientButtonIsEnabled
        {
            get => selectClientButtonIsEnabled;
            set
            {
                // SetProperty returns true only on an actual change, so the three derived button
                // properties are re-notified only then.
                if (SetProperty(ref selectClientButtonIsEnabled, value))
                {
                    OnPropertyChanged(nameof(SelectClientButtonTextColor));
                    OnPropertyChanged(nameof(SelectClientButtonBackgroundColor));
                    OnPropertyChanged(nameof(SelectClientButtonBorderWidth));
                }
            }
        }
        public Color SelectClientButtonTextColor => SelectClientButtonIsEnabled ? SharedStyles.PrimaryTextColorLight : SharedStyles.PrimaryTextColor;
        public Color SelectClientButtonBackgroundColor => SelectClientButtonIsEnabled ? SharedStyles.PayDayGreen : SharedStyles.DirtyWhite;
        public int SelectClientButtonBorderWidth => SelectClientButtonIsEnabled ? 0 : 1;

        public AsyncCommand LoadClientsCommand { get; }
        public Command ChangeSelectionCommand { get; }
        public AsyncCommand SelectClientCommand { get; }

        /// <summary>
        /// Order matters: clientsForLock must be filled before the first page is built, or
        /// already-connected clients would not be skipped.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();
            await GetClientsForLock();
            await LoadClientsToDisplay(true, true);
        }

        public void ClientsSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Elapsed fires only after 1500 ms with no further input: the first keystroke starts
            // the timer and later ones stop and restart it.
            if (!searchAllClientsTimer.Enabled)
            {
                Logger.Debug(DEBUG_TAG, "Starting search timer");
                searchAllClientsTimer.Start();
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Client search update, reseting timer.");
                searchAllClientsTimer.Stop();
                searchAllClientsTimer.Start();
            }

            // The list will be rebuilt when the timer fires, so any selection and the enabled
            // button are dropped now.
            SelectedClientItem = null;
            SelectClientButtonIsEnabled = false;
            SelectClientCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// LoadClientsCommand and ChangeSelectionCommand are disabled while busy, so their
        /// can-execute state is re-read whenever IsBusy changes.
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            LoadClientsCommand.RaiseCanExecuteChanged();
            ChangeSelectionCommand.ChangeCanExecute();
        }

        async Task SelectClient()
        {
            try
            {
                // A ClientId that is not a valid integer makes int.Parse throw, and the general
                // catch below shows an error page.
                ConnectLockToClientResponse response = await core.ProcessRequest<ConnectLockToClientRequest, ConnectLockToClientResponse>(new ConnectLockToClientRequest()
                {
                    Token = coreToken,
                    LockId = SelectedLock.ObjectId,
                    ClientId = int.Parse(SelectedClientItem.Client.ObjectId)
                });

                // The picker is a modal page: it is closed first, then the detail page under it.
                await navigation.PopModalAsync();
                await navigation.PopToRootAsync();
            }
            catch (AssistedLivingException ex)
            {
                ErrorPage errorpage = new ErrorPage(ex, core, coreToken);
                await navigation.PushAsync(errorpage);
            }
            catch (SharedCoreException ex)
            {
                await navigation.PopAllPopupAsync();
                Page page = new ErrorPage(ex, core, coreToken);

                // For "NeedRegister" the page directly under the newly pushed error page is
                // removed after the push, so going back from the error page skips it.
                bool needRegister = ex.ExceptionMessage.Equals("NeedRegister");
                await navigation.PushAsync(page);

                if (needRegister)
                    navigation.Navigation.RemovePage(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, ex.Message, ex);
                await navigation.PushAsync(new ErrorPage(ex, core, coreToken));
            }
        }

        /// <summary>
        /// Only turns the button on, when any item in Clients is selected; turning it off happens
        /// in ClientsSearchBar_TextChanged.
        /// </summary>
        void ChangeSelection()
        {
            foreach (ClientItem clientItem in Clients)
            {
                if (clientItem.IsSelected)
                {
                    SelectClientButtonIsEnabled = true;
                    SelectClientCommand.RaiseCanExecuteChanged();
                    return;
                }
            }
        }
        async Task GetClientsForLock()
        {
            clientsForLock = await Common.FindClientsForLock(core, coreToken, SelectedLock.ObjectId);
        }

        /// <summary>
        /// Returns early when neither flag is set and Clients already holds at least as many items
        /// as availableClients. refreshList restarts at offset 0 with an empty list;
        /// reloadClientsFromCore refetches all clients first.
        /// </summary>
        async Task LoadClientsToDisplay(bool reloadClientsFromCore = false, bool refreshList = false)
        {
            if (!reloadClientsFromCore && !refreshList && Clients.Count >= availableClients.Count)
                return;

            IsBusy = true;
            Logger.Info(DEBUG_TAG, "Loading Clients to List");

            if (refreshList)
            {
                CurrentClientOffset = 0;
                Clients.Clear();
            }

            if (reloadClientsFromCore)
            {
                try
                {
                    Logger.Info(DEBUG_TAG, "Loading all clients from Core");
                    GetClientsRequest request = new GetClientsRequest();
                    request.Token = coreToken;
                    GetClientsResponse response = await core.ProcessRequest<GetClientsRequest, GetClientsResponse>(request);
                    // If the request throws, the catch only logs, and availableClients keeps its
                    // previous contents.
                    availableClients = response.Clients;
                    Logger.Info(DEBUG_TAG, "Loading clients from Core completed");
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"TellaRenException when loading clients: {ex}", ex);
                }
            }

            Logger.Debug(DEBUG_TAG, $"Selecting clients using Offest: {CurrentClientOffset}  ClientsToLoad: {numberOfClientsToLoad}");
            //Select Clients From Offest to Load Defined.
            IEnumerable<Client> currentClients = availableClients.FindAll((Client client) => client.Fullname.ToLower().Contains(ClientsFilter.ToLower()));
            // Paging runs over filtered matches: the first call takes matches 0–29 and sets the
            // offset to 30, and the next call takes matches 30–59.
            currentClients = currentClients.Skip(CurrentClientOffset).Take(numberOfClientsToLoad);
            // The offset counts filtered matches, including those skipped below for already being
            // on the lock, so a page can add fewer than 30 items.
            CurrentClientOffset += currentClients.Count();

            //Add clients to list ignoring duplicates.
            List<ClientItem> clientItems = new List<ClientItem>();
            // Each ClientItem is created and awaited one by one, and all are added in a single
            // AddRange.
            foreach (Client client in currentClients)
            {
                // Matched by ObjectId against clientsForLock, which GetClientsForLock fills during
                // Init.
                if (!clientsForLock.Any(c => c.ObjectId == client.ObjectId))//Ignores Clients already registered on Lock.
                    clientItems.Add(await ClientItem.CreateClientItem(this.core, client));
            }

            Clients.AddRange(clientItems);

            Logger.Info(DEBUG_TAG, $"Completed Loading All Client to List");
            IsBusy = false;
        }

        async Task LoadClients()
        {
            // Serializes paging so overlapping scroll-triggered loads run in turn.
            await loadingClientsMutex.WaitAsync();
            await LoadClientsToDisplay();
            loadingClientsMutex.Release();
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the list update is moved
        /// onto the UI thread.
        /// </summary>
        void SearchAllClientsTimer_TimerTick(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Logger.Debug(DEBUG_TAG, "Timer ticked updating UI-AllClientList");
                await Task.Delay(10);
                // Rebuilds the list from offset 0 with the current filter, using availableClients
                // as already loaded.
                await LoadClientsToDisplay(false, true);
            });
        }
    }
}
