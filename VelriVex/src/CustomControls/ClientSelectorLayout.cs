/*
 * Builds a selectable list row for a resident: a radio-style icon in a fixed-width left column,
 * the name beside it, and a horizontal line beneath. The icon's image is bound to the context's
 * IsSelected flag. The nested converter maps that flag to one of two icons, green when selected
 * and gray otherwise, so a selection change redraws the icon without rebuilding the row.
 */
using System;
using System.Globalization;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Helpers;
using VelriVex.CustomControls.Repeaters.ClientsRepeater;
using Xamarin.Forms;
using static SharedUI.SharedControls;

namespace VelriVex.CustomControls
{
    public class ClientSelectorLayout : StackLayout
    {
        /// <summary>
        /// One-way converter from a boolean selection state to an image source.
        /// </summary>
        public class ClientRadioImageConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The cast expects a non-null bool; null or any other type throws here instead of
                // choosing an icon.
                bool isSelected = (bool)value;
                if (isSelected)
                    return LoadIconAsSource("\uE913", SharedStyles.PayDayGreen, 24);
                else
                    return LoadIconAsSource("\uE914", SharedStyles.PidgeonGray, 24);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Image sources are never turned back into a selection state, so a two-way binding
                // through this converter would throw.
                throw new NotSupportedException();
            }
        }

        public ClientSelectorLayout()
        {         
            Orientation = StackOrientation.Vertical;
            VerticalOptions = LayoutOptions.StartAndExpand;
            Spacing = 0;
            BackgroundColor = SharedStyles.BackgroundColor;

            var grid = GetGrid();
            grid.HorizontalOptions = LayoutOptions.StartAndExpand;
            grid.VerticalOptions = LayoutOptions.CenterAndExpand;
            grid.Padding = SharedStyles.GetThickness08();
            // Auto sizes the single row to its content; the 100 does not set its height.
            grid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition {Height = new GridLength(100, GridUnitType.Auto) }
            };
            // The icon column is fixed at 50 units. The only star column takes all the remaining
            // width, so its weight of 100 has no relative effect.
            grid.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition {Width = new GridLength(50, GridUnitType.Absolute) },
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star) },
            };

            // Loaded with the same glyph the converter uses for the unselected state, so the row
            // has an image before the binding supplies one.
            Image icon = LoadIconAsImage("\uE914");
            icon.VerticalOptions = LayoutOptions.Center;
            icon.HeightRequest = 32;
            // The path is a plain string, not nameof, so the context must expose a property named
            // IsSelected for the icon to change.
            icon.SetBinding(Image.SourceProperty, "IsSelected", converter: new ClientRadioImageConverter());

            var label = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,               
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // The label binds to a Name property through ClientItem's member name, so
            // any context with Name works.
            label.SetBinding(Label.TextProperty, nameof(ClientItem.Name));

            grid.Children.Add(icon, 0, 0);
            grid.Children.Add(label, 1, 0);

            Children.Add(grid);
            // The line follows the grid, drawing a separator under each row.
            Children.Add(GetLineHorizontal());

            grid.SetAutomationBinding("TestAutomationId");
        }
    }
}
