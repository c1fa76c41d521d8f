/*
 * Lays out one break row as a single-row grid, with start label, dash and end label side by side
 * in the left column and a delete icon button in a fixed 56-unit right column. The empty middle
 * star column takes the leftover width, so the button sits at the right edge. The labels and
 * button are exposed as properties so other code can fill or wire them.
 */
using SharedResources.Styles;

using SharedUI;
using VelriVex.CustomControls;

using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.BreakRepeaters {
    public class BreakTemplate : Grid {
        #region properties

        internal RenritoTimeDateLabel StartTimeDateLabel {
            get; set;
        }
        internal RenritoTimeDateLabel EndTimeDateLabel {
            get; set;
        }

        internal RenritoImageButton DeleteButton {
            get;
            private set;
        }

        #endregion

        #region constructors

        public BreakTemplate() {
            Padding = new Thickness(16, 8, 16, 8);
            BackgroundColor = SharedStyles.BackgroundColor;

            ColumnSpacing = 4;
            RowSpacing = 0;

            // A single auto-height row, so the row is as tall as its tallest child.
            RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            };


            // The columns are auto for the time stamps, star for leftover space and 56 absolute
            // for the delete button; nothing is placed in the star column.
            ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(56, GridUnitType.Absolute) }
            };

            StackLayout timeStampContainer = SharedControls.GetStackLayout();
            timeStampContainer.Orientation = StackOrientation.Horizontal;
            Label dash = new Label {
                Text = "  -  ",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The text passed here is a fixed sample, so the label shows it until other code
            // changes it.
            StartTimeDateLabel = new RenritoTimeDateLabel("26 jun 12:11", SharedStyles.BlueMonday) {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };


            EndTimeDateLabel = new RenritoTimeDateLabel("26 jun 12:45", SharedStyles.BlueMonday) {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // This is an icon-only button with empty texts and a 24-unit icon; FillAndExpand gives
            // it the full row height as a tap area, and End keeps it against its column's right
            // edge.
            DeleteButton = new RenritoImageButton(string.Empty, string.Empty, null, SharedUI.SharedControls.LoadIconAsSource("\uE94B", null, 24), 24, 0) {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End
            };

            timeStampContainer.Children.Add(StartTimeDateLabel);
            timeStampContainer.Children.Add(dash);
            timeStampContainer.Children.Add(EndTimeDateLabel);


            // Children.Add takes the column first and then the row, so the time stamps go to
            // column 0 and the button to column 2.
            Children.Add(timeStampContainer, 0, 0);

            Children.Add(DeleteButton, 2, 0);

        }
        #endregion


    }
}
