// Stands in for Xamarin.Forms.Maps.Distance (Xamarin.Forms.Maps 5.0): a length in metres.
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        public Distance(double meters)
        {
            this.Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }
}
