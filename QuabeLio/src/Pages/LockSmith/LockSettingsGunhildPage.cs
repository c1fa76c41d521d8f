/*
 * Builds a modal settings page for one selected lock. Two read-only segments show the lock's model
 * and software version, followed by switches and sliders for its adjustable settings and a button
 * that writes them to the lock. Every control is bound to LockSettingsGunhildViewModel, which is
 * kept in a field and also set as BindingContext, so values move both ways between the controls
 * and the view model. Each setting is shown only when the matching Supports property of the view
 * model is true. The switches also run the view model's commands from their Toggled handlers. The
 * whole layout is built once in the constructor, before the binding context is assigned.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using QuabeLio.Viewmodels.Locksmith;
using SharedUI;
using SharedUI.Controls;

namespace QuabeLio.Pages.LockSmith
{
    internal class LockSettingsGunhildPage : AbstractRenritoModalPage
    {
        private const string DEBUG_TAG = nameof(LockSettingsPage);

        private readonly LockSettingsGunhildViewModel lockSettingsViewModel;

        public LockSettingsGunhildPage(INavigationService navigation, LockSettingsGunhildViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            // The field is kept because the layout code reads SelectedLock, the sliders' start
            // values and the commands directly from the view model rather than through bindings.
            this.lockSettingsViewModel = viewModel;
            PageTitle = lockSettingsViewModel.Title;
            Content = GetLockSettingsPage();
            // Content is built before this assignment. The bindings created in GetLockSettingsPage
            // resolve against the view model only now, because BindingContext is inherited by
            // every child control.
            BindingContext = lockSettingsViewModel;
        }

        // If needed, put things here so that they will be run when the page is initialized.
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, $"Page is initializing");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates the user interface for the current page.
        /// </summary>
        /// <returns>A grid containing all the elements that should be displayed on the current page.</returns>
        private Grid GetLockSettingsPage()
        {
            this.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.Page);
            var mainGrid = SharedControls.GetMainGrid();
            var stackLayout = SharedControls.GetStackLayout();

            // The model and version are read once here and become fixed text, so these two
            // segments do not follow later changes to SelectedLock.
            var lockModelSegment = new InformationSegmentWithHeader(SharedResource.TextLockSmithModel, LockHelpers.GetLockModel(lockSettingsViewModel.SelectedLock, null).ToString(), false);
            lockModelSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LockModelSegment);
            stackLayout.Children.Add(lockModelSegment);

            // SelectedLock is dereferenced directly, so it must be non-null before the page is
            // constructed, or building the layout throws.
            var lockVersionSegment = new InformationSegmentWithHeader(SharedResource.TextLocksmithSoftwareVersion, lockSettingsViewModel.SelectedLock.SoftwareVersion.ToString(), false);
            lockVersionSegment.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LockVersionSegment);
            stackLayout.Children.Add(lockVersionSegment);

            stackLayout.Children.Add(SharedControls.GetSpacerSmall(SharedStyles.BackgroundGrayColor));

            var liftDoorBeforeLockingLabel = SharedControls.GetHeaderLabel(SharedResource.TextLocksmithInstructionForPersonell);
            // This header follows only SupportsLiftDoorHandleBeforeLocking, while the
            // sluggish-door and latchbolt switches below follow their own Supports flags. Those
            // two switches can therefore be visible while this header is hidden.
            liftDoorBeforeLockingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsLiftDoorHandleBeforeLocking)));

            var liftDoorBeforeLockingSwitch = new SwitchWithText(SharedResource.TextLiftDoorHandleBeforeLocking);
            liftDoorBeforeLockingSwitch.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LiftDoorHandleBeforeLockingSwitch);
            // The path is taken from LockSettingsGunhildViewModel, the type of the
            // BindingContext. Binding paths are plain strings, so the view model only needs a
            // property with the same name.
            liftDoorBeforeLockingSwitch.Switch.SetBinding(Switch.IsToggledProperty, nameof(LockSettingsGunhildViewModel.LiftDoorHandleBeforeLocking), BindingMode.TwoWay);
            liftDoorBeforeLockingSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsLiftDoorHandleBeforeLocking)));
            // Toggling affects the view model in two ways: the two-way binding writes the new
            // state into LiftDoorHandleBeforeLocking, and this handler starts
            // SwitchLiftDoorHandleBeforeLockingCommand with the event args. The returned task is
            // not awaited, so the handler returns at once.
            liftDoorBeforeLockingSwitch.Toggled += (sender, e) => lockSettingsViewModel.SwitchLiftDoorHandleBeforeLockingCommand.ExecuteAsync(e);

            var sluggishDoorSwicth = new SwitchWithText(SharedResource.TextSluggishDoor);
            sluggishDoorSwicth.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.SluggishDoorSwitch);
            sluggishDoorSwicth.Switch.SetBinding(Switch.IsToggledProperty, nameof(LockSettingsGunhildViewModel.SluggishDoor), BindingMode.TwoWay);
            sluggishDoorSwicth.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsSluggishDoor)));
            // Same pattern as the lift-door switch: SluggishDoor is kept in step by the binding,
            // and SwitchSluggishDoorCommand is started from the Toggled handler.
            sluggishDoorSwicth.Toggled += (sender, e) => lockSettingsViewModel.SwitchSluggishDoorCommand.ExecuteAsync(e);

            var latchboltSwitch = new SwitchWithText(SharedResource.TextLatchbolt);
            latchboltSwitch.Switch.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LatchboltSwitch);
            latchboltSwitch.Switch.SetBinding(Switch.IsToggledProperty, nameof(LockSettingsGunhildViewModel.Latchbolt), BindingMode.TwoWay);
            latchboltSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsLatchbolt)));
            // Latchbolt follows the same pairing of a two-way binding with SwitchLatchboltCommand,
            // and it is shown only when SupportsLatchbolt is true.
            latchboltSwitch.Toggled += (sender, e) => lockSettingsViewModel.SwitchLatchboltCommand.ExecuteAsync(e);

            // The order of these Add calls is the order on screen, with the header first and then
            // the three switches.
            stackLayout.Children.Add(liftDoorBeforeLockingLabel);
            stackLayout.Children.Add(liftDoorBeforeLockingSwitch);
            stackLayout.Children.Add(sluggishDoorSwicth);
            stackLayout.Children.Add(latchboltSwitch);

            var blerangeLabel = SharedControls.GetHeaderLabel(SharedResource.TextBluetoothBLERange);
            blerangeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsAdjustableBLERange)));

            // The control is created with -8, 8 and the current BLERange. After that, the two-way
            // binding on Slider.Value keeps the slider and BLERange in step.
            var blerangeSlider = new SliderWithText(-8, 8, lockSettingsViewModel.BLERange);
            blerangeSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.BLERangeSlider);
            blerangeSlider.Slider.SetBinding(Slider.ValueProperty, nameof(LockSettingsGunhildViewModel.BLERange), BindingMode.TwoWay);
            // Visibility is bound on the whole SliderWithText and not on its inner Slider, so the
            // control and its header label hide together when SupportsAdjustableBLERange is false.
            blerangeSlider.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsAdjustableBLERange)));

            stackLayout.Children.Add(blerangeLabel);
            stackLayout.Children.Add(blerangeSlider);

            var latchboltHoldTimeLabel = SharedControls.GetHeaderLabel(SharedResource.TextLatchboltHoldTime);
            latchboltHoldTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsLatchBoltHoldTime)));

            // Built the same way with 1 and 15 and the current LatchBoltHoldTime, and visible only
            // when SupportsLatchBoltHoldTime is true.
            var latchboltHoldTimeSlider = new SliderWithText(1, 15, lockSettingsViewModel.LatchBoltHoldTime);
            latchboltHoldTimeSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.LatchBoltHoldTimeSlider);
            latchboltHoldTimeSlider.Slider.SetBinding(Slider.ValueProperty, nameof(LockSettingsGunhildViewModel.LatchBoltHoldTime), BindingMode.TwoWay);
            latchboltHoldTimeSlider.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsLatchBoltHoldTime)));

            stackLayout.Children.Add(latchboltHoldTimeLabel);
            stackLayout.Children.Add(latchboltHoldTimeSlider);

            var releaseRotationPercentLabel = SharedControls.GetHeaderLabel(SharedResource.TextReleaseRotation);
            releaseRotationPercentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsReleaseRotationPercent)));

            // Built the same way with 0 and 200 and the current ReleaseRotationPercent.
            var releaseRotationPercentSlider = new SliderWithText(0, 200, lockSettingsViewModel.ReleaseRotationPercent);
            releaseRotationPercentSlider.Slider.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.ReleaseRotationPercentSlider);
            releaseRotationPercentSlider.Slider.SetBinding(Slider.ValueProperty, nameof(LockSettingsGunhildViewModel.ReleaseRotationPercent), BindingMode.TwoWay);
            releaseRotationPercentSlider.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsReleaseRotationPercent)));

            stackLayout.Children.Add(releaseRotationPercentLabel);
            stackLayout.Children.Add(releaseRotationPercentSlider);

            stackLayout.Children.Add(SharedControls.GetSpacerSmall(SharedStyles.BackgroundGrayColor));

            var scrollView = new ScrollView
            {
                Content = stackLayout
            };
            // The scroll view takes cell (0, 0), so the settings list scrolls while the write
            // button in row 1 stays outside the scrollable area.
            mainGrid.Children.Add(scrollView, 0, 0);

            var writeSettingsButton = new RenritoButton
            {
                Text = SharedResource.TextLocksmithWriteSettings,
                BackgroundColor = SharedStyles.PayDayGreen,
                TextColor = SharedStyles.PrimaryTextColorLight
            };
            writeSettingsButton.SetAutomationId(AutomationIds.HomeCare.Locksmith.LockSettingsPage.WriteSettingsButton);
            // The command is assigned once rather than bound, so the button keeps the
            // WriteSettingsCommand instance that exists when the page is built. Only the button's
            // visibility is bound, to SupportsWritingSettings.
            writeSettingsButton.Command = lockSettingsViewModel.WriteSettingsCommand;
            writeSettingsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(lockSettingsViewModel.SupportsWritingSettings)));

            mainGrid.Children.Add(writeSettingsButton, 0, 1);

            return mainGrid;
        }
    }
}
