/*
 * Builds a single-row grid with three columns: a 24 by 24 icon, a main label, and a start and end
 * time pair joined by " - ". The two time controls start with empty text in the BlueMonday color.
 * Callers fill MainLabel and the times through the exposed properties and can reach the container
 * of the time pair through Stack. The icon comes from the given image source and cannot be changed
 * later, because Icon is private.
 */
using SharedUI;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    internal class IconLabelAndTimePickersLayout : Grid
    {
        internal Label MainLabel { get; private set; }
        internal RenritoTimeDateLabel StartTimePicker { get; private set; }
        internal RenritoTimeDateLabel EndTimePicker { get; private set; }
        /// <summary>
        /// The container is exposed so callers can add to or restyle the time pair after
        /// construction.
        /// </summary>
        internal StackLayout Stack { get; private set; }

        private Image Icon { get; set; }

        public IconLabelAndTimePickersLayout(ImageSource icon)
        {
            Padding = SharedResources.Styles.SharedStyles.GetThickness16(left: true, top: true, right: true, bottom: true);
            BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundColor;
            ColumnSpacing = 8;
            RowSpacing = 1;

            RowDefinitionCollection rowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(100, GridUnitType.Star) }
            };
            RowDefinitions = rowDefinitions;

            ColumnDefinitionCollection columnDefinitions = new ColumnDefinitionCollection();
            columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Star) });
            columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            ColumnDefinitions = columnDefinitions;

            // Padding 0 and centered vertical text keep the label level with the icon and the time
            // pair in the same row.
            MainLabel = new Label()
            {
                Padding = 0,
                TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColor,
                FontSize = SharedResources.Styles.SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start
            };

            StartTimePicker = new RenritoTimeDateLabel(labelText: string.Empty, textColor: SharedResources.Styles.SharedStyles.BlueMonday);
            EndTimePicker = new RenritoTimeDateLabel(labelText: string.Empty, textColor: SharedResources.Styles.SharedStyles.BlueMonday);

            var dddSeparator = SharedControls.GetLabel(" - ", NamedSize.Medium);

            // Spacing 0 keeps the separator tight against both times, and End pushes the pair to
            // the right edge of its column.
            Stack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Spacing = 0 };
            Stack.Children.Add(StartTimePicker);
            Stack.Children.Add(dddSeparator);
            Stack.Children.Add(EndTimePicker);

            // The width and height requests are set after the image is loaded, so they override
            // the size the image would otherwise request.
            Icon = SharedUI.SharedControls.LoadIconAsImage(icon);
            Icon.WidthRequest = 24;
            Icon.HeightRequest = 24;

            // The icon, the main label and the time stack go into columns 0, 1 and 2 of the single
            // row.
            Children.Add(Icon, 0, 0);
            Children.Add(MainLabel, 1, 0);
            Children.Add(Stack, 2, 0);
        }
    }
}
