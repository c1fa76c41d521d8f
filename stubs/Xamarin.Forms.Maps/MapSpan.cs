// Stands in for Xamarin.Forms.Maps.MapSpan (Xamarin.Forms.Maps 5.0): the region a map shows, a centre and a radius.
namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }
}
