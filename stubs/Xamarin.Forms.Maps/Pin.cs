// Stands in for Xamarin.Forms.Maps.Pin (Xamarin.Forms.Maps 5.0): a labelled marker at a position on a map.
namespace Xamarin.Forms.Maps
{
    public class Pin : Element
    {
        public string Label { get; set; }

        public Position Position { get; set; }
    }
}
