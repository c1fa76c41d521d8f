/*
 * A one-row segment with an icon, the text and a bordered round icon button. They sit in an
 * auto-width, a star and a fixed 56-wide column.
 */
using SharedResources.Styles;
using SharedUI.Controls.Buttons;
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public class InformationSegmentWithIconAndIconButton : InformationSegment
    {
        public InformationSegmentWithIconAndIconButton(string information, FontImageSource icon, FontImageSource buttonIcon, Color buttonColor) : base(information)
        {
            Padding = new Thickness(16, 8, 0, 8);

            // As the only row, its star weight of 56 just fills the available height, the same as
            // a weight of 1.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(56, GridUnitType.Star) },
            };

            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)},
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition{Width =  new GridLength(56, GridUnitType.Absolute)},
            };
            // The icon is created here, so Icon stays null until this line runs.
            Icon = SharedControls.LoadIconAsImage(icon);

            IconButton = new RoundIconButtonWithBorder(buttonColor, buttonIcon);
            IconButton.OnCommandColor = BackgroundColor;

            Children.Add(Icon, 0, 0);
            Children.Add(Information, 1, 0);
            // The button goes in the fixed 56-unit column at the right edge.
            Children.Add(IconButton, 2, 0);
        }
        public Image Icon { get; set; }
        public RoundIconButtonWithBorder IconButton { get; set; }
    }
}
