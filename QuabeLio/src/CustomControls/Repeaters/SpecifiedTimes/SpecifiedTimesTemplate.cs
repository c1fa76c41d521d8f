/*
 * Builds the one-row grid used by each specified-times cell: a switch, a stretching name label,
 * and hours and minutes pickers whose entries are filled so each index equals its value.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.SpecifiedTimes
{
    internal class SpecifiedTimesTemplate : Grid
    {
        public Switch ToggleSwitch { get; private set; }
        public Label TextLabel { get; private set; }
        public Picker HoursPicker { get; private set; }
        public Picker MinutesPicker { get; private set; }

        public SpecifiedTimesTemplate()
        {
            Padding = SharedStyles.GetThickness16();
            BackgroundColor = SharedStyles.BackgroundColor;

            ColumnSpacing = 5;
            RowSpacing = 0;

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            };
            // Only the label column is star-sized, so it takes all the width left after the switch
            // and both pickers are sized to their content.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Auto) }
            };

            ToggleSwitch = new Switch();

            TextLabel = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                TextColor = SharedStyles.PrimaryTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start
            };

            HoursPicker = new Picker
            {
                BackgroundColor = SharedStyles.BackgroundColor,
                TextColor = SharedStyles.PrimaryTextColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            MinutesPicker = new Picker
            {
                BackgroundColor = SharedStyles.BackgroundColor,
                TextColor = SharedStyles.PrimaryTextColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // One loop fills both pickers: indices 0 to 9 get a leading zero, 10 to 23 go to both,
            // and 24 to 59 go only to minutes, giving 24 hour entries and 60 minute entries. For
            // example, i = 7 adds 07 h and 07 m, while i = 30 adds only 30 m.
            for (int i = 0; i< 60; i++)
            {
                if (i < 10)
                {
                    HoursPicker.Items.Add($"0{i} h");
                    MinutesPicker.Items.Add($"0{i} m");
                }
                else 
                if (i < 24)
                {
                    HoursPicker.Items.Add($"{i} h");
                    MinutesPicker.Items.Add($"{i} m");
                }
                else
                {
                    MinutesPicker.Items.Add($"{i} m");
                }
            }

            // Both pickers start hidden; the cell's TimeEnabled bindings decide their visibility
            // once a context is set.
            HoursPicker.IsVisible = false;
            MinutesPicker.IsVisible = false;

            // Column order is switch, label, hours, minutes, matching the column definitions
            // above; the cell's handlers need these controls to be direct children of this grid.
            Children.Add(ToggleSwitch, 0, 0);
            Children.Add(TextLabel, 1, 0);
            Children.Add(HoursPicker, 2, 0);
            Children.Add(MinutesPicker, 3, 0);
        }
    }
}
