/*
 * Builds a padded single-row grid with an icon in the first column and, in the second, a
 * horizontal stack of two medium labels. One label sits at the start of the stack and the other is
 * pushed to its end. Callers set the text through LeftLabel and RightLabel. The icon is fixed when
 * the grid is built from the given image source.
 */
using SharedUI;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    internal class IconAndTwoLabelsLayout : Grid
    {
        internal Label LeftLabel { get; private set; }
        internal Label RightLabel { get; private set; }
        private Image Icon { get; set; }

        public IconAndTwoLabelsLayout(ImageSource icon)
        {
            // Applies padding of 16 on all four sides, a gap of 8 between the columns, and a gap
            // of 1 between rows.
            Padding = SharedResources.Styles.SharedStyles.GetThickness16(left: true, top: true, right: true, bottom: true);
            BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundColor;
            ColumnSpacing = 8;
            RowSpacing = 1;

            RowDefinitionCollection rowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition() { Height = new GridLength(100, GridUnitType.Star) }
            };
            RowDefinitions = rowDefinitions;

            ColumnDefinitionCollection columnDefinitions = new ColumnDefinitionCollection();
            columnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200, GridUnitType.Star) });
            columnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
            ColumnDefinitions = columnDefinitions;

            LeftLabel = new Label()
            {
                TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColor,
                FontSize = SharedResources.Styles.SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start
            };

            // EndAndExpand lets the right label claim the stack's spare width and sit at its end,
            // while the left label keeps its natural width at the start.
            RightLabel = new Label()
            {
                TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColor,
                FontSize = SharedResources.Styles.SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Children.Add(LeftLabel);
            stack.Children.Add(RightLabel);

            // Icon is private and set only here, so the image cannot be replaced after
            // construction.
            Icon = SharedControls.LoadIconAsImage(icon);

            // The icon goes in column 0 and the label stack in column 1, both in the only row.
            Children.Add(Icon, 0, 0);
            Children.Add(stack, 1, 0);
        }
    }
}
