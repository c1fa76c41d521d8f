/*
 * A clipped, shadowless frame in the given color, shaped as a circle or rounded rectangle. It
 * holds a centered image that stays empty unless an icon source is passed.
 */
using System;
using Xamarin.Forms;

namespace SharedUI.Controls.Layouts
{
    public class RoundIconWithBorderLayout : Frame
    {
        public RoundIconWithBorderLayout(Color frameColor, FontImageSource icon = null, float heightRequest = 40, float widthRequest = 40)
        {
            Padding = 0;
            BackgroundColor = frameColor;
            IsClippedToBounds = true;
            HasShadow = false;

            // Half the smaller side gives a full circle when the sides match. 40 by 40 gives
            // radius 20; 40 by 60 also gives 20, rounding only the short ends.
            float cornerRadius = Math.Min(heightRequest, widthRequest);
            CornerRadius = cornerRadius / 2;
            HeightRequest = heightRequest;
            WidthRequest = widthRequest;

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;

            Icon = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            if (icon != null)
            {
                Icon.Source = icon;
            }

            Content = Icon;
        }

        public Image Icon { get; }
    }
}
