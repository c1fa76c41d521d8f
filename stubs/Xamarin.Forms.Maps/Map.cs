// Stands in for Xamarin.Forms.Maps.Map (Xamarin.Forms.Maps 5.0): a map view holding pins and shapes; with no map renderer here it is a plain view.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public bool HasScrollEnabled
        {
            get { return (bool)this.GetValue(HasScrollEnabledProperty); }
            set { this.SetValue(HasScrollEnabledProperty, value); }
        }

        public bool HasZoomEnabled
        {
            get { return (bool)this.GetValue(HasZoomEnabledProperty); }
            set { this.SetValue(HasZoomEnabledProperty, value); }
        }

        public bool IsShowingUser
        {
            get { return (bool)this.GetValue(IsShowingUserProperty); }
            set { this.SetValue(IsShowingUserProperty, value); }
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public ObservableCollection<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        /// <summary>The region last moved to; the map shows it.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            this.VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            this.OnPropertyChanged(nameof(this.VisibleRegion));
        }

        /// <summary>A tap on the map at the position (the platform's renderer calls this; here the host does).</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SendMapClicked(Position point) => this.MapClicked?.Invoke(this, new MapClickedEventArgs(point));
    }
}
