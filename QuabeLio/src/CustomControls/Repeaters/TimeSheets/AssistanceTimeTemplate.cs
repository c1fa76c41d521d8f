/*
 * Builds the visual row for one assistance time entry: a day picker, start and end time labels
 * with a dash between them, a time type picker and a delete button, laid out across six columns
 * with a horizontal line below them. The controls are exposed as properties so the cell hosting
 * this template can attach bindings and event handlers after construction. The template itself
 * sets only layout, colours and picker items.
 */
using SharedUI;
using Xamarin.Forms;
using VelriVex.CustomControls;
using SharedResources.Resources;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedResources.Styles;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
    /// <summary>
    /// The main layout for a single instance of an <see cref="AssistanceTimeViewCell"/> in the <see cref="AssistanceTimesRepeater"/>
    /// </summary>
    internal class AssistanceTimeTemplate : Grid
    {
        /// <summary>
        /// Day, TimeType and DeleteButton can be assigned only inside this class, while the two
        /// time labels can also be reassigned from outside it.
        /// </summary>
        internal Picker Day { get; private set; }
        internal RenritoTimeDateLabel StartTimeDateLabel { get; set; }
        internal RenritoTimeDateLabel EndTimeDateLabel { get; set; }
        internal Picker TimeType { get; private set; }
        internal RenritoImageButton DeleteButton { get; private set; }

        public AssistanceTimeTemplate()
        {
            var fontsize = SharedControls.GetFontsizeMedium();
            // Layout
            Padding = SharedStyles.GetThicknessNone();
            BackgroundColor = SharedStyles.BackgroundColor;
            ColumnSpacing = 0;
            RowSpacing = 0;

            // Grid defininitions
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    // The first row takes all spare height for the controls, and the second,
                    // auto-sized row holds only the divider line added at the end.
                    Height = new GridLength(1, GridUnitType.Star)
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                }
            };

            // Column widths are 60 units fixed for the day picker, then three equally weighted
            // star columns for start time, end time and time type, with auto columns for the dash
            // and the delete button. For example, 300 units left after the fixed and auto columns
            // gives each star column 100.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(60)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(100, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(0, GridUnitType.Auto)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(100, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(100, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(0, GridUnitType.Auto)
                }
            };

            Day = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SharedStyles.BlueMonday
            };

            // StartAndExpand is the horizontal option in effect, so the picker keeps its measured
            // width at the left of its column.
            Day.HorizontalOptions = LayoutOptions.StartAndExpand;
            Day.Title = string.Empty;
            Day.BackgroundColor = SharedStyles.BackgroundColor;
            // Items are added in the order of PickerValues.DayValues, so a selected index is a
            // zero-based position in that list.
            foreach (var entry in PickerValues.DayValues)
            {
                Day.Items.Add(entry);
            }
            // Inside the 60-unit column, the 16 and 8 side margins leave 36 units for the picker
            // itself.
            Day.Margin = new Thickness(16, 8, 8, 8);
            this.AddChild(Day, 0, 0,1,1);

            StartTimeDateLabel = new RenritoTimeDateLabel("", SharedStyles.BlueMonday)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            this.AddChild(StartTimeDateLabel, 0, 1);
 
            var seperateTimeLabel = new Label()
            {
                FontSize = SharedControls.GetFontsizeMedium(),
                Text = " - ",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SharedStyles.BlueMonday
            };
            this.AddChild(seperateTimeLabel, 0, 2);

            EndTimeDateLabel = new RenritoTimeDateLabel("", SharedStyles.BlueMonday)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            this.AddChild(EndTimeDateLabel, 0, 3);

            TimeType = new Picker
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SharedStyles.BlueMonday
            };
            TimeType.Title = string.Empty;
            TimeType.BackgroundColor = SharedStyles.BackgroundColor;
            // Item order defines the selected index: 0 holds the active time type text and 1 holds
            // the waiting time type text.
            TimeType.Items.Add(SharedResource.TextTimesheetTimeTypeActive);
            TimeType.Items.Add(SharedResource.TextTimesheetTimeTypeWaiting);
            this.AddChild(TimeType, 0, 4);

            // The button's image is an icon loaded from a glyph code at size 24. Its margins
            // mirror the day picker's, with 16 on the outer edge.
            DeleteButton = new RenritoImageButton(string.Empty, string.Empty, null,SharedControls.LoadIconAsSource("\uE94B"),24);
            DeleteButton.Margin = new Thickness(8, 8, 16, 8);
            this.AddChild(DeleteButton, 0, 5);

            // With a first index of 1 and a span of 6, the divider fills the auto-sized second row
            // across all six columns.
            this.AddChild(SharedControls.GetLineHorizontal(), 1, 0, 1, 6);
        }
    }
}
