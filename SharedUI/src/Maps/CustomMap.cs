/*
 * Adds a settable pin icon image to the Forms map, defaulting to the shared default map pin image.
 */
using SharedResources.Images;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SharedUI.Maps
{
    public class CustomMap : Map
    {
        public ImageSource PinIcon { get; set; } = SharedControls.LoadImageSource(SharedImages.DefaultMapIconPin);
    }
}
