/*
 * Frame with 8-unit rounded corners that clips its content to them, with no padding, full width
 * and the shared background color.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls
{
    public class RoundFrame : Frame
    {
        public RoundFrame()
        {
            CornerRadius = 8;
            IsClippedToBounds = true;
            Padding = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = SharedStyles.BackgroundColor;
        }
    }
}
