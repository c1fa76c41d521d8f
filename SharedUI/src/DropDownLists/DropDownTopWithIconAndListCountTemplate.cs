/*
 * Drop-down header that shows an icon, a title, a separator dot and a bold red count in one
 * horizontal row. The whole row is a single StackLayout in column 0, so AddStatusIcon counts one
 * child and places the status icons in column 1. Icon, TextLabel and CountLabel are public so
 * callers can change them after construction, and no tap-specific behavior is added.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.DropDownLists
{
    public class DropDownTopWithIconAndListCountTemplate : AbstractDropDownTemplate
    {
        public Image Icon { get; private set; }
        public Label TextLabel { get; private set; }
        public Label CountLabel { get; private set; }

        public DropDownTopWithIconAndListCountTemplate(string title)
        {
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(5, GridUnitType.Star)
            });

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 8
            };

            Icon = SharedControls.LoadIconAsImage("\uE909",
                SharedStyles.PidgeonGray, 24);
            stackLayout.Children.Add(Icon);

            TextLabel = SharedControls.GetLabel(title);
            TextLabel.Margin = SharedStyles.GetThickness16(false, true, false, true);
            TextLabel.TextColor = SharedStyles.PrimaryTextColor;
            TextLabel.HorizontalOptions = LayoutOptions.Start;
            stackLayout.Children.Add(TextLabel);

            stackLayout.Children.Add(SharedControls.GetLabel("∙"));

            // Initialised with the same title string as TextLabel, so it shows the title until its
            // Text is set to something else.
            CountLabel = SharedControls.GetLabel(title);
            CountLabel.BackgroundColor = Color.Transparent;
            CountLabel.TextColor = SharedStyles.TomatoRed;
            CountLabel.FontAttributes = FontAttributes.Bold;
            CountLabel.HorizontalTextAlignment = TextAlignment.Center;
            CountLabel.HorizontalOptions = LayoutOptions.Center;
            stackLayout.Children.Add(CountLabel);

            // The row goes into the grid as one child before AddStatusIcon, which keeps the icon
            // column index at 1.
            Children.Add(stackLayout, 0, 0);

            AddStatusIcon();
        }

        protected override void OnTapped()
        {
        }
    }
}
