/*
 * Adds a right-hand group of icons to an information segment. The constructor appends an Auto
 * column, fills a horizontal stack with the given icons and places the stack in column 1, row 0.
 * AddIcon later appends to the same stack.
 */
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public class InformationSegmentWithMultipleIcons : InformationSegment
    {
        #region Public Constructors

        public InformationSegmentWithMultipleIcons(string information, params Image[] icons) : base(information)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            // Adds this column after whatever columns the base segment already has.
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            iconLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // When no icons are passed, the stack starts empty and can be filled through AddIcon.
            foreach (Image icon in icons)
            {
                iconLayout.Children.Add(icon);
            }

            Children.Add(iconLayout, 1, 0);
        }

        #endregion Public Constructors

        #region Private Fields

        private readonly StackLayout iconLayout;

        #endregion Private Fields

        #region Public Methods

        public void AddIcon(Image icon)
        {
            iconLayout.Children.Add(icon);
        }

        #endregion Public Methods
    }
}
