/*
 * Tappable transparent grid that wraps a RoundIconWithBorderLayout built from the frame colour, an
 * optional icon and a size. By default the size is 40 by 40 and there is no icon.
 */
using SharedUI.Controls.Layouts;
using Xamarin.Forms;

namespace SharedUI.Controls.Buttons
{
    public class RoundIconButtonWithBorder : CommandGridLayout
    {
        public RoundIconWithBorderLayout IconFrame { get; private set; }

        public RoundIconButtonWithBorder(Color frameColor, FontImageSource icon = null, float heightRequest = 40, float widthRequest = 40)
        {
            BackgroundColor = Color.Transparent;
            IconFrame = new RoundIconWithBorderLayout(frameColor, icon, heightRequest, widthRequest);
            Children.Add(IconFrame);
        }
    }
}
