/*
 * Framed preview of a map that opens a fullscreen map popup when the map or the area below it is
 * tapped. The map's target location is bound to the view model's TargetPositions. The last-update
 * text and the pin image bind to properties of the map controller itself. Tapping the pin image
 * refocuses the map on its target. A flag keeps a second fullscreen popup from opening until the
 * first one has been closed.
 */
using System;
using System.Threading.Tasks;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SharedUI.Maps.Layouts
{
    public class PreviewMap : Frame
    {
        private readonly IMapViewModel mapViewModel;

        /// <summary>
        /// Set while a fullscreen popup is open; PushFullsizeMap both checks it and resets it.
        /// </summary>
        private bool isShowingFullScreenMap;

        private MapController Map { get; set; } = new MapController(false, true, true);

        public PreviewMap(IMapViewModel mapViewModel)
        {
            this.mapViewModel = mapViewModel;
            // TargetName is copied once here rather than bound, so later changes on the view model
            // do not reach the map.
            Map.TargetName = mapViewModel.TargetName;
            Map.SetBinding(MapController.TargetLocationProperty,
                new Binding("TargetPositions"));
            // The map's binding context is the view model, so the TargetPositions binding above
            // resolves against it.
            Map.BindingContext = mapViewModel;

            Padding = SharedStyles.GetThicknessNone();
            BorderColor = SharedStyles.SilverTsunami;

            var tapRegognizer = new TapGestureRecognizer();
            tapRegognizer.Tapped += TapRegognizer_Tapped;

            Map.MapTapped += Map_MapClicked;

            var stackLayout = new StackLayout
            {
                Margin = SharedStyles.GetThicknessNone(),
                Padding = SharedStyles.GetThicknessNone(),
                Spacing = 0,
                BackgroundColor = SharedStyles.SnowWhite
            };
            // Taps on this stack and the map's MapTapped event both lead to PushFullsizeMap.
            stackLayout.GestureRecognizers.Add(tapRegognizer);

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = 16,
                BackgroundColor = Color.Transparent
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0, GridUnitType.Auto)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0, GridUnitType.Auto)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0, GridUnitType.Auto)
            });
            var fullscreenTextStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal
            };

            fullscreenTextStack.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = SharedControls.LoadIconAsSource("\uE956",
                    SharedStyles.PidgeonGray, 16)
            });

            fullscreenTextStack.Children.Add(new Label
            {
                TextColor = SharedStyles.PrimaryTextColor,
                Text = SharedResource.TextOpenBiggerMan
            });

            var lastUpdateText = new Label
            {
                TextColor = SharedStyles.PrimaryTextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label))
            };
            // CreatedAt and IsTargetSupported are read from the map controller, not the view
            // model, because the label's binding context is set to Map below; the resource string
            // formats the timestamp.
            lastUpdateText.SetBinding(Label.TextProperty,
                new Binding("CreatedAt", stringFormat: SharedResource.TextLatestPositionUpdateSince));
            lastUpdateText.SetBinding(IsVisibleProperty, new Binding("IsTargetSupported"));
            lastUpdateText.BindingContext = Map;

            grid.Children.Add(fullscreenTextStack, 0, 0);
            grid.Children.Add(lastUpdateText, 0, 1);

            var focusImageEvent = new TapGestureRecognizer();
            focusImageEvent.Tapped += FocusImageEvent_Tapped;

            var image = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = SharedStyles.GetThickness16(true, false, false, false),
                Source = SharedControls.LoadImageSource(SharedResources.Images.SharedImages.DefaultMapIconPin)
            };
            image.GestureRecognizers.Add(focusImageEvent);
            image.SetBinding(IsVisibleProperty, new Binding("IsTargetSupported"));
            // The pin image is hidden together with the update text whenever the map reports that
            // the target is unsupported.
            image.BindingContext = Map;

            grid.AddChild(image, 0, 1, 2, 1);

            stackLayout.Children.Add(Map);
            stackLayout.Children.Add(grid);

            Content = stackLayout;
        }

        private void FocusImageEvent_Tapped(object sender, EventArgs e)
        {
            Map.FocusOnTarget();
        }

        private async void Map_MapClicked(object sender, MapClickedEventArgs e)
        {
            await PushFullsizeMap();
        }

        private async void TapRegognizer_Tapped(object sender, EventArgs e)
        {
            await PushFullsizeMap();
        }

        private async Task PushFullsizeMap()
        {
            // Repeated taps while a popup is open return here, so at most one fullscreen map is
            // pushed at a time.
            if (isShowingFullScreenMap) return;
            isShowingFullScreenMap = true;

            var fullscreenMap = new FullscreenMap(mapViewModel);
            await fullscreenMap.InitializePage();
            await SharedAppUI.Current.NavigationService.PushPopupAsync(fullscreenMap);
            // Waiting on the handle inside Task.Run blocks a thread-pool thread instead of the UI
            // thread. The flag is cleared only after the popup signals that it was popped.
            await Task.Run(() => { return fullscreenMap.WaitForPageToPop.WaitOne(); });

            isShowingFullScreenMap = false;
        }
    }
}
