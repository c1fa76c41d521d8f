// Stands in for Xamarin.Essentials.Location (Xamarin.Essentials 1.8.1): a point on the earth.
namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Prints latitude and longitude only; the real ToString also lists altitude, accuracy,
        /// speed, course and timestamp.
        /// </summary>
        public override string ToString() => $"Latitude: {this.Latitude}, Longitude: {this.Longitude}";
    }
}
