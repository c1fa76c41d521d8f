/*
 * Builds a modal page for viewing and changing one lock's settings. The page shows the lock model
 * and software version, then a column of switches, sliders and a picker. Each control is two-way
 * bound to a view-model property and shown only while a matching Supports or Show property is
 * true. The lesser-used controls go into a collapsible advanced section. When that section
 * expands, the page scrolls to its bottom. A write button in its own grid row runs the view
 * model's write command.
 */
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.InformationSegments;
using SharedUI.DropDownLists;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuabeLio.Viewmodels.Locksmith;

namespace QuabeLio.Pages.LockSmith
{
    /// <summary>
    /// A modal page built entirely in code. The visual tree is created once in the constructor, and
    /// every binding is resolved against the view model passed in.
    /// </summary>
    internal class LockSettingsPage : AbstractRenritoModalPage
    {
        /// <summary>
        /// Wraps the main stack layout. It is assigned while the page is built and used later by
        /// the expand handler to scroll, so it is set before any expand event can fire.
        /// </summary>
        private ScrollView scrollView;
        /// <summary>
        /// Holds the advanced controls shown inside the dropdown. It is kept as a field so the
        /// expand handler can reach its last child.
        /// </summary>
        private StackLayout advancedSettings;
        private const string DEBUG_TAG = nameof(LockSettingsPage);
        /// <summary>
        /// Kept separately from the base class's view model so the builder can read starting slider
        /// values and wire commands without casting.
        /// </summary>
        private readonly LockSettingsTyraHaraldViewModel lockSettingsViewModel;

        /// <summary>
        /// Content is built before BindingContext is assigned. The context then passes down to
        /// every child control, so all name-based bindings resolve at that moment rather than one
        /// at a time during construction.
        /// </summary>
        public LockSettingsPage(INavigationService navigation, LockSettingsTyraHaraldViewModel viewModel) 
            : base(navigation, viewModel, enableNavigationBar: true)
        {
            lockSettingsViewModel = viewModel;
            PageTitle = lockSettingsViewModel.Title;
            Content = GetLockSettingsPage();
            BindingContext = lockSettingsViewModel;
        }

        /// <summary>
        /// Does no loading work; it only logs and returns a task that is already complete, so
        /// awaiting it never waits.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the full control tree and returns the grid used as page content. It also fills
        /// the scrollView and advancedSettings fields, which the expand handler depends on.
        /// </summary>
        private Grid GetLockSettingsPage()
        {
            this.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.Page);

            Grid grid = SharedControls.GetMainGrid();

            StackLayout stackLayout = SharedControls.GetStackLayout();
            // Underscores are removed from the model's text, so a value that prints as "X_1" shows
            // as "X1". The model and version text are read once here and are not bound, so later
            // changes in the view model do not update them.
            InformationSegmentWithHeader lockmodel = new(SharedResource.TextLockSmithModel, lockSettingsViewModel.SelectedLockProperties.LockModel.ToString().Replace("_", ""), false);
            lockmodel.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LockModelSegment);
            stackLayout.Children.Add(lockmodel);
            InformationSegmentWithHeader lockVersion = new(SharedResource.TextLocksmithSoftwareVersion, lockSettingsViewModel.SelectedLockProperties.LockVersion.ToString(), false);
            lockVersion.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LockVersionSegment);
            stackLayout.Children.Add(lockVersion);
            // The grey spacer separates the read-only lock details from the editable settings
            // below.
            stackLayout.Children.Add(SharedControls.GetSpacerSmall(SharedStyles.BackgroundGrayColor));

            // Knocking, eco mode and the rest follow one pattern. The inner Switch carries the
            // two-way value binding and the automation id, while the wrapper's visibility is bound
            // to the support flag, so the label and switch hide together.
            SwitchWithText knocking = new(SharedResource.TextLocksmithEnableKnocking);
            knocking.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.EnableKnockingSwitch);
            knocking.Switch.SetBinding(Switch.IsToggledProperty, nameof(LockSettingsTyraHaraldViewModel.KnockingEnabled), BindingMode.TwoWay);
            knocking.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsEnableKnocking), BindingMode.Default));
            // Toggling does two things: the binding writes KnockingEnabled, and this handler runs
            // EnableKnockingCommand with the event args. Both happen for the same change.
            knocking.Toggled += (sender, e) => lockSettingsViewModel.EnableKnockingCommand.Execute(e);
            stackLayout.Children.Add(knocking);

            // The header label and its slider bind IsVisible to the same support flag, so a
            // heading is never left without its control.
            Label knockSensitivityLabel = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithKnockSensitivity);
            knockSensitivityLabel.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportKnockSensitivity), BindingMode.Default));
            // Range 0 to 31. The constructor value is the view model's value at build time, and
            // the two-way binding below keeps the slider and KnockSensitivity in step afterwards.
            SliderWithText knockSensitivitySlider = new(0, 31, lockSettingsViewModel.KnockSensitivity);
            knockSensitivitySlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.KnockSensitivitySlider);
            knockSensitivitySlider.Slider.SetBinding(Slider.ValueProperty, nameof(LockSettingsTyraHaraldViewModel.KnockSensitivity), BindingMode.TwoWay);
            knockSensitivitySlider.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportKnockSensitivity), BindingMode.Default));
            stackLayout.Children.Add(knockSensitivityLabel);
            stackLayout.Children.Add(knockSensitivitySlider);

            Label nrOfKnocksLabel = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithNrOfKnocks);
            nrOfKnocksLabel.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportNumberOfKnocks), BindingMode.Default));
            // Range 1 to 5, so a knock count of zero cannot be picked with this slider.
            SliderWithText knockSlider = new(1, 5, lockSettingsViewModel.NumberOfKnocks);
            knockSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.NumberOfKnocksSlider);
            knockSlider.Slider.SetBinding(Slider.ValueProperty, nameof(LockSettingsTyraHaraldViewModel.NumberOfKnocks), BindingMode.TwoWay);
            knockSlider.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportNumberOfKnocks), BindingMode.Default));
            stackLayout.Children.Add(nrOfKnocksLabel);
            stackLayout.Children.Add(knockSlider);

            // This spacer shares the eco-mode support flag, so the gap above the switch disappears
            // together with it.
            StackLayout ecoModeSpacer = SharedControls.GetSpacerMedium(SharedStyles.BackgroundGrayColor);
            ecoModeSpacer.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsEcoMode), BindingMode.Default));
            SwitchWithText ecoMode = new (SharedResource.TextLocksmithEco);
            ecoMode.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.EcoModeSwitch);
            // nameof on the instance gives the plain property name "EcoMode", the same text as the
            // type-qualified form used elsewhere, so the binding path is unaffected.
            ecoMode.Switch.SetBinding(Switch.IsToggledProperty, nameof(lockSettingsViewModel.EcoMode), BindingMode.TwoWay);
            ecoMode.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsEcoMode), BindingMode.Default));
            stackLayout.Children.Add(ecoModeSpacer);
            stackLayout.Children.Add(ecoMode);

            Label motorPowerLabel = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithMotorPower);
            motorPowerLabel.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsPWMValue), BindingMode.Default));
            // Range 1 to 100 for motor power. The same range is used below for the brake point and
            // for power after the brake point.
            SliderWithText motorPowerSlider = new(1, 100, lockSettingsViewModel.PWMValue);
            motorPowerSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.PWMSlider);
            motorPowerSlider.Slider.SetBinding(Slider.ValueProperty, nameof(lockSettingsViewModel.PWMValue), BindingMode.TwoWay);
            motorPowerSlider.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsPWMValue), BindingMode.Default));
            stackLayout.Children.Add(motorPowerLabel);
            stackLayout.Children.Add(motorPowerSlider);

            // The header's visibility follows only the lift-handle support flag. The sluggish-door
            // and latchbolt switches placed under it have their own flags and can be shown while
            // the header is hidden.
            Label instructionForPersonell = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithInstructionForPersonell);
            instructionForPersonell.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsLiftDoorHandleBeforeLocking), BindingMode.Default));
            SwitchWithText liftDoorHandleBeforeLocking = new(SharedResource.TextLiftDoorHandleBeforeLocking);
            liftDoorHandleBeforeLocking.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LiftDoorHandleBeforeLockingSwitch);
            liftDoorHandleBeforeLocking.Switch.SetBinding(Switch.IsToggledProperty, nameof(lockSettingsViewModel.LiftDoorHandleBeforeLocking), BindingMode.TwoWay);
            liftDoorHandleBeforeLocking.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsLiftDoorHandleBeforeLocking), BindingMode.Default));
            // As with knocking, toggling updates LiftDoorHandleBeforeLocking through the binding
            // and also starts the async command with the event args.
            liftDoorHandleBeforeLocking.Toggled += (sender, e) => lockSettingsViewModel.SwitchLiftDoorHandleBeforeLockingCommand.ExecuteAsync(e);

            SwitchWithText sluggishDoor = new(SharedResource.TextSluggishDoor);
            sluggishDoor.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.SluggishDoorSwitch);
            sluggishDoor.Switch.SetBinding(Switch.IsToggledProperty, nameof(lockSettingsViewModel.SluggishDoor), BindingMode.TwoWay);
            sluggishDoor.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsSluggishDoor), BindingMode.Default));
            // Same dual path for the sluggish door: the two-way binding sets SluggishDoor and the
            // toggle starts SwitchSluggishDoorCommand.
            sluggishDoor.Toggled += (sender, e) => lockSettingsViewModel.SwitchSluggishDoorCommand.ExecuteAsync(e);

            SwitchWithText latchbolt = new(SharedResource.TextLatchbolt);
            latchbolt.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LatchboltSwitch);
            latchbolt.Switch.SetBinding(Switch.IsToggledProperty, nameof(lockSettingsViewModel.Latchbolt), BindingMode.TwoWay);
            latchbolt.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsLatchbolt), BindingMode.Default));
            // Latchbolt follows the same pattern, running SwitchLatchboltCommand on each toggle in
            // addition to the binding write.
            latchbolt.Toggled += (sender, e) => lockSettingsViewModel.SwitchLatchboltCommand.ExecuteAsync(e);
            // All three switches are built before any is added, so their on-screen order is set
            // here: header, lift handle, sluggish door, latchbolt.
            stackLayout.Children.Add(instructionForPersonell);
            stackLayout.Children.Add(liftDoorHandleBeforeLocking);
            stackLayout.Children.Add(sluggishDoor);
            stackLayout.Children.Add(latchbolt);

            // Header visible only when ShowSupportForSSF1075 is true. The two switches after it
            // use their own flags.
            Label v1X = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithSupportForSSF1075);
            v1X.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.ShowSupportForSSF1075), BindingMode.Default));
            stackLayout.Children.Add(v1X);

            SwitchWithText assa2500 = new(SharedResource.TextLocksmithAssa2500);
            assa2500.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.Assa2500Switch);
            assa2500.Switch.SetBinding(Switch.IsToggledProperty, nameof(lockSettingsViewModel.Assa2500), BindingMode.TwoWay);
            assa2500.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsAssa2500), BindingMode.Default));
            // Unlike the three switches above, this one runs the command through Execute rather
            // than ExecuteAsync.
            assa2500.Toggled += (sender, e) => lockSettingsViewModel.SwitchAssa2500Command.Execute(e);
            stackLayout.Children.Add(assa2500);

            SwitchWithText reverseBeforeLocking = new(SharedResource.TextLocksmithReverseBeforeLocking);
            reverseBeforeLocking.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.ReverseBeforeLockingSwitch);
            reverseBeforeLocking.Switch.SetBinding(Switch.IsToggledProperty, nameof(lockSettingsViewModel.ReverseBeforeLocking), BindingMode.TwoWay);
            // Visibility is bound to ShowSupportsReverseBeforeLocking, while the value is bound to
            // ReverseBeforeLocking.
            reverseBeforeLocking.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.ShowSupportsReverseBeforeLocking), BindingMode.Default));
            reverseBeforeLocking.Toggled += (sender, e) => lockSettingsViewModel.SwitchReverseBeforeLockingCommand.Execute(e);
            stackLayout.Children.Add(reverseBeforeLocking);

            Label bleRangeLabel = SharedControls.GetHeaderLabel(SharedResource.TextBluetoothBLERange);
            bleRangeLabel.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsAdjustableBLERange), BindingMode.Default));
            // Range 0 to 15 for the Bluetooth range. This is the last control added directly to
            // the main stack; the ones that follow go into the advanced section.
            SliderWithText bleRangeSlider = new(0, 15, lockSettingsViewModel.BLERange);
            bleRangeSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.BLERangeSlider);
            bleRangeSlider.Slider.SetBinding(Slider.ValueProperty, nameof(lockSettingsViewModel.BLERange), BindingMode.TwoWay);
            bleRangeSlider.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsAdjustableBLERange), BindingMode.Default));
            stackLayout.Children.Add(bleRangeLabel);
            stackLayout.Children.Add(bleRangeSlider);

            // A fresh stack layout for the advanced controls. It is placed in the dropdown further
            // down, not in the main stack.
            advancedSettings = SharedControls.GetStackLayout();
            Label breakPWMLimitValueLabel = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithBrakePoint);
            breakPWMLimitValueLabel.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsBreakPWMLimitValue), BindingMode.Default));
            // Range 1 to 100, starting from BrakeLimitPWMValue. The visibility flag name spells it
            // SupportsBreakPWMLimitValue, with "Break".
            SliderWithText breakPWMLimitValueSlider = new(1, 100, lockSettingsViewModel.BrakeLimitPWMValue);
            breakPWMLimitValueSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.BrakeLimitPWMSlider);
            breakPWMLimitValueSlider.Slider.SetBinding(Slider.ValueProperty, nameof(lockSettingsViewModel.BrakeLimitPWMValue), BindingMode.TwoWay);
            breakPWMLimitValueSlider.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsBreakPWMLimitValue), BindingMode.Default));
            advancedSettings.Children.Add(breakPWMLimitValueLabel);
            advancedSettings.Children.Add(breakPWMLimitValueSlider);

            Label breakPWMValueLabel = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithMotorPowerAfterBreakPoint);
            breakPWMValueLabel.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsBrakePWMValue), BindingMode.Default));
            // Range 1 to 100 for motor power after the brake point, bound to BrakePWMValue.
            SliderWithText breakPWMValueSlider = new(1, 100, lockSettingsViewModel.BrakePWMValue);
            breakPWMValueSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.BrakePWMSlider);
            breakPWMValueSlider.Slider.SetBinding(Slider.ValueProperty, nameof(lockSettingsViewModel.BrakePWMValue), BindingMode.TwoWay);
            breakPWMValueSlider.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsBrakePWMValue), BindingMode.Default));
            advancedSettings.Children.Add(breakPWMValueLabel);
            advancedSettings.Children.Add(breakPWMValueSlider);

            StackLayout hasBatterySpacer = SharedControls.GetSpacerMedium(SharedStyles.BackgroundGrayColor);
            // Uses the string-path overload, so the binding mode is the property's default. It is
            // visible whenever HasBattery is true.
            hasBatterySpacer.SetBinding(IsVisibleProperty, nameof(LockSettingsTyraHaraldViewModel.HasBattery));
            advancedSettings.Children.Add(hasBatterySpacer);

            SwitchWithText hasBattery = new(SharedResource.TextHasBattery);
            hasBattery.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.HasBatterySwitch);
            hasBattery.Switch.SetBinding(Switch.IsToggledProperty, nameof(lockSettingsViewModel.BatteryPowered), BindingMode.TwoWay);
            // The switch is shown when HasBattery is true, while its on/off state is bound to the
            // separate BatteryPowered property.
            hasBattery.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.HasBattery), BindingMode.Default));
            advancedSettings.Children.Add(hasBattery);

            Label maxBackingPWM = SharedControls.GetHeaderLabel(SharedResource.TextLockMaxBackingPWM);
            maxBackingPWM.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsMaxReleasePWM), BindingMode.Default));
            // Range 0 to 100, so unlike the other motor-power sliders this one accepts zero.
            SliderWithText maxBackingPWMValue = new(0, 100, lockSettingsViewModel.MaxReleasePWM);
            maxBackingPWMValue.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.MaxReleasePWMSlider);
            maxBackingPWMValue.Slider.SetBinding(Slider.ValueProperty, nameof(lockSettingsViewModel.MaxReleasePWM), BindingMode.TwoWay);
            maxBackingPWMValue.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsMaxReleasePWM), BindingMode.Default));
            advancedSettings.Children.Add(maxBackingPWM);
            advancedSettings.Children.Add(maxBackingPWMValue);

            Label backingLength = SharedControls.GetHeaderLabel(SharedResource.TextLockBackingLength);
            backingLength.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsReversePulseLength), BindingMode.Default));
            // Range 1 to 7000, the widest slider on the page, bound to ReversePulseLength.
            SliderWithText backingLengthValue = new(1, 7000, lockSettingsViewModel.ReversePulseLength);
            backingLengthValue.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.ReversePulseLengthSlider);
            backingLengthValue.Slider.SetBinding(Slider.ValueProperty, nameof(lockSettingsViewModel.ReversePulseLength), BindingMode.TwoWay);
            backingLengthValue.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsReversePulseLength), BindingMode.Default));
            advancedSettings.Children.Add(backingLength);
            advancedSettings.Children.Add(backingLengthValue);

            Label motorBacking = SharedControls.GetHeaderLabel(SharedResource.TextLockSmithMotorReverse);
            // Start alignment keeps the label at the top of its row instead of centring it.
            motorBacking.VerticalOptions = LayoutOptions.Start;
            motorBacking.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsMotorBacking), BindingMode.Default));
            Picker motorBackingPicker = new()
            {
                Title = SharedResource.TextLockSmithMotorReverse,
                BackgroundColor = SharedStyles.BackgroundColor
            };
            motorBackingPicker.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.MotorBackingPicker);
            // SelectedIndex maps to the items added below in order: 0 Standard, 1 Euro, 2 Euro2X.
            // Reordering or inserting items changes which value MotorBackingIndex means. The items
            // exist before BindingContext is set, so the first bound index already has an entry to
            // select.
            motorBackingPicker.SetBinding(Picker.SelectedIndexProperty, nameof(lockSettingsViewModel.MotorBackingIndex), BindingMode.TwoWay);
            motorBackingPicker.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsMotorBacking), BindingMode.Default));
            motorBackingPicker.Margin = SharedStyles.GetThickness08(true, false, true, false);
            motorBackingPicker.Items.Add(SharedResource.TextLockSmithStandard);
            motorBackingPicker.Items.Add(SharedResource.TextLockSmithEuro);
            motorBackingPicker.Items.Add(SharedResource.TextLockSmithEuro2X);
            advancedSettings.Children.Add(motorBacking);
            advancedSettings.Children.Add(motorBackingPicker);

            // The scroll view holds the same stack layout instance, so controls added to
            // stackLayout after this line still appear inside it.
            scrollView = new ScrollView { Content = stackLayout };
            // This trailing spacer is the last child of the advanced section, and it is the view
            // the expand handler scrolls to.
            advancedSettings.Children.Add(SharedControls.GetSpacerSmall(SharedStyles.BackgroundGrayColor));
            stackLayout.Children.Add(SharedControls.GetSpacerSmall(SharedStyles.BackgroundGrayColor));

            // The header text comes from the template. The advanced stack is the expandable body,
            // and the dropdown itself is added to the main stack after the Bluetooth range
            // controls.
            DropdownList advancedSettingsDropDown = new(new DropDownTemplate(SharedResource.TextAboutAdvanced), advancedSettings, true);
            advancedSettingsDropDown.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.AdvancedSettingsDropDownList);
            // After each expansion the page scrolls so the newly revealed content is visible.
            advancedSettingsDropDown.AfterExpanding += AdvancedDropdown_AfterExpanding;
            stackLayout.Children.Add(advancedSettingsDropDown);
            stackLayout.Children.Add(SharedControls.GetSpacerSmall(SharedStyles.BackgroundGrayColor));

            RenritoButton writeSettingsButton = new()
            {
                Text = SharedResource.TextLocksmithWriteSettings,
                BackgroundColor = SharedStyles.PayDayGreen,
                TextColor = SharedStyles.PrimaryTextColorLight
            };
            writeSettingsButton.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.WriteSettingsButton);
            // The command is assigned directly instead of bound, so it is the view model's command
            // object at build time.
            writeSettingsButton.Command = lockSettingsViewModel.WriteSettingsCommand;
            // Visibility follows SupportsWritingSettings, so the write action disappears when
            // writing is not supported.
            writeSettingsButton.SetBinding(IsVisibleProperty, new Binding(nameof(LockSettingsTyraHaraldViewModel.SupportsWritingSettings), BindingMode.Default));

            // Grid.Children.Add takes column then row: the button goes to row 1 and the scroll
            // view to row 0. The button stays outside the scrolling area and remains in view while
            // the settings scroll.
            grid.Children.Add(writeSettingsButton, 0, 1);
            grid.Children.Add(scrollView, 0, 0);

            return grid;
        }

        /// <summary>
        /// Runs after the advanced dropdown expands. It scrolls the page, with animation, just far
        /// enough to show the last advanced child, which brings the bottom of the expanded section
        /// into view.
        /// </summary>
        private async Task AdvancedDropdown_AfterExpanding(object sender, System.EventArgs e)
        {
            // LastOrDefault returns null for an empty section, and the check below then skips
            // scrolling. As built, the trailing spacer is always present, so a scroll target
            // exists.
            View? lastItem = advancedSettings.Children.LastOrDefault();

            if (lastItem != null)
            {
                await scrollView.ScrollToAsync(lastItem, ScrollToPosition.MakeVisible, true);
            }
        }
    }
}
