using SharedResources.Styles;
using Xamarin.Forms;

namespace QuabeLio.CustomControls
{
    /// <summary>
    /// A label that looks like a link. It throws a Clicked event that we can  catch in the constructor. 
    /// </summary>
    internal class RenritoClickableLabel : Label
    {
        /// <summary>
        /// Color defaults to the primary text color when none is given.
        /// </summary>
        public RenritoClickableLabel(string labelText, Color? textColor = null)
        {
            textColor = textColor ?? SharedStyles.PrimaryTextColor;

            TapGestureRecognizer instructionTapGesture = new TapGestureRecognizer();
            // The tap handler takes no arguments, so subscribers cannot tell which label raised
            // Clicked when several share a handler.
            instructionTapGesture.Tapped += (s, e) => { Control_Clicked(); };

            GestureRecognizers.Add(instructionTapGesture);

            TextColor = textColor.Value;
            Text = labelText;

            FontSize = SharedStyles.GetFontSize(NamedSize.Small, typeof(Label));
        }

        public delegate void ItemTappedHandler();

        public event ItemTappedHandler Clicked;

        private void Control_Clicked()
        {
            Clicked?.Invoke();
        }
    }
}
