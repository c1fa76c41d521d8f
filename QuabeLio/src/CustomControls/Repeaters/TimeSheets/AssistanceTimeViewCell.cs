/*
 * Shows one AssistanceTime row (its day, time type and start and end time) in an
 * AssistanceTimeTemplate, and passes the user's edits up to the AssistanceTimesRepeater that hosts
 * the template. Every handler walks the same chain: from the sender to its parent template, then
 * to the template's parent repeater. It then reads the template's BindingContext as the
 * AssistanceTime and calls the matching repeater method. The picker handlers also write the new
 * value into the item, after the repeater has been told. If any link in the chain does not match,
 * the handler logs a warning and changes nothing. The handlers depend on OnBindingContextChanged
 * copying the cell's context onto the template, and the isAllowingEdit flag, fixed at
 * construction, decides whether any of these controls can be used.
 */
using System;

using SharedUI.Helpers;
using SharedCore.Logging;

using DalviDex.AssistedLiving.PersonalAssistance.Model;

using VelriVex.CustomControls;


using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
	public class AssistanceTimeViewCell : ViewCell
	{
        private const string DEBUG_TAG = "AssistanceTimeViewCell";

        /// <summary>
        /// The parameterless constructor builds an editable cell.
        /// </summary>
        public AssistanceTimeViewCell() : this(true) { }
        public AssistanceTimeViewCell(bool isAllowingEdit)
        {
            AssistanceTimeTemplate template = new AssistanceTimeTemplate();
            // The day is bound OneWay through AssistanceTimeDayConverter, so a picker change does
            // not flow back through the binding; Day_SelectedIndexChanged writes the item's Day
            // itself.
            template.Day.SetBinding(Picker.SelectedIndexProperty, "Day", BindingMode.OneWay, new AssistanceTimeDayConverter(), null);
            template.Day.SetAutomationBinding("DayPickerTestAutomationId");
            template.TimeType.SetBinding(Picker.SelectedIndexProperty, "Type");
            template.TimeType.SetAutomationBinding("TimeTypeAssistanceTimeTestAutomationId");
            template.StartTimeDateLabel.SetBinding(Label.TextProperty, "StartTime");
            template.EndTimeDateLabel.SetBinding(Label.TextProperty, "EndTime");
            // Both time labels share one handler, which does not tell start from end; the
            // repeater's OnEditDateTime gets the whole item.
            template.StartTimeDateLabel.Clicked += TimeDateLabel_Clicked;
            template.EndTimeDateLabel.Clicked += TimeDateLabel_Clicked;

            template.StartTimeDateLabel.SetAutomationBinding("TestAutomationId");

            template.Day.SelectedIndexChanged += Day_SelectedIndexChanged;
            template.TimeType.SelectedIndexChanged += TimeType_SelectedIndexChanged;
            template.DeleteButton.Clicked += DeleteButton_Clicked;
            template.DeleteButton.SetAutomationBinding("DeleteAssistanceTimeTestAutomationId");


            // With editing off, the delete button is hidden, while the pickers and labels below
            // stay visible but disabled and switch to the secondary text color.
            template.DeleteButton.IsVisible = isAllowingEdit;

            template.Day.IsEnabled = isAllowingEdit;
            template.Day.TextColor = !isAllowingEdit ? SharedResources.Styles.SharedStyles.SecondaryTextColor : template.Day.TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColor;

            template.TimeType.IsEnabled = isAllowingEdit;
            template.TimeType.TextColor = !isAllowingEdit ? SharedResources.Styles.SharedStyles.SecondaryTextColor : template.TimeType.TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColor;

            template.StartTimeDateLabel.IsEnabled = isAllowingEdit;
            template.StartTimeDateLabel.TextColor = !isAllowingEdit ? SharedResources.Styles.SharedStyles.SecondaryTextColor : template.StartTimeDateLabel.TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColor;

            template.EndTimeDateLabel.IsEnabled = isAllowingEdit;
            template.EndTimeDateLabel.TextColor = !isAllowingEdit ? SharedResources.Styles.SharedStyles.SecondaryTextColor : template.EndTimeDateLabel.TextColor = SharedResources.Styles.SharedStyles.PrimaryTextColor;

            View = template;
        }

        /// <summary>
        /// Unlike the time type handler, this one does not compare the new index with the stored
        /// day, so the repeater is told on every index change.
        /// </summary>
        private void Day_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is Picker picker && picker.Parent is AssistanceTimeTemplate template && template.Parent is AssistanceTimesRepeater repeater)
            {
                AssistanceTime newAssistantTImeData = template.BindingContext as AssistanceTime;

                if(newAssistantTImeData != null)
                {
                    // Picker indexes are zero-based, so index 2 stores Day 3; the repeater is told
                    // before the item changes, so it gets the old day and the new one.
                    repeater.OnDayChanged(template, newAssistantTImeData, picker.SelectedIndex + 1);
                    newAssistantTImeData.Day = picker.SelectedIndex + 1;

                    return;
                }
            }

            // Reached when the picker is not inside a template hosted by an
            // AssistanceTimesRepeater, or when the template's context is not an AssistanceTime.
            Logger.Warn(DEBUG_TAG, $"Selected day index failed to change!");
        }

        private void TimeType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is Picker picker && picker.Parent is AssistanceTimeTemplate template && template.Parent is AssistanceTimesRepeater repeater)
            {
                AssistanceTime newAssistantTImeData = template.BindingContext as AssistanceTime;

                // The enum's integer value is compared with the index, so index 1 means the
                // AssistanceTimeType whose value is 1; if they are already equal, nothing is
                // forwarded and the warning below is logged.
                if (newAssistantTImeData != null && (int)newAssistantTImeData.Type != picker.SelectedIndex)
                {
                    // The repeater is called before the item is updated, so it still sees the old
                    // Type on the item together with the new index.
                    repeater.OnTimeTypeChanged(template, newAssistantTImeData, picker.SelectedIndex);
                    newAssistantTImeData.Type = (AssistanceTimeType)picker.SelectedIndex;

                    return;
                }
            }

            Logger.Warn(DEBUG_TAG, "Selected time type index failed to change!");
        }

        /// <summary>
        /// This handler only reports the deletion; removing the item is left to the repeater's
        /// OnItemDeleted.
        /// </summary>
        private void DeleteButton_Clicked(object sender, object data)
        {
            if (sender is RenritoImageButton button && button.Parent is AssistanceTimeTemplate template && template.Parent is AssistanceTimesRepeater repeater)
            {
                AssistanceTime targetAssistanceTime = template.BindingContext as AssistanceTime;

                if(targetAssistanceTime != null)
                {
                    repeater.OnItemDeleted(template, targetAssistanceTime);

                    return;
                }
            }

            Logger.Warn(DEBUG_TAG, "Delete failed!");
        }

        /// <summary>
        /// The template is the view the handlers read the AssistanceTime from, so it gets the new
        /// context before the base notification runs.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            View.BindingContext = BindingContext;

            base.OnBindingContextChanged();
        }

        private void TimeDateLabel_Clicked(object sender, object data)
        {
            if (sender is RenritoTimeDateLabel timeDateLabel && timeDateLabel.Parent is AssistanceTimeTemplate template && template.Parent is AssistanceTimesRepeater repeater)
            {
                AssistanceTime targetAssistanceTime = template.BindingContext as AssistanceTime;

                if (targetAssistanceTime != null)
                {
                    repeater.OnEditDateTime(template, targetAssistanceTime);

                    return;
                }
            }

            Logger.Warn(DEBUG_TAG, "Time date tap failed!");
        }
    }
}
