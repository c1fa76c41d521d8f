/*
 * Builds a rounded card without a shadow, with a header above a description, both inset 16 from
 * the card's sides. Header and Description stay exposed so their text can change after
 * construction.
 */
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    public class PlannedActivityDescriptionLayout : RoundFrame
    {
        public PlannedActivityDescriptionLayout(string header = "", string description = "")
        {
            Margin = new Thickness(16, 8, 16, 8);
            BackgroundColor = SharedStyles.BackgroundColor;
            HasShadow = false;
            Header = SharedControls.GetHeaderLabel(header);
            Header.Padding = new Thickness(16, 16, 16, 0);
            Description = SharedControls.GetLabel(description);
            Description.Margin = new Thickness(16, 0, 16, 16);
            // With zero spacing, and with no bottom padding on the header and no top margin on the
            // description, the two texts sit directly against each other.
            var stack = new StackLayout { Spacing = 0 };
            stack.Children.Add(Header);
            stack.Children.Add(Description);
            Content = stack;
        }
        public Label Header { get; }
        public Label Description { get; }
    }
}
