using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using TellaRen;
using TellaRen.Exceptions;
using SharedCore.Logging;
using SharedUI.Navigation;
using SharedResources.Resources;

namespace QuabeLio.Viewmodels.Locksmith
{
    /// <summary>
    /// This is the ViewModel for Gunhild specific Lock Settings in Locksmith
    /// </summary>
    internal sealed class LockSettingsGunhildViewModel : LockSettingsBaseViewModel
    {
        private const string DEBUG_TAG = nameof(LockSettingsGunhildViewModel);

        private readonly GunhildLockSettings gunhildLockSettings;
        #region Backing variables
        private short bleRange;
        private short latchBoltHoldTime;
        private short releaseRotationPercent;
        #endregion

        /// <summary>
        /// Creates a new instance for <see cref="LockSettingsGunhildViewModel"/>
        /// </summary>
        /// <param name="selectedLock">The currently selected Lock reference</param>
        /// <param name="gunhildLockSettings">The Gunhild specific Lock settings</param>
        /// <param name="navigation">The navigation service to use</param>
        /// <param name="core">The TellaRen to use for sending requests</param>
        /// <param name="coreToken">The TellaRen specific activation token to use</param>
        public LockSettingsGunhildViewModel(Lock selectedLock, GunhildLockSettings gunhildLockSettings, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken)
            : base(selectedLock, navigation, core, coreToken)
        {
            this.gunhildLockSettings = gunhildLockSettings;
            bleRange = gunhildLockSettings.BLETransmitStrength;
            latchBoltHoldTime = gunhildLockSettings.LatchBoltHoldTime;
            releaseRotationPercent = gunhildLockSettings.ReleaseRotationPercent;

            // This screen always allows writing, unlike the base default that subclasses override.
            SupportsWritingSettings = true;
            WriteSettingsCommand = new AsyncCommand(WriteSettings, canExecute: () => !IsBusy);
        }

        #region Properties
        /// <summary>
        /// Contains whether the underlying Lock model supports adjustable BLE range
        /// </summary>
        public override bool SupportsAdjustableBLERange
        {
            get
            {
                // The availability of each option comes from the lock's own reported settings,
                // which lets the view hide controls the lock does not support.
                return gunhildLockSettings.SupportsBLETransmitStrength;
            }
        }
        /// <summary>
        /// Contains whether the underlying Lock model supports adjustable BLE latch bolt hold time
        /// </summary>
        public bool SupportsLatchBoltHoldTime
        {
            get
            {
                return gunhildLockSettings.SupportsLatchBoltHoldTime;
            }
        }
        /// <summary>
        /// Contains whether the underlying Lock model supports adjustable release rotation percent
        /// </summary>
        public bool SupportsReleaseRotationPercent
        {
            get
            {
                return gunhildLockSettings.SupportsReleaseRotationPercent;
            }
        }

        /// <summary>
        /// Contains the BLE broadcasting range in meter
        /// </summary>
        public override short BLERange
        {
            get => gunhildLockSettings.BLETransmitStrength;
            set
            {
                // The backing field only decides whether a change notification fires; the getter
                // reads from the settings object, which is what actually gets written to the lock.
                if (SetProperty(ref bleRange, value))
                    gunhildLockSettings.BLETransmitStrength = value;
            }
        }
        /// <summary>
        /// Contains the Latch Bolt Hold Time in milliseconds
        /// </summary>
        public short LatchBoltHoldTime
        {
            get => gunhildLockSettings.LatchBoltHoldTime;
            set
            {
                // The same rule applies here: only a value that differs from the last one set is
                // copied into the settings object and announced.
                if (SetProperty(ref latchBoltHoldTime, value))
                    gunhildLockSettings.LatchBoltHoldTime = value;
            }
        }
        /// <summary>
        /// Contains the Release Rotation Percent value where 0% equals full locked and 100% equals full open
        /// </summary>
        public short ReleaseRotationPercent
        {
            get => gunhildLockSettings.ReleaseRotationPercent;
            set
            {
                // The same rule applies here: only a value that differs from the last one set is
                // copied into the settings object and announced.
                if (SetProperty(ref releaseRotationPercent, value))
                    gunhildLockSettings.ReleaseRotationPercent = value;
            }
        }

        /// <summary>
        /// Contains whether the ViewModel supports writing the Lock settings to a Unit
        /// </summary>
        public override bool SupportsWritingSettings { get; }

        /// <summary>
        /// Contains the command for writing the settings stored in the ViewModel to the selected Lock
        /// </summary>
        public override AsyncCommand WriteSettingsCommand { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the Lock settings stored in the VieModel to the selected Lock
        /// </summary>
        /// <returns>A task tracking the execution of this method</returns>
        private async Task WriteSettings()
        {
            // While busy, the command's canExecute returns false, which keeps a second write from
            // starting during one already in progress.
            IsBusy = true;
            // The failure is captured rather than rethrown, so the finally block can hide progress
            // and choose between the error alert and closing the screen.
            Exception exception = null;
            try
            {
                await navigation.ShowProgress(SharedResource.TextLocksmithWriteSettingsDesc);
                LockGunhildSettingsRequest lockSettingsRequest = new(SelectedLock.ObjectId, gunhildLockSettings)
                {
                    Token = coreToken
                };

                // The request carries the whole settings object, so every value edited through the
                // properties above is sent in one call, including options the lock reports as
                // unsupported.
                await core.ProcessRequest(lockSettingsRequest);
            }
            catch (TellaRenException e)
            {
                // This catch has to come before the general one, or lock-core failures would be
                // logged as unhandled.
                exception = e;
                Logger.Error(DEBUG_TAG, $"TellaRenException when writing settings to Lock. Exception: {exception}", e);
            }
            catch (Exception e)
            {
                exception = e;
                Logger.Error(DEBUG_TAG, $"Unhandled Exception when writing settings to Lock. Exception: {exception}", e);
            }
            finally
            {
                // The progress indicator is always hidden first, with a flag saying whether the
                // write succeeded, before any alert or navigation.
                await navigation.HideProgress(exception == null);
                if (exception != null)
                {
                    // The screen stays open after a failure so staff can adjust the values and
                    // retry.
                    await navigation.ShowErrorAlert(exception);
                }
                else
                {
                    // pop this modal if settings have been sent without error
                    await navigation.PopModalAsync();
                }
            }
            // Reached only after the finally block's navigation calls complete, so the command
            // stays disabled until then.
            IsBusy = false;
        }
        #endregion
    }
}
