/*
 * Base button for shared dialogs. It takes its background and text colours from shared styles and
 * rounds its corners, with a radius of 25 on iOS and 50 on other platforms.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls.Buttons
{
    public class RenritoButton : Button
    {
        #region Public Constructors

        public RenritoButton() : base()
        {
            BackgroundColor = SharedStyles.BackgroundColor;
            TextColor = SharedStyles.PrimaryTextColor;
            if (Device.RuntimePlatform == Device.iOS)
            {
                CornerRadius = 25;
            }
            else
            {
                CornerRadius = 50;
            }
        }

        #endregion Public Constructors
    }
}
