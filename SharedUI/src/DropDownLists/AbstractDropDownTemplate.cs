/*
 * Base grid for the header row of a drop-down: it sets the shared height, spacing, padding and
 * colors, and attaches a tap recognizer. Subclasses add their own content columns and then call
 * AddStatusIcon, which places a collapsed and an expanded icon in the next column. A tap is
 * handled only once something subscribes to OnClick. It then runs the subclass hook, flips
 * IsToggled and the two icons, raises OnClick and shows the tapping color until the delay ends.
 */
using System;
using System.Threading.Tasks;
using SharedResources.Styles;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace SharedUI.DropDownLists
{
    public abstract class AbstractDropDownTemplate : Grid
    {
        protected TapGestureRecognizer tapRecognizer;
        private readonly int secondaryColorTimer;

        internal Image CollapsedStatusIcon { get; private set; } = new Image();
        internal Image ExpandedStatusIcon { get; private set; } = new Image();
        
        private Color NormalColor { get; set; }
        private Color TappingColor { get; set; }

        public event EventHandler OnClick;

        public bool IsToggled { get; protected set; }

        protected AbstractDropDownTemplate()
        {
            MinimumHeightRequest = 48;

            NormalColor = SharedStyles.BackgroundColor;
            TappingColor = SharedStyles.BackgroundGrayColor;

            ColumnSpacing = 16;
            RowSpacing = 0;

            IsToggled = false;

            Padding = SharedStyles.GetThickness16(true, false, true, false);
            BackgroundColor = NormalColor;

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                }
            };

            tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += TapRecognizer_Tapped;
            GestureRecognizers.Add(tapRecognizer);
        }

        /// <summary>
        /// Uses the current child count as the new column index, so it must run after the subclass
        /// has added exactly one child per content column. With one title label already added, both
        /// icons land in column 1. The icons share that single cell, and only one of them is
        /// visible at a time.
        /// </summary>
        protected void AddStatusIcon()
        {
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            CollapsedStatusIcon = SharedControls.LoadIconAsImage("\uE915",
                SharedStyles.PidgeonGray, 24);
            CollapsedStatusIcon.HorizontalOptions = LayoutOptions.End;
            CollapsedStatusIcon.VerticalOptions = LayoutOptions.Center;

            ExpandedStatusIcon = SharedControls.LoadIconAsImage("\uE916",
                SharedStyles.PidgeonGray, 24);
            ExpandedStatusIcon.HorizontalOptions = LayoutOptions.End;
            ExpandedStatusIcon.VerticalOptions = LayoutOptions.Center;
            ExpandedStatusIcon.IsVisible = false;

            var colIndex = Children.Count;
            Children.Add(CollapsedStatusIcon, colIndex, 0);
            Children.Add(ExpandedStatusIcon, colIndex, 0);
        }

        protected abstract void OnTapped();

        private async void TapRecognizer_Tapped(object sender, EventArgs e)
        {
            // With no OnClick subscriber a tap does nothing at all, not even the toggle;
            // DropdownList subscribes in its constructor, which is what makes a header react.
            if (OnClick != null)
            {
                OnTapped();

                // IsToggled and the icon visibility flip together on every handled tap, so the
                // expanded icon shows exactly while IsToggled is true.
                IsToggled = !IsToggled;

                CollapsedStatusIcon.IsVisible = !CollapsedStatusIcon.IsVisible;
                ExpandedStatusIcon.IsVisible = !ExpandedStatusIcon.IsVisible;

                BackgroundColor = TappingColor;
                OnClick(sender, e);

                await Task.Delay(secondaryColorTimer);

                BackgroundColor = NormalColor;
            }
        }
    }
}
