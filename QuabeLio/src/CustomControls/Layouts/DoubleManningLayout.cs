/*
 * Builds a borderless rounded frame holding one horizontal row: a 24-point icon, a medium label
 * that fills the middle, and a switch at the end. The switch is exposed through
 * DoubleManningSwitch so callers can read its state or handle its toggling. The frame itself
 * handles no input.
 */
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    public class DoubleManningLayout : RoundFrame
    {
        public DoubleManningLayout()
        {
            HasShadow = false;

            DoubleManningSwitch = new Switch()
            {
                Margin = 0.0
            };
            // The automation id goes on the switch, so UI tests address the toggle directly rather
            // than the frame.
            DoubleManningSwitch.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.DoubleManningButton);

            StackLayout stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SharedStyles.BackgroundColor,
                Padding = new Thickness(left: 16, top: 8, right: 16, bottom: 8),
                Spacing = 16
            };
            stackLayout.Children.Add(SharedControls.LoadIconAsImage("\ue94c", null, 24.0));
            stackLayout.Children.Add(new Label() { Text = SharedResource.ButtonDoubleStaff, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = SharedStyles.PrimaryTextColor, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center});
            stackLayout.Children.Add(DoubleManningSwitch);

            Content = stackLayout;
        }

        /// <summary>
        /// This property is getter-only and assigned once in the constructor, so callers always
        /// reach the same switch that sits in the row.
        /// </summary>
        public Switch DoubleManningSwitch { get; }
    }
}
