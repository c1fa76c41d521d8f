using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    /// <summary>
    /// Adds two image slots to the header segment.
    /// </summary>
    public class InformationSegmentWithHeaderAndIcons : InformationSegmentWithHeader
    {
        public Image Icon { get; private set; }
        public Image OptionalIcon { get; private set; }

        /// <summary>
        /// The header and information move to a middle column, between the icon on the left and
        /// the optional icon on the right; a slot without a source stays empty.
        /// </summary>
        public InformationSegmentWithHeaderAndIcons(string header, string information, ImageSource icon = null, ImageSource optionalIcon = null, bool reverseTextFont = false)
            : base(header, information, reverseTextFont)
        {
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)},
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)},
            };

            SetColumn(Header, 1);
            SetColumn(Information, 1);

            if (icon != null)
            {
                Icon = SharedControls.LoadIconAsImage(icon);
                Children.Add(Icon, 0, 1, 0, 2);
            }

            if (optionalIcon != null)
            {
                OptionalIcon = SharedControls.LoadIconAsImage(optionalIcon);
                Children.Add(OptionalIcon, 2, 3, 0, 2);
            }
        }
    }
}
