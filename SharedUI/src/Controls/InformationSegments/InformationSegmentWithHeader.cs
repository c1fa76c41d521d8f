/*
 * A two-row segment with a header label on top and an information label filling the rest. By
 * default the header is medium-size and primary-colored, and the information small and
 * secondary-colored. reverseTextFont swaps the two styles, because each label passes the flag or
 * its negation to the same pair of style helpers.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public class InformationSegmentWithHeader : AbstractSegment
    {
        public InformationSegmentWithHeader(string header, string information, bool reverseTextFont = false)
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            };

            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
            };

            // With reverseTextFont false, the header gets GetFontSize(true) and
            // GetTextColor(true), which is Medium and primary.
            Header = new Label
            {
                FontSize = GetFontSize(!reverseTextFont),
                Text = header,
                TextColor = GetTextColor(!reverseTextFont)
            };

            Information = new Label
            {
                FontSize = GetFontSize(reverseTextFont),
                Text = information,
                TextColor = GetTextColor(reverseTextFont)
            };

            Children.Add(Header);
            Children.Add(Information, 0, 1);
        }

        public Label Information { get; private set; }

        public Label Header { get; private set; }

        /// <summary>
        /// Here true picks Medium and false picks Small. The name matches the constructor flag only
        /// for the information label.
        /// </summary>
        double GetFontSize(bool reverseTextFont)
        {
            return Device.GetNamedSize(reverseTextFont ? NamedSize.Small : NamedSize.Medium, typeof(Label));
        }

        Color GetTextColor(bool reverseTextFont)
        {
            return reverseTextFont ? SharedStyles.SecondaryTextColor : SharedStyles.PrimaryTextColor;
        }
    }
}
