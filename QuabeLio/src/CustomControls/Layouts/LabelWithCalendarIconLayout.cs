/*
 * Builds a borderless, pill-shaped frame with a corner radius of 16 on a BlueMonday12 background,
 * holding a 16-point icon and a label side by side. Only the label is exposed, through Label, so
 * callers set its text; the icon is fixed.
 */
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    public class LabelWithCalendarIconLayout : RoundFrame
    {
        public LabelWithCalendarIconLayout()
        {
            CornerRadius = 16.0f;
            HasShadow = false;
            BackgroundColor = SharedStyles.BlueMonday12;

            Image image = new Image()
            {
                Source = SharedControls.LoadIconAsSource("\ue910", SharedStyles.RenritoBlue, 16.0)
            };

            Label label = new Label() { TextColor = SharedStyles.AppThemeColor, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };

            // The same label instance is stored in the property and added to the row below, so
            // text set through Label appears inside the frame.
            Label = label;

            StackLayout content = new StackLayout()
            {
                Spacing = 8.0,
                Padding = new Thickness(left: 16.0,
                top: 4.0,
                right: 16.0,
                bottom: 4.0),
                Orientation = StackOrientation.Horizontal
            };

            content.Children.Add(image);

            content.Children.Add(label);

            Content = content;
        }

        public Label Label { get; }
    }
}
