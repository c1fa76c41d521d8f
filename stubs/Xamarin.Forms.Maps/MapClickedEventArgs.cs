// Stands in for Xamarin.Forms.Maps.MapClickedEventArgs (Xamarin.Forms.Maps 5.0): the position tapped on a map.
using System;

namespace Xamarin.Forms.Maps
{
    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            this.Position = position;
        }

        public Position Position { get; }
    }
}
