/*
 * Tappable transparent grid that holds one centred, transparent icon image. Both constructors end
 * in CreateSegment, which styles the grid and the icon and adds the icon to the grid.
 */
using Xamarin.Forms;

namespace SharedUI.Controls.Buttons
{
    public class RoundIconButton : CommandGridLayout
    {
        public Image Icon { get; } = new Image();

        public RoundIconButton(FontImageSource icon)
        {
            Icon.Source = icon;
            CreateSegment();
        }

        /// <summary>
        /// Leaves the icon without a source, so the caller can set Icon.Source later.
        /// </summary>
        public RoundIconButton()
        {
            CreateSegment();
        }

        void CreateSegment()
        {
            BackgroundColor = Color.Transparent;
            Icon.HorizontalOptions = LayoutOptions.Center;
            Icon.VerticalOptions = LayoutOptions.Center;
            Icon.BackgroundColor = Color.Transparent;
            Children.Add(Icon);
        }
    }
}
