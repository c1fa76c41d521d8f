using SharedResources.Resources;
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls.Buttons
{
    /// <summary>
    /// Button for the "Yes" answer: light text on a blue fill, overriding the base colours set in
    /// the RenritoButton constructor.
    /// </summary>
    public class PositiveRenritoButton : RenritoButton
    {
        #region Public Constructors

        public PositiveRenritoButton() : base()
        {
            Text = SharedResource.TextYes;
            TextColor = SharedStyles.PrimaryTextColorLight;
            BackgroundColor = SharedStyles.BlueMonday;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        #endregion Public Constructors
    }
}
