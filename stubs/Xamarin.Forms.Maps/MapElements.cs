// Stands in for Xamarin.Forms.Maps.MapElement, Circle and Polyline (Xamarin.Forms.Maps 5.0): shapes drawn on a map.
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public abstract class MapElement : Element
    {
        public Color StrokeColor { get; set; } = Color.Default;

        public float StrokeWidth { get; set; } = 5;
    }

    public class Circle : MapElement
    {
        public Position Center { get; set; }

        public Distance Radius { get; set; }

        public Color FillColor { get; set; } = Color.Default;
    }

    public class Polyline : MapElement
    {
        public IList<Position> Geopath { get; } = new List<Position>();
    }
}
