using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    /// <summary>
    /// Adds two image slots to the header segment.
    /// </summary>
    public class InformationSegmentWithHeaderAndIcons : InformationSegmentWithHeader
    {
        public Image Icon { get; private set; }
        public Image OptionalIcon { get; private set; }
    }
}
