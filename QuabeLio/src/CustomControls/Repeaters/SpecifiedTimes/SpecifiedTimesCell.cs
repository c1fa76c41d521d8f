/*
 * Wires one row of a specified-times list: the constructor binds a SpecifiedTimesTemplate's
 * switch, label and two time pickers to a SpecifiedTimesItem and subscribes to their change
 * events. Each handler walks from the control to the template and then to the
 * SpecifiedTimesRepeater. It takes the item from the template's BindingContext and calls the
 * repeater, passing the template as sender. A warning is logged only when that chain or the item
 * type does not match, and OnBindingContextChanged keeps the template's context in step with the
 * cell's.
 */
using SharedCore.Logging;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.SpecifiedTimes
{
    internal class SpecifiedTimesCell : ViewCell
    {
        #region Variables
        private const string DEBUG_TAG = "SpecifiedTimesCell";
        #endregion

        #region Constructors
        public SpecifiedTimesCell()
        {
            var grid = new SpecifiedTimesTemplate();
            grid.ToggleSwitch.Toggled += ToggleSwitch_Toggled;
            grid.HoursPicker.SelectedIndexChanged += HoursPicker_SelectedIndexChanged;
            grid.MinutesPicker.SelectedIndexChanged += MinutesPicker_SelectedIndexChanged;

            grid.TextLabel.SetBinding(Label.TextProperty, "Name");
            grid.ToggleSwitch.SetBinding(VisualElement.IsVisibleProperty, nameof(SpecifiedTimesItem.ToggleVisible));
            grid.ToggleSwitch.SetBinding(Switch.IsToggledProperty, nameof(SpecifiedTimesItem.IsToggled));
            grid.ToggleSwitch.SetAutomationBinding("TestAutomationId");
            grid.ToggleSwitch.SetBinding(VisualElement.IsEnabledProperty, nameof(SpecifiedTimesItem.AllowEdit));

            // Both pickers appear only while the item's TimeEnabled is true; once a context is
            // bound, this replaces the hidden state the template sets at construction.
            grid.HoursPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(SpecifiedTimesItem.TimeEnabled));
            grid.HoursPicker.SetAutomationBinding("HoursPickerTestAutomationId");
            grid.HoursPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(SpecifiedTimesItem.AllowEdit));

            grid.MinutesPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(SpecifiedTimesItem.TimeEnabled));
            grid.MinutesPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(SpecifiedTimesItem.AllowEdit));
            grid.MinutesPicker.SetAutomationBinding("MinutesPickerTestAutomationId");

            // SelectedIndex maps directly to the stored value because the template's entries start
            // at 0 and rise by one: index 14 is 14 h and index 45 is 45 m.
            grid.HoursPicker.SetBinding(Picker.SelectedIndexProperty, nameof(SpecifiedTimesItem.Hours));
            grid.MinutesPicker.SetBinding(Picker.SelectedIndexProperty, nameof(SpecifiedTimesItem.Minutes));

            View = grid;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Minute changes are forwarded only for toggled-on items, and there is no comparison
        /// against item.Minutes, so a binding-driven change on a toggled item is forwarded as well.
        /// For an item that is toggled off, the change is dropped and the early return skips the
        /// warning.
        /// </summary>
        private void MinutesPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is Picker picker)
            {
                if (picker.Parent is SpecifiedTimesTemplate cell)
                {
                    if (cell.Parent is SpecifiedTimesRepeater repeater)
                    {
                        if (cell.BindingContext is SpecifiedTimesItem item)
                        {
                            if (item.IsToggled)
                            {
                                repeater.OnMinutesChanged(cell, item, picker.SelectedIndex);
                            }
                            return;
                        }
                    }
                }
            }

            Logger.Warn(DEBUG_TAG, "Selected minutes index failed to change!");
        }

        /// <summary>
        /// Same parent chain and IsToggled gate as the minutes handler, calling OnHourChanged with
        /// the new index.
        /// </summary>
        private void HoursPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is Picker picker)
            {
                if (picker.Parent is SpecifiedTimesTemplate cell)
                {
                    if (cell.Parent is SpecifiedTimesRepeater repeater)
                    {
                        if (cell.BindingContext is SpecifiedTimesItem item)
                        {
                            if (item.IsToggled)
                            {
                                repeater.OnHourChanged(cell, item, picker.SelectedIndex);
                            }
                            return;
                        }
                    }
                }
            }

            Logger.Warn(DEBUG_TAG, "Selected hours index failed to change!");
        }

        /// <summary>
        /// Forwards every Toggled event for a matched item, whichever way the switch moved;
        /// OnItemChecked receives only the item, not the new state.
        /// </summary>
        private void ToggleSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (sender is Switch switchToggle)
            {
                if (switchToggle.Parent is SpecifiedTimesTemplate cell)
                {
                    if (cell.Parent is SpecifiedTimesRepeater repeater)
                    {
                        if (cell.BindingContext is SpecifiedTimesItem item)
                        {
                            repeater.OnItemChecked(cell, item);
                            return;
                        }
                    }
                }
            }

            Logger.Warn(DEBUG_TAG, "Toggle failed to change!");
        }
        #endregion

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            // Giving the template this context is what lets the handlers find a
            // SpecifiedTimesItem; before the cell has a context, they fall through to the warning.
            View.BindingContext = BindingContext;

            base.OnBindingContextChanged();
        }
        #endregion
    }
}
