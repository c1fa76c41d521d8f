using SharedCore.Logging;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.VisitRepeaters
{
    /// <summary>
    /// A <see cref="Xamarin.Forms.ViewCell"/> for the <see cref="VisitRepeater"/>
    /// </summary>
    internal class VisitCell : ViewCell
    {
        private const string DEBUG_TAG = nameof(VisitCell);


        /// <summary>
        /// Both time labels share one click handler; the handler works out which item was tapped
        /// from the visual tree.
        /// </summary>
        public VisitCell()
        {
           
            var template = new VisitTemplate();

            // Binds the time labels
            template.StartTimeDateLabel.Clicked += TimeDateLabel_Clicked;
            template.EndTimeDateLabel.Clicked += TimeDateLabel_Clicked;

            template.StartTimeDateLabel.SetAutomationBinding("TestAutomationId", null);
            template.StartTimeDateLabel.SetBinding(Label.TextProperty,"StartTime");
            template.EndTimeDateLabel.SetBinding(Label.TextProperty, "EndTime");

            // Assigns the template to the cell
            View = template;
        }

        /// <summary>
        /// Event raised when the date/time labels are clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void TimeDateLabel_Clicked(object sender, object data)
        {
            // Event is in the TimeDateLabel and has to go via the template to the repeater to trigger the DateTimeView
            if (sender is RenritoTimeDateLabel receivedSender 
                    && receivedSender.Parent is VisitTemplate visitTemplate 
                    && visitTemplate.Parent is VisitRepeater repeater 
                    && (visitTemplate.BindingContext is VisitItem visitItem))
            {
                // Returns early so the warning is logged only when the chain of parents or the
                // binding context does not match.
                repeater.OnEditDateTime(visitTemplate, visitItem);
                return;
            }
            // If null, then one of the items above was null
            Logger.Warn(DEBUG_TAG, "Tap failed!");
        }
    }
}
