/*
 * Lays out one visit row as a grid. The start and end time labels sit on either side of a dash in
 * a middle row framed by 16-unit padding rows and columns, followed by two full-width spacers at
 * the bottom. VisitCell binds the labels' text and listens for their clicks. Its click handler
 * depends on each label's Parent being this grid and on the grid's Parent being a VisitRepeater.
 */
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.VisitRepeaters
{
    public class VisitTemplate : Grid
    {
        internal RenritoTimeDateLabel StartTimeDateLabel { get; set; }
        internal RenritoTimeDateLabel EndTimeDateLabel { get; set; }


        public VisitTemplate()
        {
            BackgroundColor = SharedStyles.BackgroundColor;
            ColumnSpacing = 5;
            RowSpacing = 0;

            // The rows are 16 units of top padding, a star row for the times, 16 units of bottom
            // padding, a 1-unit row and an auto row; the spacers fill the last two.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{
                    Height = new GridLength(16),
                },
                new RowDefinition {
                    Height = new GridLength(1, GridUnitType.Star),
                },
                new RowDefinition
                {
                    Height = new GridLength(16),
                },
                new RowDefinition
                {
                    Height = new GridLength(1),
                },
                new RowDefinition
                {
                    Height = new GridLength(0, GridUnitType.Auto),
                },
            };

            // The columns are 16-unit edges, auto columns sized to the start and end labels, and
            // three equal star columns sharing the rest. With 300 units left after the others and
            // the 5-unit column spacing, the dash column and the two empty trailing columns get
            // 100 each, so the end label sits left of centre.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(16),
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Auto)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Auto),
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },
                new ColumnDefinition
                {
                    Width = new GridLength(16),
                },

            };
            var seperateTimeLabel = new Label()
            {
                Text = "-",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            StartTimeDateLabel = new RenritoTimeDateLabel("26 jun 12:11", SharedStyles.BlueMonday)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            EndTimeDateLabel = new RenritoTimeDateLabel("26 jun 12:45", SharedStyles.BlueMonday)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The labels must stay direct children of this grid, because VisitCell's click handler
            // finds the template through the label's Parent.
            Children.Add(StartTimeDateLabel, 1, 1);
            Children.Add(seperateTimeLabel, 2, 1);
            Children.Add(EndTimeDateLabel, 3, 1);
            // Grid.Add takes left, right, top and bottom here. This spacer spans columns 0 to 6 in
            // the 1-unit row 3, and the next one spans the same columns in the auto row 4.
            Children.Add(SharedControls.GetSpacerLarge(), 0, 7, 3, 4);
            Children.Add(SharedControls.GetSpacerLarge(), 0, 7, 4, 5);
        }
    }
}
