/*
 * Lays out one service row as a grid. A switch and a label sit in the top row; a status picker and
 * either hour and minute pickers or a quantity picker are in the grid only while the switch is on.
 * The constructor fills the pickers from the PickerValues lists and gives the status picker three
 * fixed entries with index 0 selected. It then hides every control except the label and adds only
 * the switch and label to the grid. Toggling the switch adds or removes the pickers, and
 * PickersAdded records which state the grid is in.
 */
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using System.Collections.Generic;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.ServiceRepeaters
{
    class ServiceTemplate : Grid
    {
        public CustomSwitch ToggleSwitch { get; private set; }
        public Label TextLabel { get; private set; }

        public CustomPicker ServiceStatusPicker { get; private set; }
        public CustomPicker QuantityPicker { get; private set; }
        public CustomPicker HoursPicker { get; private set; }
        public CustomPicker MinutesPicker { get; private set; }
        public StackLayout TimeSelectorLayout { get; private set; }

        /// <summary>
        /// Mirrors whether the pickers are currently children of the grid; AddPickers and
        /// RemovePickers set it.
        /// </summary>
        public bool PickersAdded { get; private set; }

        public ServiceTemplate()
        {
            Padding = SharedStyles.GetPaddingWithSettings(TypePadding.InnerPadding);
            BackgroundColor = SharedStyles.BackgroundGrayColor;
            ColumnSpacing = 8;
            RowSpacing = 0;
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(100, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(100, GridUnitType.Star) }
            };

            // Two equal star columns share the width left after padding, the two 8-unit gaps and
            // the fixed middle column. For example, with 416 units of content width: 416 - 16 -
            // 100 = 300, so each outer column gets 150.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute)},
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
            };

            ToggleSwitch = new CustomSwitch();
            ToggleSwitch.Toggled += ToggleSwitch_Toggled;

            TextLabel = new Label
            {
                FontSize = SharedStyles.GetFontSize(RepoFontStyle.Body, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                TextColor = SharedStyles.PrimaryTextColor
            };
            // The 16-unit right margin keeps the label text clear of the status picker in the next
            // column.
            TextLabel.Margin = new Thickness(0, 0, 16, 0);

            QuantityPicker = new CustomPicker() { HorizontalOptions = LayoutOptions.EndAndExpand, Title = SharedResource.TextPickerTitleQuantity };
            foreach (string item in PickerValues.QuantityValues)
            {
                QuantityPicker.Items.Add(item);
            }
            QuantityPicker.Margin = new Thickness(0, 8, 0, 0);

            HoursPicker = new CustomPicker();
            HoursPicker.Title = SharedResource.TextPickerTitleHours;
            foreach (string item in PickerValues.HourValues)
            {
                HoursPicker.Items.Add(item);
            }
            HoursPicker.Margin = new Thickness(0, 8, 8, 0);

            MinutesPicker = new CustomPicker();
            MinutesPicker.Title = SharedResource.TextPickerTitleMinutes;
            foreach (string item in PickerValues.MinValues)
            {
                MinutesPicker.Items.Add(item);
            }
            MinutesPicker.Margin = new Thickness(0, 8, 0, 0);

            TimeSelectorLayout = SharedControls.GetStackLayout();
            TimeSelectorLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            TimeSelectorLayout.Orientation = StackOrientation.Horizontal;
            TimeSelectorLayout.HorizontalOptions = LayoutOptions.EndAndExpand;

            // Populate
            TimeSelectorLayout.Children.Add(HoursPicker);
            TimeSelectorLayout.Children.Add(MinutesPicker);

            ServiceStatusPicker = new CustomPicker();
            ServiceStatusPicker.HorizontalOptions = LayoutOptions.End;
            ServiceStatusPicker.VerticalOptions = LayoutOptions.Center;
            ServiceStatusPicker.Title = SharedResource.TextPicketTitleStatus;
            // The insert positions fix the order Normal, Declined, Extra, so SelectedIndex 0, 1
            // and 2 refer to those entries in that order.
            ServiceStatusPicker.Items.Insert(0, SharedResource.TextNormal);
            ServiceStatusPicker.Items.Insert(1, SharedResource.TextDeclined);
            ServiceStatusPicker.Items.Insert(2, SharedResource.TextExtra);
            ServiceStatusPicker.SelectedIndex = 0;

            // These start hidden, and adding them to the grid later does not change IsVisible, so
            // their visibility must be set separately.
            ServiceStatusPicker.IsVisible = false;
            ToggleSwitch.IsVisible = false;
            QuantityPicker.IsVisible = false;
            TimeSelectorLayout.IsVisible = false;

            // Only the switch and label are children at first; the pickers join through
            // AddPickers.
            Children.Add(ToggleSwitch, 0, 0);
            Children.Add(TextLabel, 1, 0);

            PickersAdded = false;
        }

        internal void AddPickers()
        {
            PickersAdded = true;

            // The status picker goes in column 2 of the top row.
            Children.Add(ServiceStatusPicker, 2, 0);
            // The time selector and the quantity picker are placed with identical AddChild
            // arguments.
            this.AddChild(TimeSelectorLayout, 1, 1, 1, 2);
            this.AddChild(QuantityPicker, 1, 1, 1, 2);
        }

        internal void RemovePickers()
        {
            PickersAdded = false;

            // Removing a view that is not a child leaves the collection unchanged, so calling this
            // while the pickers are absent has no effect.
            Children.Remove(ServiceStatusPicker);
            Children.Remove(TimeSelectorLayout);
            Children.Remove(QuantityPicker);
        }

        void ToggleSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // e.Value is the switch's new state: true adds the pickers, false removes them.
            if (e.Value)
            { this.AddPickers(); }
            else
            { this.RemovePickers(); }
        }
    }
}
