/*
 * A one-cell segment showing a single medium-size line of text that is cut off at the end when too
 * long. Subclasses reuse the Information label and redefine the grid around it.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public class InformationSegment : AbstractSegment
    {
        public Label Information { get; private set; }

        public InformationSegment(string information)
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            };
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
            };

            Information = new Label();
            Information.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            Information.Text = information;
            Information.TextColor = SharedStyles.PrimaryTextColor;
            Information.VerticalOptions = LayoutOptions.Center;
            Information.LineBreakMode = LineBreakMode.TailTruncation;

            // Added without a row or column, so it lands in cell 0,0. Subclasses that add columns
            // must place it again.
            Children.Add(Information);
        }

    }
}
