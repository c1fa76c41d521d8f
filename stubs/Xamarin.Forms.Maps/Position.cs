// Stands in for Xamarin.Forms.Maps.Position (Xamarin.Forms.Maps 5.0): a latitude and longitude in degrees.
namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => $"{this.Latitude}, {this.Longitude}";
    }
}
