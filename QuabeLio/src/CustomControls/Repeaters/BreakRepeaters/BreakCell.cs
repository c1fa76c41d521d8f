/*
 * Builds a list cell around a BreakTemplate, binding its start time, end time and delete button to
 * the row's BreakItem and routing taps on them back to the owning BreakRepeater. Both tap handlers
 * climb the visual tree from the tapped control to the template and then to the repeater, and hand
 * over the template with its bound item. If any step of that climb or the item check fails, the
 * tap only logs a warning.
 */
using SharedCore.Logging;
using SharedUI.Helpers;
using VelriVex.CustomControls;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.BreakRepeaters
{
    /// <summary>
    /// Wrapper for the break template.
    /// </summary>
    internal class BreakCell : ViewCell
    {
        private const string DEBUG_TAG = "BreakCell";

        public BreakCell()
        {
            BreakTemplate template = new BreakTemplate();

            template.StartTimeDateLabel.Clicked += TimeDateLabel_Clicked;
            template.StartTimeDateLabel.SetAutomationBinding("TestAutomationId");
            template.EndTimeDateLabel.Clicked += TimeDateLabel_Clicked;
            template.DeleteButton.Clicked += DeleteButton_Clicked;

            // The bound names resolve against the cell's binding context, which the template
            // inherits. DeleteAllowed hides the delete button on rows where it is false.
            template.StartTimeDateLabel.SetBinding(Label.TextProperty, "StartTime");
            template.EndTimeDateLabel.SetBinding(Label.TextProperty, "EndTime");
            template.DeleteButton.SetAutomationBinding("DeleteBreakTestAutomationId");
            template.DeleteButton.SetBinding(VisualElement.IsVisibleProperty, "DeleteAllowed");

            View = template;
        }

        /// <summary>
        /// Time was tapped. Verify parent and notify repeater if able.
        /// </summary>
        private void TimeDateLabel_Clicked(object sender, object data)
        {
            // The label sits two levels below the template, while the delete button is its direct
            // child. That is why this handler uses Parent.Parent and DeleteButton_Clicked uses
            // Parent.
            if (sender is RenritoTimeDateLabel timeDateLabel && timeDateLabel.Parent.Parent is BreakTemplate breakTemplate && breakTemplate.Parent is BreakRepeater breakRepeater)
            {
                if (breakTemplate.BindingContext is BreakItem item)
                {
                    // Start and end time both lead here, the repeater decides what to do
                    breakRepeater.OnEditDateTime(breakTemplate, item);

                    return;
                }
            }

            Logger.Warn(DEBUG_TAG, $"Time date tap failed!");
        }

        /// <summary>
        /// Delete was tapped. Verify parent and notify repeater if able.
        /// </summary>
        private void DeleteButton_Clicked(object sender, object data)
        {
            if (sender is RenritoImageButton renritoImageButton && renritoImageButton.Parent is BreakTemplate breakTemplate && breakTemplate.Parent is BreakRepeater breakRepeater)
            {
                if (breakTemplate.BindingContext is BreakItem item)
                {
                    breakRepeater.OnDeleteDateTime(breakTemplate, item);

                    return;
                }
            }

            Logger.Warn(DEBUG_TAG, $"Delete failed!");
        }
    }
}
