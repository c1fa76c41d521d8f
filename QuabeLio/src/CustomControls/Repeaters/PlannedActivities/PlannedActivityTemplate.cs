/*
 * Lays out one planned activity as a two-row grid. The resource name and the activity time share
 * the top row. Below them, a details stack fills a full-width row and holds the services list and
 * an italic description, each preceded by a horizontal line. The controls are created here and
 * exposed through properties with private setters, so PlannedActivityCell can bind them after
 * construction.
 */
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Repeaters.SimpleTextRepeater;
using SharedUI.Helpers;
using Xamarin.Forms;
using static SharedUI.SharedControls;

namespace QuabeLio.CustomControls.Repeaters.PlannedActivities
{
    internal class PlannedActivityTemplate : Grid
    {
        internal Label ResourceName { get; private set; }
        internal SimpleTextRepeater Services { get; private set; }
        internal Label ActivityTime { get; private set; }
        internal Label Description { get; private set; }
        internal StackLayout DetailsLayout { get; private set; }

        public PlannedActivityTemplate()
        {
            BackgroundColor = SharedStyles.BackgroundColor;
            Padding = SharedStyles.GetThicknessNone();

            ColumnSpacing = 0;

            // The first row is star-sized and the second auto-sized, so the details row takes only
            // the height its content needs and shrinks away when the stack is hidden.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
            };

            // An auto first column fits the resource name, and a star second column lets the time
            // move to the right edge through EndAndExpand.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)},
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
            };

            ResourceName = new Label
            {
                FontSize = SharedControls.GetFontsizeLarge(),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = SharedStyles.GetThickness16(true, true, false, true)
            };

            ActivityTime = new Label
            {
                FontSize = SharedControls.GetFontsizeMedium(),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = SharedStyles.GetThickness16(false, true, true, true)
            };

            // The cell binds this repeater's ItemsSource to PlannedServices.
            Services = new SimpleTextRepeater
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            Description = new Label
            {
                FontSize = SharedControls.GetFontsizeMedium(),
                FontAttributes = FontAttributes.Italic,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(16, 8, 16, 8)
            };

            DetailsLayout = GetStackLayout();
            DetailsLayout.Orientation = StackOrientation.Vertical;
            DetailsLayout.Children.Add(GetLineHorizontal());
            DetailsLayout.Children.Add(Services);
            DetailsLayout.Children.Add(GetLineHorizontal());
            DetailsLayout.Children.Add(Description);

            Children.Add(ResourceName, 0, 0);
            Children.Add(ActivityTime, 1, 0);
            // Columns 0 to 2 and rows 1 to 2 make the details span both columns of the second row.
            Children.Add(DetailsLayout, 0, 2, 1, 2);
        }
    }
}
