/*
 * Button for the "No" answer. It keeps the base colours, takes its text from shared resources,
 * adds a 1-unit dark border and fills the horizontal space.
 */
using SharedResources.Resources;
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls.Buttons
{
    public class NegativeRenritoButton : RenritoButton
    {
        #region Public Constructors

        public NegativeRenritoButton() : base()
        {
            Text = SharedResource.TextNo;
            BorderColor = SharedStyles.JackBlack87;
            BorderWidth = 1;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        #endregion Public Constructors
    }
}
