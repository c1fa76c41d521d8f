/*
 * Shows the locations a chosen lock can be added to, in pages of 30, and lets the user pick one.
 * Init first fetches the locations already linked to the lock, then pulls every location from core
 * and builds the first page. Each page is filtered by the search text, and locations already
 * linked to the lock are left out. Search text changes restart a one-shot timer whose tick
 * rebuilds the list on the main thread, while LoadLocationsCommand appends the next page.
 * Selecting an item enables the select button, whose colours and border follow that state, and
 * SelectLocationCommand can run only while it is enabled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.Styles;
using SharedUI.Navigation;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Helpers;
using TellaRen;
using VelriVex.CustomControls.Repeaters.LocationsRepeater;
using VelriVex.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using DalviDex.AssistedLiving.Model;

namespace QuabeLio.Viewmodels.Locksmith
{
    using Common = VelriVex.Helpers.Common;
    public partial class LocksmithSelectLocationViewModel : HomeCareViewModel
    {
        const string DEBUG_TAG = nameof(LocksmithSelectLocationViewModel);

        /// <summary>
        /// Count of 1, so only one paging load started by LoadLocations runs at a time; Init and
        /// the search timer call LoadLocationsToDisplay directly and don't take it.
        /// </summary>
        readonly SemaphoreSlim loadingLocationsMutex = new SemaphoreSlim(1);
        /// <summary>
        /// Page size: the most locations taken from the filtered list per load.
        /// </summary>
        const int numberOfLocationsToLoad = 30;

        /// <summary>
        /// Debounce timer for the search bar; it fires once per Start because AutoReset is off.
        /// </summary>
        readonly System.Timers.Timer searchAllLocationsTimer;

        /// <summary>
        /// Every location returned by core, cached so that filtering and paging don't call core
        /// again.
        /// </summary>
        LocationCollection availableLocations;
        /// <summary>
        /// Locations already linked to SelectedLock; these are never shown.
        /// </summary>
        LocationCollection locationsForLock;

        LocationItem selectedLocationItem;
        public ConcurrentObservableList<LocationItem> Locations { get; }
        public string LocationsFilter { get; set; } = string.Empty;

        public LocationItem SelectedLocationItem
        {
            get => selectedLocationItem;
            // Clears the flag on the previous item before flagging the new one, so this property
            // flags at most one item; null just clears the old one.
            set
            {
                if (selectedLocationItem != null)
                    selectedLocationItem.IsSelected = false;

                selectedLocationItem = value;

                if(selectedLocationItem != null)
                    selectedLocationItem.IsSelected = true;
            }
        }

        Lock selectedLock;
        public Lock SelectedLock
        {
            get => selectedLock;
            set => SetProperty(ref selectedLock, value);
        }

        int currentLocationOffset = 0;
        public int CurrentLocationOffset
        {
            // Clamped on read to the size of the whole cached list, e.g. with 45 locations cached
            // a stored offset of 60 reads as 45.
            get
            {
                if (currentLocationOffset >= availableLocations.Count)
                {
                    return availableLocations.Count;
                }
                else
                {
                    return currentLocationOffset;
                }
            }
            set
            {
                currentLocationOffset = value;
            }
        }


        #region BUTTON BACKGROUNDS
        bool selectLocationButtonIsEnabled;
        public bool SelectLocationButtonIsEnabled
        {
            get => selectLocationButtonIsEnabled;
            set
            {
                // SetProperty returns true only when the value changed, and only then are the
                // three derived button properties re-notified.
                bool hasChanged = SetProperty(ref selectLocationButtonIsEnabled, value);
                if (hasChanged)
                {
                    OnPropertyChanged(nameof(SelectLocationButtonTextColor));
                    OnPropertyChanged(nameof(SelectLocationButtonBackgroundColor));
                    OnPropertyChanged(nameof(SelectLocationButtonBorderWidth));
                }
            }
        }

        /// <summary>
        /// Enabled uses light text on green with no border; disabled uses dark text on off-white
        /// with a 1-unit border.
        /// </summary>
        public Color SelectLocationButtonTextColor
        {
            get
            {
                if (SelectLocationButtonIsEnabled)
                {
                    return SharedStyles.PrimaryTextColorLight;
                }
                else
                {
                    return SharedStyles.PrimaryTextColor;
                }
            }
        }

        public Color SelectLocationButtonBackgroundColor
        {
            get
            {
                if (SelectLocationButtonIsEnabled)
                {
                    return SharedStyles.PayDayGreen;
                }
                else
                {
                    return SharedStyles.DirtyWhite;
                }
            }
        }

        public int SelectLocationButtonBorderWidth
        {
            get
            {
                if (SelectLocationButtonIsEnabled)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }
        #endregion

        /// <summary>
        /// Each command's canExecute reads IsBusy or the button state, so it must be re-raised
        /// whenever those change.
        /// </summary>
        public LocksmithSelectLocationViewModel(Lock selectedLock, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {
            SelectedLock = selectedLock;
            LoadLocationsCommand = new AsyncCommand(LoadLocations, canExecute: () => !IsBusy);
            ChangeSelectionCommand = new Command(ChangeSelection, () => !IsBusy);
            SelectLocationCommand = new AsyncCommand(SelectLocation, canExecute: () => SelectLocationButtonIsEnabled);

            Locations = new ConcurrentObservableList<LocationItem>();
            availableLocations = new LocationCollection();
            locationsForLock = new LocationCollection();

            // 1500 ms delay after the last keystroke before the list is rebuilt.
            searchAllLocationsTimer = new System.Timers.Timer(1500)
            {
                AutoReset = false,
            };
            searchAllLocationsTimer.Elapsed += SearchAllLocationsTimer_TimerTick;
        }

        public AsyncCommand LoadLocationsCommand { get; }
        public Command ChangeSelectionCommand { get; }
        public AsyncCommand SelectLocationCommand { get; }
        /// <summary>
        /// The linked locations are fetched first so that the first page can already exclude them.
        /// </summary>
        public override async Task Init()
        {
            await base.Init();

            await GetLocationsForLock();
            await LoadLocationsToDisplay(reloadLocationsFromCore: true, refreshList: true);
        }

        public void LocationsSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A keystroke while the timer is running restarts it, so the reload waits until typing
            // pauses for 1.5 s.
            if (!searchAllLocationsTimer.Enabled)
            {
                Logger.Debug(DEBUG_TAG, "Starting search timer", nameof(LocationsSearchBar_TextChanged));
                searchAllLocationsTimer.Start();
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "Location search update, reseting timer.", nameof(LocationsSearchBar_TextChanged));
                searchAllLocationsTimer.Stop();
                searchAllLocationsTimer.Start();
            }

            // The list is about to be rebuilt, so the old selection and the button are cleared.
            SelectedLocationItem = null;
            SelectLocationButtonIsEnabled = false;
            SelectLocationCommand.RaiseCanExecuteChanged();
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            // Both commands test IsBusy, so they are re-evaluated whenever it changes.
            LoadLocationsCommand.RaiseCanExecuteChanged();
            ChangeSelectionCommand.ChangeCanExecute();
        }

        void ChangeSelection()
        {
            // Turns the button on if any item is flagged; it never turns it off, which only the
            // search handler does.
            foreach (LocationItem item in Locations)
            {
                if (item.IsSelected)
                {
                    SelectLocationButtonIsEnabled = true;
                    SelectLocationCommand.RaiseCanExecuteChanged();
                    return;
                }
            }
        }

        async Task GetLocationsForLock()
        {
            // Replaces the linked list with the locations found for the lock's ObjectId.
            locationsForLock = await Common.FindLocationsForLock(core, coreToken, SelectedLock.ObjectId);
        }

        async Task LoadLocationsToDisplay(bool reloadLocationsFromCore = false, bool refreshList = false)
        {
            // Plain paging stops once the shown count reaches the cached count, which includes
            // filtered-out and linked locations.
            if (!reloadLocationsFromCore && !refreshList && Locations.Count >= availableLocations.Count)
                return;

            // Setting IsBusy disables the load and change-selection commands through
            // OnIsBusyChanged.
            IsBusy = true;
            Logger.Info(DEBUG_TAG, "Loading Locations to List", nameof(LoadLocationsToDisplay));

            // A refresh starts paging again from the first filtered location.
            if (refreshList)
            {
                CurrentLocationOffset = 0;
                Locations.Clear();
            }

            if (reloadLocationsFromCore)
            {
                try
                {
                    Logger.Info(DEBUG_TAG, "Loading all locations from Core", nameof(LoadLocationsToDisplay));
                    GetLocationsRequest request = new()
                    {
                        Token = coreToken
                    };
                    GetLocationsResponse response = await core.ProcessRequest<GetLocationsRequest, GetLocationsResponse>(request);

                    availableLocations = response.Locations;
                    Logger.Info(DEBUG_TAG, "Loading locations from Core completed", nameof(LoadLocationsToDisplay));
                }
                catch (Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"TellaRenException when loading locations: {e}", e, nameof(LoadLocationsToDisplay));

                }
            }

            Logger.Debug(DEBUG_TAG, $"Selecting locations using Offest: {CurrentLocationOffset}  LocationsToLoad: {numberOfLocationsToLoad}", nameof(LoadLocationsToDisplay));
            // Case-insensitive substring match on Fullname; an empty filter matches every
            // location. With 75 matches and offset 30, this takes matches 31 to 60.
            var locationsToList = availableLocations
                .FindAll(location => location.Fullname.ToLower().Contains(LocationsFilter.ToLower()))
                .Skip(CurrentLocationOffset)
                .Take(numberOfLocationsToLoad);

            // The offset advances by the number of filtered matches taken, counted before linked
            // locations are dropped, so 30 matches with 5 linked add 25 items and still move the
            // offset by 30.
            CurrentLocationOffset += locationsToList.Count();

            var locationItems = new System.Collections.Generic.List<LocationItem>();
            foreach (var location in locationsToList)
            {
                // Skips locations whose ObjectId is already linked to the lock.
                if (!locationsForLock.Any(l => l.ObjectId == location.ObjectId))
                {
                    locationItems.Add(await LocationItem.CreateLocationItem(core.DigitalKeyManager, location));
                }
            }

            // Items are added in one call after all of them are created.
            Locations.AddRange(locationItems);

            Logger.Info(DEBUG_TAG, "Completed Loading All Location to List", nameof(LoadLocationsToDisplay));

            IsBusy = false;
        }

        async Task LoadLocations()
        {
            // Holds the semaphore so that overlapping scroll-triggered loads run one after
            // another.
            await loadingLocationsMutex.WaitAsync();

            await LoadLocationsToDisplay();

            loadingLocationsMutex.Release();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the rebuild is marshalled to the main thread.
        /// It reuses the cached locations with the current filter instead of calling core again.
        /// </summary>
        void SearchAllLocationsTimer_TimerTick(object sender, EventArgs e) => Device.BeginInvokeOnMainThread(async () => {
            Logger.Debug(DEBUG_TAG, "Timer ticked updating UI-AllLocationList", nameof(SearchAllLocationsTimer_TimerTick));
            await Task.Delay(10);
            await LoadLocationsToDisplay(refreshList: true);
        });
    }
}
