/*
 * Wires one row of a service list: the constructor builds a ServiceTemplate, binds its switch,
 * label and pickers to a ServiceItem, and subscribes to their change events. Each handler walks up
 * the Parent chain from the control to the template and then to the ServiceRepeater. It reads the
 * item from the template's BindingContext and calls the matching repeater method, passing the
 * template as sender. The template gets its context in OnBindingContextChanged, so a handler only
 * finds an item once the cell has one.
 */
using System;
using Xamarin.Forms;
using SharedUI.Helpers;
using SharedUI.Controls;

namespace QuabeLio.CustomControls.Repeaters.ServiceRepeaters
{
    internal class ServiceCell : ViewCell
    {
        #region Variables
        private const string DEBUG_TAG = "ServiceCell";
        #endregion

        #region Constructors
        public ServiceCell()
        {
            // Handlers are attached to the template's own controls and keep no state of their own;
            // each one finds its item and repeater through Parent and BindingContext when the
            // event fires.
            var grid = new ServiceTemplate();
            grid.ToggleSwitch.Toggled += ToggleSwitch_Toggled;
            grid.QuantityPicker.SelectedIndexChanged += QuantityPicker_SelectedIndexChanged;
            grid.HoursPicker.SelectedIndexChanged += HoursPicker_SelectedIndexChanged;
            grid.MinutesPicker.SelectedIndexChanged += MinutesPicker_SelectedIndexChanged;
            grid.ServiceStatusPicker.SelectedIndexChanged += ServicePicker_SelectedIndexChanged;

            grid.TextLabel.SetBinding(Label.TextProperty, "Name");
            grid.ToggleSwitch.SetAutomationBinding("TestAutomationId");
            grid.ToggleSwitch.SetBinding(VisualElement.IsVisibleProperty, nameof(ServiceItem.ToggleVisible));
            grid.ToggleSwitch.SetBinding(Switch.IsToggledProperty, nameof(ServiceItem.IsToggled));
            grid.ToggleSwitch.SetBinding(VisualElement.IsEnabledProperty, nameof(ServiceItem.AllowEdit));

            grid.QuantityPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(ServiceItem.AllowEdit));
            grid.QuantityPicker.SetAutomationBinding("QuantityPickerTestAutomationId");
            grid.QuantityPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(ServiceItem.QuantityEnabled));

            grid.HoursPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(ServiceItem.AllowEdit));
            grid.HoursPicker.SetAutomationBinding("HoursPickerTestAutomationId");

            grid.MinutesPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(ServiceItem.AllowEdit));
            grid.MinutesPicker.SetAutomationBinding("MinutesPickerTestAutomationId");

            // The hours and minutes pickers get no IsVisible binding here; only
            // TimeSelectorLayout's visibility follows TimeEnabled.
            grid.TimeSelectorLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ServiceItem.TimeEnabled));
            // The status picker's visibility follows IsToggled rather than a separate flag, so it
            // shows only while the item is switched on.
            grid.ServiceStatusPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(ServiceItem.IsToggled));
            grid.ServiceStatusPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(ServiceItem.AllowEdit));
            grid.ServiceStatusPicker.SetAutomationBinding("ServiceStatusPickerTestAutomationId");

            // Each picker's SelectedIndex is bound straight to the item's value, so the stored
            // value is an index into that picker's items: a Quantity of 3 selects the fourth
            // entry.
            grid.ServiceStatusPicker.SetBinding(Picker.SelectedIndexProperty, nameof(ServiceItem.ServiceStatusIndex));
            grid.QuantityPicker.SetBinding(Picker.SelectedIndexProperty, nameof(ServiceItem.Quantity));
            grid.HoursPicker.SetBinding(Picker.SelectedIndexProperty, nameof(ServiceItem.Hours));
            grid.MinutesPicker.SetBinding(Picker.SelectedIndexProperty, nameof(ServiceItem.Minutes));

            View = grid;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Forwards only when the picker sits directly in a ServiceTemplate whose parent is a
        /// ServiceRepeater and whose context is a ServiceItem; otherwise it returns silently. The
        /// index comparison drops events whose index already equals the item's value, such as the
        /// binding writing ServiceStatusIndex into the picker.
        /// </summary>
        private void ServicePicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is CustomPicker picker)
            {
                if (picker.Parent is ServiceTemplate cell)
                {
                    if (cell.Parent is ServiceRepeater repeater)
                    {
                        if (cell.BindingContext is ServiceItem item)
                        {
                            if (item.ServiceStatusIndex != picker.SelectedIndex)
                            {
                                repeater.OnServiceStatusChanged(cell, item, picker.SelectedIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This picker is expected one level deeper than the quantity and status pickers, inside a
        /// StackLayout that is a child of the template, so the walk goes picker, layout, template,
        /// repeater.
        /// </summary>
        private void MinutesPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is CustomPicker picker)
            {
                if (picker.Parent is StackLayout layout)
                {
                    if (layout.Parent is ServiceTemplate cell)
                    {
                        if (cell.Parent is ServiceRepeater repeater)
                        {
                            if (cell.BindingContext is ServiceItem item)
                            {
                                if (item.Minutes != picker.SelectedIndex)
                                {
                                    repeater.OnMinutesChanged(cell, item, picker.SelectedIndex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same parent walk and same-value check as the minutes handler, forwarding the new index
        /// to OnHourChanged.
        /// </summary>
        private void HoursPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is CustomPicker picker)
            {
                if (picker.Parent is StackLayout layout)
                {
                    if (layout.Parent is ServiceTemplate cell)
                    {
                        if (cell.Parent is ServiceRepeater repeater)
                        {
                            if (cell.BindingContext is ServiceItem item)
                            {
                                if (item.Hours != picker.SelectedIndex)
                                {
                                    repeater.OnHourChanged(cell, item, picker.SelectedIndex);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void QuantityPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (sender is CustomPicker picker)
            {
                if (picker.Parent is ServiceTemplate cell)
                {
                    if (cell.Parent is ServiceRepeater repeater)
                    {
                        if (cell.BindingContext is ServiceItem item)
                        {
                            if (item.Quantity != picker.SelectedIndex)
                            {
                                repeater.OnQuantityChanged(cell, item, picker.SelectedIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards on every Toggled event without comparing against the item, so a change that
        /// comes from the IsToggled binding also reaches OnItemChecked.
        /// </summary>
        private void ToggleSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (sender is Switch switchToggle)
            {
                if (switchToggle.Parent is ServiceTemplate cell)
                {
                    if (cell.Parent is ServiceRepeater repeater)
                    {
                        if (cell.BindingContext is ServiceItem item)
                        {
                            repeater.OnItemChecked(cell, item);
                        }
                    }
                }
            }
        }
        #endregion

        #region Overrides
        protected override void OnBindingContextChanged()
        {
            // Sets the template's context before the base call so the constructor's bindings and
            // the handlers' cell.BindingContext checks see the current ServiceItem.
            View.BindingContext = BindingContext;

            base.OnBindingContextChanged();
        }
        #endregion
    }
}
