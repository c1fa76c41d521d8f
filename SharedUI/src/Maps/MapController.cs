/*
 * A Xamarin.Forms layout that hosts a map of one tracked target. It draws the latest location as a
 * labelled pin, an accuracy circle from the newest location that carries an accuracy, and a
 * polyline through the target's points. The map is built at most once, either at construction or
 * when locations or colours first arrive, and is added on the main thread after location and map
 * permissions have been requested. A loading label and a permissions panel with a retry action
 * bind their visibility to this object's own flags. Changes to the location list, its items or
 * either colour feed RefreshMap, which either redraws everything or appends new points under a
 * lock. Map clicks are forwarded through MapTapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Helpers;
using SharedCore.Maps;
using SharedCore.Model;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SharedUI.Maps
{
    /// <summary>
    /// It implements ITappable so a tap can be simulated through TapObject, and it raises
    /// PropertyChanged itself for the flags its child views bind to.
    /// </summary>
    public class MapController : StackLayout, INotifyPropertyChanged, ITappable
    {
        #region Fields

        /// <summary>
        /// This flag chooses between a fixed-height preview, with scroll and zoom off and a
        /// re-centre on every refresh, and a map that fills the space and can be scrolled and
        /// zoomed.
        /// </summary>
        private readonly bool isFullScreen;
        /// <summary>
        /// When true, CreatedAt converts the last location's timestamp to local time.
        /// </summary>
        private readonly bool isLocal;
        /// <summary>
        /// This lock guards loadMapCalled so the map is built only once, even if LoadMap is reached
        /// from several events.
        /// </summary>
        private readonly object mapLoadLock = new object();
        /// <summary>
        /// This lock serialises RefreshMap's changes to pins, elements and the path.
        /// </summary>
        private readonly object mapRefreshLock = new object();
        private bool loadMapCalled;
        public string TargetName { get; set; } = SharedResource.TextInfoMissing;
        /// <summary>
        /// It starts true so the permissions panel shows until CheckForPermissions sees location
        /// permission granted; nothing here sets it back to true.
        /// </summary>
        public bool MissingUserLocationPermissions { get; set; } = true;
        /// <summary>
        /// It is cleared only after the map has been added to Children, which hides the loading
        /// label.
        /// </summary>
        public bool WaitingForMapToLoadIn { get; set; } = true;

        #endregion

        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<MapClickedEventArgs> MapTapped;

        #endregion

        #region Bindable Properties

        /// <summary>
        /// The property is registered under the name "TargetLocations". When it is replaced,
        /// TargetPropertyChanged moves the collection-change subscription from the old list to the
        /// new one.
        /// </summary>
        public static readonly BindableProperty TargetLocationProperty =
            BindableProperty.Create("TargetLocations", typeof(ConcurrentObservableList<IMapLocation>), typeof(MapController),
                new ConcurrentObservableList<IMapLocation>(), BindingMode.Default, null, TargetPropertyChanged);

        public ConcurrentObservableList<IMapLocation> TargetLocations
        {
            get => (ConcurrentObservableList<IMapLocation>)GetValue(TargetLocationProperty);
            private set => SetValue(TargetLocationProperty, value);
        }

        public static readonly BindableProperty TargetColorProperty = BindableProperty.Create("TargetColor", typeof(Color), typeof(MapController),
            SharedStyles.PurpleHaze, BindingMode.Default, null, TargetColorPropertyChanged);

        public Color TargetColor
        {
            get => (Color)GetValue(TargetColorProperty);
            private set
            {
                SetValue(TargetColorProperty, value);
                // Besides the bindable change, the setter raises this class's own PropertyChanged
                // for TargetColor.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetColor)));
            }
        }

        public static readonly BindableProperty AccuracyCircleColorProperty = BindableProperty.Create("AccuracyCircleColor", typeof(Color), typeof(MapController),
            SharedStyles.PurpleHaze38, BindingMode.Default, null, AccuracyCircleColorPropertyChanged);

        public Color AccuracyCircleColor
        {
            get => (Color)GetValue(AccuracyCircleColorProperty);
            private set => SetValue(AccuracyCircleColorProperty, value);
        }

        #endregion

        #region Local Properties

        /// <summary>
        /// It is false both for a null list and for an empty one.
        /// </summary>
        public bool IsTargetSupported => TargetLocations?.Any() ?? false;

        /// <summary>
        /// This is the timestamp of the last location, or DateTime.MinValue when the list is null
        /// or empty.
        /// </summary>
        public DateTime CreatedAt
        {
            get
            {
                if (TargetLocations?.Any() ?? false)
                {
                    if (isLocal)
                    {
                        return TargetLocations.LastOrDefault().CreatedAt.ToLocalTime();
                    }
                    return TargetLocations.LastOrDefault().CreatedAt;
                }

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// The map's IsVisible is bound to this, so the map stays hidden until map permission is
        /// granted.
        /// </summary>
        public bool HasMapPermissions { get; set; }

        /// <summary>
        /// These three hold the elements drawn by the last refresh, so later refreshes can remove
        /// or extend them without clearing the whole map.
        /// </summary>
        private Circle CurrentAccuracyCircle { get; set; }
        private Polyline CurrentTargetPath { get; set; }
        private Pin CurrentTargetPin { get; set; }
        private CustomMap Map { get; set; }

        bool ITappable.IsEnabled => base.IsEnabled;

        #endregion

        #region Constructors

        /// <summary>
        /// With loadOnDemand set, building the map waits for a non-empty list, an added location,
        /// or a colour change while locations exist.
        /// </summary>
        public MapController(bool isFullScreen = false, bool isLocal = true, bool loadOnDemand = false)
        {
            this.isFullScreen = isFullScreen;
            this.isLocal = isLocal;
            Margin = SharedStyles.GetThicknessNone();
            Padding = SharedStyles.GetThicknessNone();
            this.SetAutomationId(AutomationIds.DorreVik.Shared.MapController.MapControl);

            if (!loadOnDemand)
            {
                LoadMap();
            }

            // This subscribes to the list present at construction, normally the default;
            // TargetPropertyChanged handles any later replacement.
            TargetLocations.CollectionChanged += CurrentTargetLocations_CollectionChanged;

            var loadingInformation = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap,
                Text = SharedResource.WaitForMapLoadIn,
                Margin = 8,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Binding to this object's own property works because the BindingContext is set to
            // this on the next line.
            loadingInformation.SetBinding(IsVisibleProperty, new Binding(nameof(WaitingForMapToLoadIn)));
            loadingInformation.BindingContext = this;
            Children.Add(loadingInformation);

            var missingPermissions = new StackLayout()
            {
                BackgroundColor = SharedStyles.SnowWhite,
                Spacing = 0
            };
            missingPermissions.SetBinding(IsVisibleProperty, new Binding(nameof(MissingUserLocationPermissions)));
            missingPermissions.BindingContext = this;

            // The variable is reused for the permissions message; the first label has already been
            // added to Children.
            loadingInformation = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = SharedStyles.GetFontSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap,
                Text = SharedResource.TextAppMissingMapPermissions,
                Margin = 8
            };

            var messageFragment = new InformationSegmentWithIcons(SharedResource.TextRetry, SharedControls.LoadIconAsSource("\ue91a",
                SharedStyles.PidgeonGray), null);
            // Retry re-runs CheckForPermissions, which can clear MissingUserLocationPermissions
            // and set HasMapPermissions, showing the map without rebuilding it.
            messageFragment.Command = new Command(() => Retry().ForgetOrThrow());

            missingPermissions.Children.Add(loadingInformation);
            missingPermissions.Children.Add(messageFragment);
            Children.Add(missingPermissions);
        }

        #endregion

        #region Miscellaneous Methods

        private void LoadMap()
        {
            // Because the check and the set happen inside the lock, two callers cannot both create
            // a map.
            lock (mapLoadLock)
            {
                if (!loadMapCalled)
                {
                    loadMapCalled = true;
                    Map = new CustomMap();
                    Map.SetAutomationId(AutomationIds.Shared.MapController.Map);
                    Map.SetBinding(IsVisibleProperty, new Binding(nameof(HasMapPermissions)));
                    Map.BindingContext = this;
                    if (!isFullScreen)
                    {
                        // Only the preview gets a fixed height; the full-screen map expands to
                        // fill the layout.
                        Map.HeightRequest = 168;
                    }
                    else
                    {
                        Map.VerticalOptions = LayoutOptions.FillAndExpand;
                    }
                    Map.HasScrollEnabled = isFullScreen;
                    Map.HasZoomEnabled = isFullScreen;
                    Map.IsShowingUser = true;
                    Map.MapClicked += Map_MapClicked;

                    // The permission prompts and the change to Children run on the main thread.
                    // BeginInvokeOnMainThread returns at once, so RefreshMap can already draw on
                    // Map before it is shown, since RefreshMap only checks that Map is not null.
                    SharedEssentials.GetMainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await CheckForPermissions();

                        // The map is added even when permissions are denied; its visibility still
                        // follows HasMapPermissions.
                        Children.Add(Map);
                        WaitingForMapToLoadIn = false;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WaitingForMapToLoadIn)));
                    });
                }
            }
        }

        /// <summary>
        /// Location permission is requested first, then map permission. Each granted result sets a
        /// flag and notifies, while a denial leaves the flags unchanged.
        /// </summary>
        private async Task CheckForPermissions()
        {
            var locationResult = await DevicePermissions.CheckAndRequestPermissionAsync<Permissions.LocationWhenInUse>();

            if (locationResult == PermissionStatus.Granted)
            {
                MissingUserLocationPermissions = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MissingUserLocationPermissions)));
            }

            var result = await DevicePermissions.CheckAndRequestPermissionAsync<Permissions.Maps>();

            if (result == PermissionStatus.Granted)
            {
                HasMapPermissions = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasMapPermissions)));
            }
        }

        private void Map_MapClicked(object sender, MapClickedEventArgs e)
        {
            MapTapped?.Invoke(sender, e);
        }

        private async Task Retry()
        {
            await CheckForPermissions();
        }

        private static void TargetPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MapController mapController)
            {
                if (oldValue is ConcurrentObservableList<IMapLocation> oldList)
                {
                    oldList.CollectionChanged -= mapController.CurrentTargetLocations_CollectionChanged;
                }
                var newLocations = (ConcurrentObservableList<IMapLocation>)newValue;
                newLocations.CollectionChanged += mapController.CurrentTargetLocations_CollectionChanged;

                // An empty list leaves the map unbuilt; a later Add builds it through
                // CurrentTargetLocations_CollectionChanged.
                if (newLocations.Any())
                {
                    mapController.LoadMap();
                    // A redraw rebuilds the pin, circle and path from the whole list.
                    // FocusOnTarget then centres the view, even in full screen.
                    mapController.RefreshMap(newLocations, true);
                    mapController.FocusOnTarget();
                }
            }
        }

        /// <summary>
        /// A colour change builds the map only if locations exist. RefreshMap then redraws with the
        /// new colour, or returns at once if no map has been built yet.
        /// </summary>
        private static void TargetColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MapController mapController)
            {
                if (mapController.TargetLocations.Any())
                {
                    mapController.LoadMap();
                }
                mapController.RefreshMap(mapController.TargetLocations, true);
            }
        }

        /// <summary>
        /// This works like the target colour handler, so the new circle colour is applied by a full
        /// redraw.
        /// </summary>
        private static void AccuracyCircleColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MapController mapController)
            {
                if (mapController.TargetLocations.Any())
                {
                    mapController.LoadMap();
                }
                mapController.RefreshMap(mapController.TargetLocations, true);
            }
        }

        private void CurrentTargetLocations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions are handled; removals and resets leave the drawn path as it is.
            if (sender is ConcurrentObservableList<IMapLocation> && e.Action == NotifyCollectionChangedAction.Add)
            {
                LoadMap();
                // Copying just the added items means RefreshMap appends only these points to the
                // existing path.
                var newLocations = new ConcurrentObservableList<IMapLocation>();
                foreach (var item in e.NewItems)
                {
                    newLocations.Add((IMapLocation)item);
                }
                SharedEssentials.GetMainThread.InvokeOnMainThreadAsync(() =>
                {
                    RefreshMap(newLocations);
                });
            }
        }

        /// <summary>
        /// It centres on the last pin with a 400 m radius, so the visible area spans about 800 m
        /// across that pin.
        /// </summary>
        public void FocusOnTarget()
        {
            if (Map?.Pins.Any() == true)
            {
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(Map.Pins.Last().Position, Distance.FromMeters(400)));
            }
        }

        /// <summary>
        /// newLocations are only the points appended to the path. The pin and circle are always
        /// taken from the whole TargetLocations list.
        /// </summary>
        private void RefreshMap(ConcurrentObservableList<IMapLocation> newLocations, bool redraw = false)
        {
            if (Map == null)
            {
                return;
            }
            lock (mapRefreshLock)
            {
                // Both notifications fire before the empty check, so bound views update even when
                // there is nothing to draw.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CreatedAt)));

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTargetSupported)));
                if (!IsTargetSupported)
                {
                    return;
                }

                if (redraw)
                {
                    // Clearing MapElements also removes the old path, which is replaced further
                    // down because redraw is true.
                    Map.MapElements.Clear();
                    Map.Pins.Clear();
                }

                if (CurrentTargetPin != null && Map.Pins.Contains(CurrentTargetPin))
                {
                    Map.Pins.Remove(CurrentTargetPin);
                }
                CurrentTargetPin = new Pin
                {
                    Position = new Position(TargetLocations.Last().Lat, TargetLocations.Last().Long)
                };

                if (!string.IsNullOrWhiteSpace(TargetName))
                {
                    CurrentTargetPin.Label = TargetName;
                }
                else
                {
                    CurrentTargetPin.Label = SharedResource.TextInfoMissing;
                }
                Map.Pins.Add(CurrentTargetPin);

                // The circle uses the newest location that has an accuracy, which may be older
                // than the pin's location, yet it is centred on the pin. For example, an accuracy
                // of 25 gives a 25 m radius.
                var lastLocation = TargetLocations.LastOrDefault(x => x.Accuracy.HasValue);

                if (lastLocation != null)
                {
                    if (CurrentAccuracyCircle != null)
                    {
                        Map.MapElements.Remove(CurrentAccuracyCircle);
                    }
                    CurrentAccuracyCircle = new Circle
                    {
                        StrokeWidth = 0,
                        FillColor = AccuracyCircleColor,
                        Center = CurrentTargetPin.Position,
                        Radius = new Distance(lastLocation.Accuracy.Value)
                    };
                    Map.MapElements.Add(CurrentAccuracyCircle);
                }

                // The preview re-centres on every refresh; the full-screen map leaves the user's
                // view alone.
                if (!isFullScreen)
                {
                    FocusOnTarget();
                }

                // A new polyline is created only on a redraw or the first refresh; otherwise
                // points are added to the existing one.
                if (redraw || CurrentTargetPath == null)
                {
                    CurrentTargetPath = new Polyline
                    {
                        StrokeColor = TargetColor,
                        StrokeWidth = 4
                    };
                    Map.MapElements.Add(CurrentTargetPath);
                }

                // After a property change this is the full list, so the path is rebuilt; after an
                // Add it holds only the new items.
                foreach (var mapLocation in newLocations)
                {
                    CurrentTargetPath.Geopath.Add(new Position(mapLocation.Lat, mapLocation.Long));
                }
            }
        }

        /// <summary>
        /// Unlike a real click, the sender is this controller rather than the map, and the position
        /// is always (0, 0).
        /// </summary>
        public void TapObject()
        {
            MapTapped?.Invoke(this, new MapClickedEventArgs(new Position(0, 0)));
        }

        #endregion
    }
}
