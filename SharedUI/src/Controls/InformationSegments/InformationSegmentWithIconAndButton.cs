/*
 * Extends the icon segment with a round icon button in a third column, placing icon, text and
 * button in row 0.
 */
using SharedResources.Styles;
using SharedUI.Controls.Buttons;
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public class InformationSegmentWithIconAndButton : InformationSegmentWithIcons
    {
        public InformationSegmentWithIconAndButton(string information, FontImageSource icon, FontImageSource buttonIcon, int buttonMinimumSizeRequest = 56) : base(information, icon)
        {
            Padding = new Thickness(16, 0, 8, 0);

            // The icon height is capped at 56. A request of 40 gives 40; a request of 72 gives 56.
            Icon.HeightRequest = buttonMinimumSizeRequest < 56 ? buttonMinimumSizeRequest : 56;

            // The button is never smaller than the requested minimum. With icon size 24 and
            // minimum 56 it is 56; with icon size 64 it is 64.
            var buttonSize = buttonIcon.Size < buttonMinimumSizeRequest ? buttonMinimumSizeRequest : buttonIcon.Size;

            IconButton = new RoundIconButton(buttonIcon)
            {
                HeightRequest = buttonSize,
                WidthRequest = buttonSize
            };
            IconButton.OnCommandColor = BackgroundColor;

            Children.Add(Icon, 0, 0);
            Children.Add(Information, 1, 0);
            Children.Add(IconButton, 2, 0);
        }
        public RoundIconButton IconButton { get; private set; }
    }
}
