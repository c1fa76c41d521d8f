/*
 * Builds a popup page that shows a map of a view model's target beneath a header holding a pin
 * icon, the target name, the latest position update text and a close icon. The MapController's
 * target location is bound to the view model's TargetPositions, while the header labels and pin
 * icon bind to the controller itself for visibility and the update time. Tapping the pin icon
 * refocuses the map on the target, and tapping the close icon pops the popup through the app's
 * navigation service. All views are built in the constructor, so initialization has no further
 * work.
 */
using EXPOSED_AutomationIds = SharedResources.AutomationIds.AutomationIds;
using EXPOSED_Images = SharedResources.Images.SharedImages;
using EXPOSED_Styles = SharedResources.Styles.SharedStyles;
using SharedUI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using SharedUI.Helpers;
using EXPOSED_Resources = SharedResources.Resources.SharedResource;
using CleanUp = System.Collections.Generic.IEnumerable<Xamarin.Forms.View>;

namespace SharedUI.Maps.Layouts
{
    public class FullscreenMap : AbstractPopupPage
    {
        private MapController Map { get; set; } = new(true, true, false);

        /// <summary>
        /// A null, empty or whitespace customAutomationId falls back to the shared full-screen map
        /// page automation id.
        /// </summary>
        public FullscreenMap(IMapViewModel mapViewModel, string customAutomationId = "") : base(
            string.IsNullOrWhiteSpace(customAutomationId) ? EXPOSED_AutomationIds.Shared.FullScreenMap.Page : customAutomationId)
        {

            // Background taps are turned off, leaving the close icon's tap handler to pop the
            // page.
            CloseWhenBackgroundIsClicked = false;
            // TargetName is copied once from the view model rather than bound, so later changes to
            // it are not picked up here or by the name label.
            Map.TargetName = mapViewModel.TargetName;

            // The binding path resolves against the view model once it becomes the map's
            // BindingContext on the next line.
            Map.SetBinding(MapController.TargetLocationProperty, new Binding(nameof(IMapViewModel.TargetPositions)));
            Map.BindingContext = mapViewModel;
            // FillAndExpand lets the map, added last to the stack, take all vertical space left
            // below the header.
            Map.VerticalOptions = LayoutOptions.FillAndExpand;

            var content = new StackLayout()
            {
                Spacing = 0,
                Margin = 0,
                BackgroundColor = EXPOSED_Styles.SnowWhite,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var topNavStack = new Grid()
            {
                Padding = new Thickness(16D, 8D, 16D, 8D),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.Transparent,
            };

            // The Auto outer columns size to the icons and the Star middle column takes the
            // remaining width for the labels, whose two Auto rows stack the target name above the
            // update text.
            topNavStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
            topNavStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            topNavStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });

            topNavStack.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
            topNavStack.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });

            var imageIconTapGesture = new TapGestureRecognizer();
            imageIconTapGesture.Tapped += FocusImageEvent_Tapped;

            var imageViewIcon = new Image()
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = EXPOSED_Styles.GetThickness08(false, false, true, false),
                Source = SharedControls.LoadImageSource(EXPOSED_Images.DefaultMapIconPin),
                GestureRecognizers = { imageIconTapGesture }
            };
            // The path is evaluated against the MapController set as BindingContext, so the pin
            // icon hides whenever the controller reports its target as unsupported; the two labels
            // below use the same rule.
            imageViewIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Map.IsTargetSupported)));
            imageViewIcon.BindingContext = Map;
            topNavStack.AddChild(imageViewIcon, 0, 0, 2, 1);

            var tvTargetName = new Label()
            {
                TextColor = EXPOSED_Styles.PrimaryTextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = EXPOSED_Styles.GetFontSize(NamedSize.Medium, typeof(Label))
            };
            tvTargetName.Text = mapViewModel.TargetName;
            tvTargetName.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Map.IsTargetSupported)));
            tvTargetName.BindingContext = Map;

            topNavStack.Children.Add(tvTargetName, 1, 0);

            var tvPositionUpdate = new Label()
            {
                TextColor = EXPOSED_Styles.PrimaryTextColor,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // The resource string serves as a String.Format pattern with the controller's
            // CreatedAt value as its argument.
            tvPositionUpdate.SetBinding(Label.TextProperty,
                    new Binding(nameof(Map.CreatedAt), stringFormat: EXPOSED_Resources.TextLatestPositionUpdateSince));
            tvPositionUpdate.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Map.IsTargetSupported)));
            tvPositionUpdate.BindingContext = Map;

            topNavStack.Children.Add(tvPositionUpdate, 1, 1);

            var closeIconTapGesture = new TapGestureRecognizer();
            closeIconTapGesture.Tapped += PopIconEvent_Tapped;

            var closeIconView = new Image()
            {
                Margin = EXPOSED_Styles.GetThickness08(true, false, false, false),
                HorizontalOptions = LayoutOptions.Center,
                Source = SharedControls.LoadIconAsSource("\uE911", EXPOSED_Styles.JackBlack, 24D),
                GestureRecognizers = { closeIconTapGesture }
            };

            topNavStack.AddChild(closeIconView, 0, 2, 2, 1);

            content.Children.Add(topNavStack);
            content.Children.Add(Map);

            // The result of GetFrame, with a 16-unit margin and corner radius and filling both
            // directions, becomes the page content, so the map appears as a rounded card inset
            // from the screen edges.
            var frame = content.GetFrame();
            frame.Margin = 16D;
            frame.CornerRadius = 16F;
            frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            frame.VerticalOptions = LayoutOptions.FillAndExpand;
            Content = frame;
        }

        private void FocusImageEvent_Tapped(object? sender, System.EventArgs e) => Map.FocusOnTarget();
        private async void PopIconEvent_Tapped(object? sender, System.EventArgs e)
        {
            // WaitForPageToPop is set before the pop is awaited, not after it completes.
            WaitForPageToPop.Set();

            await SharedAppUI.Current.NavigationService.PopPopupAsync(true);
        }

        public override void CleanUpPage()
        {

        }

        /// <summary>
        /// No asynchronous loading is needed because the constructor has already built every view,
        /// so a completed task is returned.
        /// </summary>
        public override System.Threading.Tasks.Task InitializePage()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
