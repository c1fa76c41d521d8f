/*
 * Lets the user edit a start and end date and time inside a popup, with each editable value bound
 * to the EditTimeAndDateViewModel passed to the constructor. The constructor builds a four-row
 * picker grid (title, start/end labels, date pickers, time controls) above a row of OK and Cancel
 * buttons. Those buttons run the view model's SaveCommand and CancelCommand. Time can be entered
 * either through hour and minute pickers or through time pickers placed in the same grid cells;
 * the view model's UseCustomControl and TimeOnly properties drive which controls are visible.
 * BindingContext is assigned last, so every path binding made earlier resolves against the view
 * model at that point. Hardware back presses are swallowed.
 */
using System.Threading.Tasks;
using SharedResources;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedUI.Pages;
using SharedUI.ValueConveters;
using Xamarin.Forms;
using QuabeLio.Viewmodels.Common;
using RenritoButton = SharedUI.Controls.Buttons.RenritoButton;

namespace QuabeLio.Pages.Common
{
    public class EditTimeAndDatePopUp : AbstractPopupPage
    {
        /// <summary>
        /// Read again after construction by GetButtonLayout for the commands. It must not be null,
        /// since the constructor reads Hours, Minutes and TimeInterval from it directly.
        /// </summary>
        private readonly EditTimeAndDateViewModel viewModel;

        /// <summary>
        /// A null, empty or whitespace customAutomationId falls back to the default page id. For
        /// example, "  " gives the default, while "EditShift" is used as given.
        /// </summary>
        public EditTimeAndDatePopUp(EditTimeAndDateViewModel viewModel, string customAutomationId = "") : base(string.IsNullOrWhiteSpace(customAutomationId) ? AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.Page : customAutomationId)
        {
            this.viewModel = viewModel;
            CloseWhenBackgroundIsClicked = true;
            var helpGrid = SharedControls.GetGrid();
            helpGrid.Padding = SharedStyles.GetThickness16(true, true, true, true);
            
            // Row 0 sizes to the picker grid. Row 1 is a star row, so the buttons take whatever
            // height the frame has left.
            helpGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(30, GridUnitType.Star) }
            };

            helpGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
            };

            // Row 2 of the picker grid holds the date pickers. The 50 is only its starting height,
            // which the binding to viewModel.RowHeight replaces once it resolves.
            var timeBindable = new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) };
            timeBindable.SetBinding(RowDefinition.HeightProperty, nameof(viewModel.RowHeight));
            
            // Two equal star columns put every start control in column 0 and its end counterpart
            // in column 1. Padding and ColumnSpacing of 1 leave thin gaps between them.
            var pickerGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                    timeBindable,
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
                },
                Padding = 1,
                ColumnSpacing = 1,
            };

            var label = SharedControls.GetLabel(SharedResource.TextAssistanceEditTime, NamedSize.Large);
            
            var startDateLabel = SharedControls.GetLabel(SharedResource.TextAssistanceStartTime, NamedSize.Medium);
            var endDateLabel = SharedControls.GetLabel(SharedResource.TextAssistanceEndTime, NamedSize.Medium);
            
            pickerGrid.Children.Add(label, 0,0);
            // The title spans both columns so it is not squeezed into the start half.
            Grid.SetColumnSpan(label, 2);
            pickerGrid.Children.Add(startDateLabel, 0, 1);
            pickerGrid.Children.Add(endDateLabel, 1, 1);
            
            // One converter instance serves all four visibility bindings that pass through it.
            var valueConverter = new NotValueConverter();

            var startDatePicker = new CustomDatePicker { VerticalOptions = LayoutOptions.Center };
            startDatePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.StartDatePicker);
            // Visibility comes from TimeOnly through valueConverter. Date binds two-way to
            // StartDate, which is DatePicker.Date's default mode, so a picked date is written back
            // to the view model.
            startDatePicker.SetBinding(IsVisibleProperty, nameof(viewModel.TimeOnly), BindingMode.Default , valueConverter);
            startDatePicker.SetBinding(DatePicker.DateProperty, nameof(viewModel.StartDate));
            
            var endDatePicker = new CustomDatePicker { VerticalOptions = LayoutOptions.Center };
            endDatePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.EndDatePicker);
            endDatePicker.SetBinding(IsVisibleProperty, nameof(viewModel.TimeOnly), mode: BindingMode.Default, converter: valueConverter);
            endDatePicker.SetBinding(DatePicker.DateProperty, nameof(viewModel.EndDate));
            
            pickerGrid.Children.Add(startDatePicker,0,2);
            pickerGrid.Children.Add(endDatePicker,1,2);
            
            // ItemsSource is assigned once from viewModel.Hours rather than bound, so the picker
            // shows the list object present at construction time.
            var startHourCustomTimePicker = new Picker
            {
                Title = SharedResource.TextAssistanceHours,
                BackgroundColor = SharedStyles.BackgroundColor,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                ItemsSource = viewModel.Hours
            };
            startHourCustomTimePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.StartHoursPicker);
            // SelectedIndex binds two-way by default, so StartHour holds a position in
            // viewModel.Hours, not a clock value. Choosing the third entry writes 2, and -1 means
            // nothing is selected. The same holds for the three pickers below.
            startHourCustomTimePicker.SetBinding(Picker.SelectedIndexProperty, nameof(viewModel.StartHour));

            var separatorStart = SharedControls.GetLabel(":");
            var startMinutesCustomTimePicker = new Picker
            {
                Title = SharedResource.TextAssistanceMinutes,
                BackgroundColor = SharedStyles.BackgroundColor,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                ItemsSource = viewModel.Minutes
            };
            startMinutesCustomTimePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.StartMinutesPicker);
            startMinutesCustomTimePicker.SetBinding(Picker.SelectedIndexProperty, nameof(viewModel.StartMinute));
            
            var endHourCustomTimePicker = new Picker
            {
                Title = SharedResource.TextAssistanceHours,
                BackgroundColor = SharedStyles.BackgroundColor,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                ItemsSource = viewModel.Hours
            };
            endHourCustomTimePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.EndHoursPicker);
            endHourCustomTimePicker.SetBinding(Picker.SelectedIndexProperty, nameof(viewModel.EndHour));
            
            var separatorEnd = SharedControls.GetLabel(":");

            var endMinutesCustomTimePicker = new Picker
            {
                Title = SharedResource.TextAssistanceMinutes,
                BackgroundColor = SharedStyles.BackgroundColor,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                ItemsSource = viewModel.Minutes
            };
            endMinutesCustomTimePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.EndMinutesPicker);
            endMinutesCustomTimePicker.SetBinding(Picker.SelectedIndexProperty, nameof(viewModel.EndMinute));
            
            var startTimeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal, Spacing = 0, HorizontalOptions = LayoutOptions.Center
            };
            // The hour/minute layouts bind UseCustomControl directly, while the time pickers below
            // bind it through valueConverter. Both occupy cells (0,3) and (1,3), so which of them
            // shows depends on that converter's output.
            startTimeLayout.SetBinding(IsVisibleProperty, nameof(viewModel.UseCustomControl));
           
            startTimeLayout.Children.Add(startHourCustomTimePicker);
            startTimeLayout.Children.Add(separatorStart);
            startTimeLayout.Children.Add(startMinutesCustomTimePicker);
            
            var endTimeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal, Spacing = 0, HorizontalOptions = LayoutOptions.Center
            };
            endTimeLayout.SetBinding(IsVisibleProperty, nameof(viewModel.UseCustomControl));
            endTimeLayout.Children.Add(endHourCustomTimePicker);
            endTimeLayout.Children.Add(separatorEnd);
            endTimeLayout.Children.Add(endMinutesCustomTimePicker);
            
            pickerGrid.Children.Add(startTimeLayout, 0, 3);
            pickerGrid.Children.Add(endTimeLayout, 1, 3);

            // Time is seeded from TimeInterval.StartTime's time of day. The TimeProperty binding
            // then overwrites it with StartTime when BindingContext is assigned at the end of the
            // constructor.
            var startTimePicker = new CustomTimePicker { Time = viewModel.TimeInterval.StartTime.TimeOfDay, VerticalOptions = LayoutOptions.Center};
            startTimePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.StartTimePicker);
            startTimePicker.SetBinding(IsVisibleProperty, nameof(viewModel.UseCustomControl), converter: valueConverter);
            startTimePicker.SetBinding(TimePicker.TimeProperty, nameof(viewModel.StartTime));
            
            var endTimePicker = new CustomTimePicker { Time = viewModel.TimeInterval.EndTime.TimeOfDay, VerticalOptions = LayoutOptions.Center};
            endTimePicker.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.EndTimePicker);
            endTimePicker.SetBinding(IsVisibleProperty, nameof(viewModel.UseCustomControl), converter: valueConverter);
            endTimePicker.SetBinding(TimePicker.TimeProperty, nameof(viewModel.EndTime));
            
            pickerGrid.Children.Add(startTimePicker, 0, 3);
            pickerGrid.Children.Add(endTimePicker, 1, 3);
            
            // The picker grid goes in the Auto row, and the buttons go in the star row below it.
            helpGrid.Children.Add(pickerGrid, 0, 0);
            
            var buttonLayout = GetButtonLayout();
            helpGrid.Children.Add(buttonLayout, 0, 1);

            var frame = helpGrid.GetFrame();
            frame.Margin = SharedStyles.GetThickness32(true, false, true, false);
            frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            frame.VerticalOptions = LayoutOptions.Center;
            
            Content = frame;
            // Set last: until here none of the path bindings above has a source. Assigning it
            // resolves them all and pushes the view model's current values into the controls.
            BindingContext = this.viewModel;
        }

        /// <summary>
        /// Nothing to load, because everything is built in the constructor and fed by bindings.
        /// </summary>
        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
        }
        
        /// <summary>
        /// Returning true marks the back press as handled, so back navigation does not proceed and
        /// the user has to leave through OK or Cancel.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Answers true for every background tap instead of deferring to the base implementation,
        /// in line with CloseWhenBackgroundIsClicked set in the constructor.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>
        /// Builds the OK and Cancel row. Commands are assigned directly from viewModel rather than
        /// bound, so they are the command objects present when the popup is built.
        /// </summary>
        private StackLayout GetButtonLayout()
        {
            var buttonLayout = SharedControls.GetStackLayout();
            buttonLayout.BackgroundColor = SharedStyles.BackgroundColor;
            // A fixed request of 40 keeps the buttons short inside the star row, which may be
            // taller.
            buttonLayout.HeightRequest = 40;

            buttonLayout.Orientation = StackOrientation.Horizontal;
            
            var saveButton = new RenritoButton
            {
                Text = SharedResource.ButtonOk, 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand,
                Command = viewModel.SaveCommand
            };
            saveButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.SaveEditedTimeAndDateButton);

            var closeButton = new RenritoButton
            {
                Text = SharedResource.ButtonCancel,
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand,
                Command = viewModel.CancelCommand
            };
            closeButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.EditTimeAndDatePopup.CancelEditTimeAndDateButton);

            
            // Save is added first, so OK sits to the left of Cancel. Both use FillAndExpand and
            // share the width equally.
            buttonLayout.Children.Add(saveButton);
            buttonLayout.Children.Add(closeButton);

            return buttonLayout;
        }
    }
}
