/*
 * Loads one lock's parameter configuration into bindable properties, lets toggles and fields edit
 * them, then writes the edited values back to the lock. The constructor reads a "Supports" flag
 * for each option, mostly from the configuration's Properties, and copies the current value only
 * when that flag is set. WriteSettings copies the values back into the same configuration and lock
 * objects in place, builds a Set LockParametersRequest from the configuration and sends it through
 * the core. SwitchAssa2500 sets a field that WriteSettings reads afterwards to offer a reference
 * drive. All commands are gated on IsBusy, which WriteSettings raises for its whole run.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using TellaRen.Exceptions;
using VelriVex;
using VelriVex.Helpers;

namespace QuabeLio.Viewmodels.Locksmith
{
    #nullable enable

    internal sealed class LockSettingsTyraHaraldViewModel : LockSettingsBaseViewModel
    {
        #region Constants
        /// <summary>
        /// Tag passed to Logger.Error when writing settings fails.
        /// </summary>
        private const string DEBUG_TAG = "LockSettingsTyraHaraldViewModel";
        #endregion

        #region Private fields
        /// <summary>
        /// Set by SwitchAssa2500 on any Assa2500 toggle, on or off, and never cleared in this
        /// class; WriteSettings then offers a reference drive after each successful write.
        /// </summary>
        private bool lockNeedsToReferenceDrive;
        private bool supportsEnableKnocking;
        private bool knockingEnabled;

        private bool supportKnockSensitivity;
        private short knockSensitivity;

        private bool supportNumberOfKnocks;
        private short numberOfKnocks;

        private bool supportsEcoMode;
        private bool ecoMode;

        private bool supportsPWMValue;
        private short pWMValue;

        /// <summary>
        /// Backing field of ShowSupportForSSF1075.
        /// </summary>
        private bool supportForSSF1075;

        private bool supportsAssa2500;
        private bool assa2500;

        private bool showSupportsReverseBeforeLocking;
        private bool supportsReverseBeforeLocking;
        private bool reverseBeforeLocking;

        private bool supportsBreakPWMLimitValue;
        private short brakeLimitPWMValue;

        private bool supportsBrakePWMValue;
        private short brakePWMValue;

        private bool hasBattery;
        private bool batteryPowered;

        private bool supportsMaxReleasePWM;
        private short maxReleasePWM;

        private bool supportsReversePulseLength;
        private short reversePulseLength;

        /// <summary>
        /// MotorBackingIndex holds a picker position (0, 1 or 2), not the raw motor backing value;
        /// the constructor and WriteSettings convert between the two.
        /// </summary>
        private bool supportsMotorBacking;
        private short motorBackingIndex;

        private short bLERange;
        #endregion

        #region Public fields
        /// <summary>
        /// Options whose Supports flag is false keep their field defaults (false or 0). Most flags
        /// are assigned before their values, so bindings see the flag and the value in that order.
        /// </summary>
        public LockSettingsTyraHaraldViewModel (
            DalviDex.AssistedLiving.DigitalKey.Model.Lock selectedLock,
            DalviDex.AssistedLiving.DigitalKey.Model.LockProperties lockProperties,
            DalviDex.AssistedLiving.DigitalKey.Model.LockParametersConfiguration lockParametersConfiguration,
            SharedUI.Navigation.INavigationService navigation,
            TellaRen.RenritoPhoneCoreApi core,
            string coreToken = "") : base(selectedLock, navigation, core, coreToken)
        {
            // Save locally for easy access with binding
            SelectedLockProperties = lockProperties;
            // Must be set before anything below, since the overrides such as
            // SupportsAdjustableBLERange read this property on every access.
            SelectedLockParametersConfiguration = lockParametersConfiguration;

            Title = SharedResources.Resources.SharedResource.TextLocksmithSettings;

            // KnockingEnabled is not yet considered here, so sensitivity and number of knocks are
            // shown from the stored flags until EnableKnocking first recalculates them.
            SupportsEnableKnocking = SelectedLockParametersConfiguration.Properties.SupportsEnableKnocking;
            if (SupportsEnableKnocking)
            {
                KnockingEnabled = SelectedLockParametersConfiguration.EnableKnocking;
            }
            SupportKnockSensitivity = SelectedLockParametersConfiguration.Properties.SupportsKnockSensitivity;
            if (SupportKnockSensitivity)
            {
                KnockSensitivity = SelectedLockParametersConfiguration.KnockSensitivity;
            }
            SupportNumberOfKnocks = SelectedLockParametersConfiguration.Properties.SupportsNumberOfKnocks;
            if (SupportNumberOfKnocks)
            {
                NumberOfKnocks = SelectedLockParametersConfiguration.NumberOfKnocks;
            }
            // Eco mode support is the one flag read from the separate LockProperties object rather
            // than from the configuration's Properties.
            SupportsEcoMode = SelectedLockProperties.SupportsEcoMode;
            if (SupportsEcoMode)
            {
                EcoMode = SelectedLockParametersConfiguration.GetEcoMode ();
            }
            SupportsPWMValue = SelectedLockParametersConfiguration.Properties.SupportsPWMValue;
            if (SupportsPWMValue)
            {
                PWMValue = SelectedLockParametersConfiguration.PWMValue;
            }
            // True when the lock supports Assa2500, or supports reverse-before-locking and the
            // locksmith permission is on, so the shared section appears whenever at least one of
            // those two options can appear. The permission here is read through the static core
            // rather than the core argument.
            ShowSupportForSSF1075 =
                SelectedLockParametersConfiguration.Properties.SupportsAssa2500 ||
                (SelectedLockParametersConfiguration.Properties.SupportsReverseBeforeLockingSupported &&
                VelriVex.AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsLocksmithReverseBeforeLockingEnabled);
            SupportsAssa2500 = SelectedLockParametersConfiguration.Properties.SupportsAssa2500;
            if (SupportsAssa2500)
            {
                Assa2500 = SelectedLockParametersConfiguration.Assa2500;
            }
            SupportsReverseBeforeLocking = SelectedLockParametersConfiguration.Properties.SupportsReverseBeforeLockingSupported;
            // Reverse-before-locking needs both lock support and the locksmith permission to be
            // shown; WriteSettings applies the same check, so without the permission the stored
            // value is kept.
            ShowSupportsReverseBeforeLocking = SupportsReverseBeforeLocking && core.DigitalKeyManager.Authorization.Permissions.IsLocksmithReverseBeforeLockingEnabled;
            if (ShowSupportsReverseBeforeLocking)
            {
                ReverseBeforeLocking = SelectedLockParametersConfiguration.ReverseBeforeLocking;
            }
            // SupportsAdjustableBLERange is the override that reads the configuration directly, so
            // it needs no field of its own to be set first.
            if (SupportsAdjustableBLERange)
            {
                BLERange = SelectedLockParametersConfiguration.AdjustableBLERange;
            }
            SupportsBreakPWMLimitValue = SelectedLockParametersConfiguration.Properties.SupportsBreakPWMLimitValue;
            if (SupportsBreakPWMLimitValue)
            {
                BrakeLimitPWMValue = SelectedLockParametersConfiguration.BrakeLimitPWMValue;
            }
            SupportsBrakePWMValue = SelectedLockParametersConfiguration.Properties.SupportsBrakePWMValue;
            if (SupportsBrakePWMValue)
            {
                BrakePWMValue = SelectedLockParametersConfiguration.BrakePWMValue;
            }
            // Battery settings are offered only for August-protocol locks that also support
            // writing settings.
            HasBattery = SelectedLock.Protocol == LockProtocolType.August &&
                         SelectedLockParametersConfiguration.Properties.SupportsWritingSettings;
            if (HasBattery)
            {
                BatteryPowered = SelectedLock.BatteryPowered;
            }

            SupportsMaxReleasePWM = SelectedLockParametersConfiguration.Properties.SupportsMaxReleasePWM;
            if (SupportsMaxReleasePWM)
            {
                MaxReleasePWM = SelectedLockParametersConfiguration.MaxReleasePWM;
            }

            SupportsReversePulseLength = SelectedLockParametersConfiguration.Properties.SupportsReversePulseLength;
            if (SupportsReversePulseLength)
            {
                ReversePulseLength = SelectedLockParametersConfiguration.ReversePulseLength;
            }

            SupportsMotorBacking = SelectedLockParametersConfiguration.Properties.SupportsMotorBacking;
            if (SupportsMotorBacking)
            {
                // Maps the raw value to a picker index: 28 gives 1, 35 gives 2, and any other
                // value gives 0. For example, a stored value of 20 shows as index 0 and is written
                // back as 1 by WriteSettings.
                MotorBackingIndex = 0;
                if (SelectedLockParametersConfiguration.MotorBacking == 28)
                {
                    MotorBackingIndex = 1;
                }
                else if (SelectedLockParametersConfiguration.MotorBacking == 35)
                {
                    MotorBackingIndex = 2;
                }
            }
            // Getter-only override, so this assignment in the constructor is the only place it can
            // be set.
            SupportsWritingSettings = SelectedLockParametersConfiguration.Properties.SupportsWritingSettings;

            // Commands
            WriteSettingsCommand = new AsyncCommand(WriteSettings, canExecute: () => { return !IsBusy; });
            SwitchAssa2500Command = new Command(SwitchAssa2500, (object parameter) => { return !IsBusy; });
            SwitchReverseBeforeLockingCommand = new Command(SwitchReverseBeforeLocking, (object parameter) => { return !IsBusy; });
            EnableKnockingCommand = new Command(EnableKnocking, (object parameter) => { return !IsBusy; });
        }

        /// <summary>
        /// Exposed so bindings can reach the raw objects. WriteSettings edits the same
        /// configuration object these properties return.
        /// </summary>
        public DalviDex.AssistedLiving.DigitalKey.Model.LockProperties SelectedLockProperties { get; }
        public DalviDex.AssistedLiving.DigitalKey.Model.LockParametersConfiguration SelectedLockParametersConfiguration { get; }

        /// <summary>
        /// Supports properties have private setters: only the constructor and EnableKnocking change
        /// them. SetProperty stores the value and notifies bindings.
        /// </summary>
        public bool SupportsEnableKnocking
        {
            get => supportsEnableKnocking;
            private set => SetProperty (ref supportsEnableKnocking, value);
        }
        public bool KnockingEnabled
        {
            get => knockingEnabled;
            set => SetProperty (ref knockingEnabled, value);
        }

        public bool SupportKnockSensitivity
        {
            get => supportKnockSensitivity;
            private set => SetProperty (ref supportKnockSensitivity, value);
        }
        public short KnockSensitivity
        {
            get => knockSensitivity;
            set => SetProperty (ref knockSensitivity, value);
        }

        public bool SupportNumberOfKnocks
        {
            get => supportNumberOfKnocks;
            private set => SetProperty (ref supportNumberOfKnocks, value);
        }
        public short NumberOfKnocks
        {
            get => numberOfKnocks;
            set => SetProperty (ref numberOfKnocks, value);
        }

        public bool SupportsEcoMode
        {
            get => supportsEcoMode;
            private set => SetProperty (ref supportsEcoMode, value);
        }

        public bool EcoMode
        {
            get => ecoMode;
            set => SetProperty (ref ecoMode, value);
        }

        public bool SupportsPWMValue
        {
            get => supportsPWMValue;
            private set => SetProperty (ref supportsPWMValue, value);
        }

        public short PWMValue
        {
            get => pWMValue;
            set => SetProperty (ref pWMValue, value);
        }

        /// <summary>
        /// Visibility of the section that holds the Assa2500 and reverse-before-locking options.
        /// </summary>
        public bool ShowSupportForSSF1075
        {
            get => supportForSSF1075;
            private set => SetProperty (ref supportForSSF1075, value);
        }

        public bool SupportsAssa2500
        {
            get => supportsAssa2500;
            private set => SetProperty (ref supportsAssa2500, value);
        }

        public bool Assa2500
        {
            get => assa2500;
            set => SetProperty (ref assa2500, value);
        }

        public bool ShowSupportsReverseBeforeLocking
        {
            get => showSupportsReverseBeforeLocking;
            private set => SetProperty (ref showSupportsReverseBeforeLocking, value);
        }

        public bool SupportsReverseBeforeLocking
        {
            get => supportsReverseBeforeLocking;
            private set => SetProperty (ref supportsReverseBeforeLocking, value);
        }

        public bool ReverseBeforeLocking
        {
            get => reverseBeforeLocking;
            set => SetProperty (ref reverseBeforeLocking, value);
        }

        public bool SupportsBreakPWMLimitValue
        {
            get => supportsBreakPWMLimitValue;
            private set => SetProperty (ref supportsBreakPWMLimitValue, value);
        }

        public short BrakeLimitPWMValue
        {
            get => brakeLimitPWMValue;
            set => SetProperty (ref brakeLimitPWMValue, value);
        }

        public bool SupportsBrakePWMValue
        {
            get => supportsBrakePWMValue;
            private set => SetProperty (ref supportsBrakePWMValue, value);
        }

        public short BrakePWMValue
        {
            get => brakePWMValue;
            set => SetProperty (ref brakePWMValue, value);
        }

        public bool HasBattery
        {
            get => hasBattery;
            private set => SetProperty (ref hasBattery, value);
        }

        public bool BatteryPowered
        {
            get => batteryPowered;
            set => SetProperty (ref batteryPowered, value);
        }

        public bool SupportsMaxReleasePWM
        {
            get => supportsMaxReleasePWM;
            private set => SetProperty (ref supportsMaxReleasePWM, value);
        }

        public short MaxReleasePWM
        {
            get => maxReleasePWM;
            set => SetProperty (ref maxReleasePWM, value);
        }

        public bool SupportsReversePulseLength
        {
            get => supportsReversePulseLength;
            private set => SetProperty (ref supportsReversePulseLength, value);
        }

        public short ReversePulseLength
        {
            get => reversePulseLength;
            set => SetProperty (ref reversePulseLength, value);
        }

        public bool SupportsMotorBacking
        {
            get => supportsMotorBacking;
            private set => SetProperty (ref supportsMotorBacking, value);
        }

        /// <summary>
        /// Picker position, not the raw value sent to the lock; see the mapping in the constructor
        /// and WriteSettings.
        /// </summary>
        public short MotorBackingIndex
        {
            get => motorBackingIndex;
            set => SetProperty (ref motorBackingIndex, value);
        }

        public Command SwitchAssa2500Command { get; }
        public Command SwitchReverseBeforeLockingCommand { get; }
        public Command EnableKnockingCommand { get; }
        #endregion

        #region Overrides
        /// <summary>
        /// These overrides are evaluated on every read from the configuration's Properties rather
        /// than cached, so they follow that object.
        /// </summary>
        public override bool SupportsLiftDoorHandleBeforeLocking => SelectedLockParametersConfiguration.Properties.SupportsLiftDoorHandleBeforeLocking;
        public override bool SupportsSluggishDoor => SelectedLockParametersConfiguration.Properties.SupportsSluggishDoor;
        public override bool SupportsLatchbolt => SelectedLockParametersConfiguration.Properties.SupportsLatchbolt;
        public override bool SupportsAdjustableBLERange => SelectedLockParametersConfiguration.Properties.SupportsAdjustableBLERange;
        /// <summary>
        /// Stored locally and copied into AdjustableBLERange by WriteSettings only when
        /// SupportsAdjustableBLERange is true.
        /// </summary>
        public override short BLERange
        {
            get => bLERange;
            set => SetProperty (ref bLERange, value);
        }
        public override bool SupportsWritingSettings { get; }
        public override Xamarin.CommunityToolkit.ObjectModel.AsyncCommand WriteSettingsCommand { get; }
        #endregion

        #region Events
        /// <summary>
        /// Runs the base handling first, then makes the three toggle commands re-query their
        /// !IsBusy condition so bound switches are disabled during a write.
        /// </summary>
        protected override async Task OnIsBusyChanged ()
        {
            await base.OnIsBusyChanged();

            SwitchAssa2500Command.ChangeCanExecute();
            SwitchReverseBeforeLockingCommand.ChangeCanExecute();
            EnableKnockingCommand.ChangeCanExecute();
        }
        #endregion

        #region Async commands
        /// <summary>
        /// Order: mark busy, copy values into the configuration and lock, show progress, send the
        /// request, hide progress with the outcome, then on success optionally run a reference
        /// drive and close the modal. On failure the page stays open with an error alert. The
        /// configuration keeps the edited values, so a retry sends them again.
        /// </summary>
        private async Task WriteSettings ()
        {
            // Disables every command, so a second write cannot start while this one runs.
            IsBusy = true;

            Exception? exception = null;
            try
            {
                // Stamps the configuration with the locksmith version before its parameters are
                // collected.
                SelectedLockParametersConfiguration.LockSmithVersion = LockParametersConfiguration.LOCKSMITH;
                // Knocking, sensitivity, count, eco mode and brake values are
                // copied unconditionally, unlike the guarded options below; for unsupported
                // options these carry the defaults the constructor left in place (false or 0), not
                // the lock's stored values.
                SelectedLockParametersConfiguration.EnableKnocking = KnockingEnabled;
                SelectedLockParametersConfiguration.KnockSensitivity = KnockSensitivity;
                SelectedLockParametersConfiguration.NumberOfKnocks = NumberOfKnocks;
                SelectedLockParametersConfiguration.SetEcoMode(EcoMode);
                if (SupportsPWMValue)
                {
                    SelectedLockParametersConfiguration.PWMValue = PWMValue;
                }
                // Door handle, sluggish door and latchbolt flags live on the lock object, not the
                // configuration, and are copied whether or not the lock supports them.
                SelectedLock.RequiresLiftedDoorHandleBeforeLocking = LiftDoorHandleBeforeLocking;
                SelectedLock.SluggishDoor = SluggishDoor;
                SelectedLock.Latchbolt = Latchbolt;
                if (SupportsAssa2500)
                {
                    SelectedLockParametersConfiguration.Assa2500 = Assa2500;
                }
                if (ShowSupportsReverseBeforeLocking)
                {
                    SelectedLockParametersConfiguration.ReverseBeforeLocking = ReverseBeforeLocking;
                }
                if (SupportsAdjustableBLERange)
                {
                    SelectedLockParametersConfiguration.AdjustableBLERange = BLERange;
                }
                SelectedLockParametersConfiguration.BrakeLimitPWMValue = BrakeLimitPWMValue;
                SelectedLockParametersConfiguration.BrakePWMValue = BrakePWMValue;
                if (HasBattery)
                {
                    SelectedLock.BatteryPowered = BatteryPowered;
                }

                if (SupportsMaxReleasePWM)
                {
                    SelectedLockParametersConfiguration.MaxReleasePWM = MaxReleasePWM;
                }

                if (SupportsReversePulseLength)
                {
                    SelectedLockParametersConfiguration.ReversePulseLength = ReversePulseLength;
                }

                if (SupportsMotorBacking)
                {
                    // Inverse of the constructor mapping: index 1 gives 28, index 2 gives 35, and
                    // index 0 or any other index gives 1.
                    short newMotorBackingValue = 1;
                    if (MotorBackingIndex == 1)
                    {
                        newMotorBackingValue = 28;
                    }
                    else if (MotorBackingIndex == 2)
                    {
                        newMotorBackingValue = 35;
                    }

                    SelectedLockParametersConfiguration.MotorBacking = newMotorBackingValue;
                }

                await navigation.ShowProgress (SharedResources.Resources.SharedResource.TextLocksmithWriteSettingsDesc);
                LockParametersRequest request = new LockParametersRequest (SelectedLock.ObjectId);
                // The battery flag is sent only when the battery option was loaded and shown; null
                // leaves the lock's stored flag as it is.
                request.HasBattery = HasBattery ? BatteryPowered : (bool?)null;
                request.Type = LockParametersRequestType.Set;
                // GetParameters is called only after all edits above, so the request carries the
                // updated configuration. Moving this line earlier would send stale values.
                request.ParametersToSet = SelectedLockParametersConfiguration.GetParameters ();
                request.Token = coreToken;
                // The response is not inspected; a failed write is detected only through an
                // exception.
                await core.ProcessRequest<LockParametersRequest, LockParametersResponse> (request);
            }
            catch (TellaRenException exc)
            {
                exception = exc;
                Logger.Error (DEBUG_TAG, string.Format ("TellaRenException when writing settings to Lock. Exception: {0}", exception), exc);
            }
            catch (Exception exc)
            {
                exception = exc;
                Logger.Error (DEBUG_TAG, string.Format ("Unhandled Exception when writing settings to Lock. Exception: {0}", exception), exc);
            }
            finally
            {
                // Runs on success and failure alike, so the progress overlay is always closed. The
                // flag tells the navigation service whether the write succeeded.
                await navigation.HideProgress(exception == null);

                if (exception != null)
                {
                    await navigation.ShowErrorAlert (exception);
                }
            }

            // Asked only after a successful write in which Assa2500 was toggled during this page's
            // lifetime. Declining still closes the modal below.
            if (lockNeedsToReferenceDrive && exception == null)
            {
                bool result = await navigation.AskQuestion(
                    SharedResources.Resources.SharedResource.TextLocksmithChangedSettingThatNeedReferenceRunTitle,
                    SharedResources.Resources.SharedResource.TextLocksmithChangedSettingThatNeedReferenceRunMessage);

                if (result)
                {
                    // Runs the reference drive on the selected lock with the same core and token
                    // used for the write.
                    await VelriVex.Helpers.Common.DoReferenceDriveOperation(navigation, core, coreToken, SelectedLock, null);
                }
            }

            if (exception == null)
            {
                // Closing happens only on success, leaving the settings in place after an error so
                // the user can try again.
                await navigation.PopModalAsync();
            }

            // Reached after the question, reference drive and modal close, so the commands stay
            // disabled through all of those steps.
            IsBusy = false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Parameters that are not ToggledEventArgs are ignored. Any toggle marks the lock as
        /// needing a reference drive. Turning Assa2500 on also forces
        /// lift-door-handle-before-locking on when supported; turning it off leaves that flag
        /// unchanged.
        /// </summary>
        private void SwitchAssa2500(object parameter)
        {
            if (parameter is ToggledEventArgs eventArgs)
            {
                Assa2500 = eventArgs.Value;

                lockNeedsToReferenceDrive = true;
                if (eventArgs.Value && SelectedLockParametersConfiguration.Properties.SupportsLiftDoorHandleBeforeLocking)
                {
                    LiftDoorHandleBeforeLocking = true;
                }
            }
        }

        /// <summary>
        /// Only updates the local value. WriteSettings sends it only when
        /// ShowSupportsReverseBeforeLocking is true.
        /// </summary>
        private void SwitchReverseBeforeLocking(object parameter)
        {
            if (parameter is ToggledEventArgs eventArgs)
            {
                ReverseBeforeLocking = eventArgs.Value;
            }
        }

        /// <summary>
        /// The value changes only for ToggledEventArgs, but the recalculation below runs for any
        /// parameter. Hiding sensitivity and number of knocks does not reset them, and
        /// WriteSettings still writes their current values.
        /// </summary>
        private void EnableKnocking(object parameter)
        {
            if (parameter is ToggledEventArgs eventArgs)
            {
                KnockingEnabled = eventArgs.Value;
            }

            // Needs recalculation, there might be more or less values
            // eg. only show when enable knocking is on
            SupportNumberOfKnocks = SelectedLockParametersConfiguration.Properties.SupportsNumberOfKnocks &&
                KnockingEnabled;
            SupportKnockSensitivity = SelectedLockParametersConfiguration.Properties.SupportsKnockSensitivity &&
                KnockingEnabled;
        }
        #endregion
    }
}
