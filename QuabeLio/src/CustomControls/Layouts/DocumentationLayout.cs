/*
 * Builds a tappable documentation row inside a RoundFrame: a medium-size label that stretches
 * across and an image at the end, both placed in a CommandStackLayout that holds the given
 * command. The frame has no public members other than its constructor, so its behavior comes from
 * the command passed in.
 */
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    class DocumentationLayout : RoundFrame
    {
        public DocumentationLayout(Command command)
        {
            // Despite its name, this is a horizontal stack, with padding of 16 on the left and 8
            // on the other sides.
            CommandStackLayout grid = new CommandStackLayout()
            {
                BackgroundColor = SharedStyles.BackgroundColor,
                Padding = new Thickness(16, 8, 8, 8),
                Orientation = StackOrientation.Horizontal,
                Command = command
            };

            // FillAndExpand lets the label take the spare width, which pushes the image to the
            // right end.
            grid.Children.Add(new Label()
            {
                Text = SharedResources.Resources.SharedResource.ButtonDocumentation,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = SharedStyles.PrimaryTextColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            });
            grid.Children.Add(new Image() { Source = SharedUI.SharedControls.LoadImageSource(QuabeLio.Appearance.DalviDexImages.ClientDocumentation), HorizontalOptions = LayoutOptions.End });

            Content = grid;

            // The automation id is set on the outer frame, not on the inner stack.
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.DalviDexShared.OpenValmedorDocumentationButton);
        }
    }
}
