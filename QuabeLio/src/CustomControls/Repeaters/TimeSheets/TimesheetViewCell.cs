/*
 * Shows a TimesheetItem through a TimesheetTemplate, passes the cell's binding context down to the
 * template, and implements ITappable, so code can trigger the view's tap commands.
 */
using Xamarin.Forms;

using SharedUI.Helpers;
using SharedUI.Interfaces;
using System.Collections.Generic;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
    internal class TimesheetViewCell : ViewCell, ITappable
	{
        public TimesheetViewCell()
        {
            TimesheetTemplate template = new TimesheetTemplate();
            // These paths match the template's own bindings, so setting them again leaves the
            // displayed values the same.
            template.LeftLabel.SetBinding(Label.TextProperty, nameof(TimesheetItem.ClientFullName));
            template.RightLabel.SetBinding(Label.TextProperty, nameof(TimesheetItem.Month));
            template.Icon.SetBinding(Image.SourceProperty, "Status", BindingMode.Default, new TimesheetStateToIconConverter());


            View = template;
            View.SetAutomationBinding("TestAutomationId");
        }

        protected override void OnBindingContextChanged()
        {
            // The template's bindings resolve against this context, so it must be copied down
            // whenever the cell's context changes.
            View.BindingContext = BindingContext;

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Runs the Command of every TapGestureRecognizer on the view, passing the cell's binding
        /// context as the parameter. Recognizers of other types are skipped, and nothing happens if
        /// none is attached.
        /// </summary>
        public void TapObject()
        {
            IList<IGestureRecognizer> gestures = View.GestureRecognizers;
            foreach (IGestureRecognizer gesture in gestures)
            {
                if (gesture is TapGestureRecognizer tap)
                {
                    tap.Command.Execute(BindingContext);
                }
            }
        }

        /// <summary>
        /// Explicit interface member that reports the cell's own IsEnabled.
        /// </summary>
        bool ITappable.IsEnabled => IsEnabled;
    }
}
