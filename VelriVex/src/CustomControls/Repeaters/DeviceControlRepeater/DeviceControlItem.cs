/*
 * Wraps one Lock as a bindable row model for a device control list. It turns the lock's fields,
 * four nullable override flags and global core/workspace state into automation IDs, visibility
 * flags, column spans and grid column definitions. Instances come from the static factory, which
 * alone sets the header, description and wake-up flag. Nearly every property is computed on each
 * read, so a binding sees current lock data whenever it re-reads. Swapping the lock through Item
 * or RefreshLock raises PropertyChanged with an empty name, which by convention tells listeners to
 * refresh every property; a schedule change raises only IsEnabled.
 */
using System;
using System.ComponentModel;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace VelriVex.CustomControls.Repeaters.DeviceControlRepeater
{
    public class DeviceControlItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing lock for almost every getter here; each getter dereferences it without a null
        /// check, so it must hold a lock before any binding reads the item.
        /// </summary>
        private Lock lockDevice;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Header { get; private set; } = string.Empty;

        public string Description { get; private set; } = string.Empty;

        /// <summary>
        /// Defaults to true and is changed only by the factory; it is ANDed with the lock's WakeUp
        /// type in ShowWakeUpInformation and raises no change notification of its own.
        /// </summary>
        private bool showWakeUpInformation = true;

        /// <summary>
        /// Private so construction goes through CreateDeviceControlItem, whose object initializer
        /// fills the header, description and wake-up flag after this runs.
        /// </summary>
        private DeviceControlItem(Lock lockDevice, string currentDeviceOwner)
        {
            this.lockDevice = lockDevice;
            this.CurrentDeviceOwner = currentDeviceOwner;
        }

        /// <summary>
        /// With the default empty header and description, HeaderVisible and DescriptionVisible are
        /// false; a null passed for either is treated the same way because both checks use
        /// IsNullOrEmpty.
        /// </summary>
        public static DeviceControlItem CreateDeviceControlItem(Lock lockDevice, string currentDeviceOwner, bool showWakeUpInfo = true, string header = "", string description = "")
        {
            return new DeviceControlItem(lockDevice, currentDeviceOwner)
            {
                showWakeUpInformation = showWakeUpInfo,
                Header = header,
                Description = description
            };
        }

        /// <summary>
        /// The four button IDs share one format and differ only in the literal operation word
        /// placed between category and serial number, so each button of the same lock gets a
        /// distinct ID.
        /// </summary>
        public string UnlockButtonTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.LockOperationButton, this.lockDevice.Category, "Unlock", this.lockDevice.SerialNumber);

        public string LockButtonTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.LockOperationButton, this.lockDevice.Category, "Lock", this.lockDevice.SerialNumber);

        public string ArriveButtonTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.LockOperationButton, this.lockDevice.Category, "Arrive", this.lockDevice.SerialNumber);

        public string DepartureButtonTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.LockOperationButton, this.lockDevice.Category, "Depart", this.lockDevice.SerialNumber);

        public string TestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.Item, this.lockDevice.Category, this.lockDevice.SerialNumber);

        public string WakeUpTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.WakeUpLabel, this.lockDevice.Category, this.lockDevice.SerialNumber);

        public string HeaderTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.HeaderLabel, this.lockDevice.Category, this.lockDevice.SerialNumber);

        public string DescriptionTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.DescriptionLabel, this.lockDevice.Category, this.lockDevice.SerialNumber);

        /// <summary>
        /// Unlike the other IDs, this one also embeds the last known battery status as its first
        /// argument, so the ID changes when the status changes.
        /// </summary>
        public string ShowBatteryStatusTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.BatteryStatuslayout, this.lockDevice.LastKnownBatteryStatus, this.lockDevice.Category, this.lockDevice.SerialNumber);

        public string LiftHandleBeforeLockingTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.LiftHandleBeforeLockingLayout, this.lockDevice.Category, this.lockDevice.SerialNumber);

        public string SluggishDoorTestAutomationId => string.Format(AutomationIds.DalviDexShared.DeviceControlItem.SluggishDoorLayout, this.lockDevice.Category, this.lockDevice.SerialNumber);

        /// <summary>
        /// The four overrides work alike: null falls back to the lock-derived default, while true
        /// or false forces the result. Setting them raises no PropertyChanged, so a bound view
        /// picks up a change only on a later full refresh such as assigning Item.
        /// </summary>
        public bool? OverrideUnlockButtonVisibility { get; set; }

        public bool? OverrideLockButtonVisibility { get; set; }

        public bool? OverrideArrivalButtonVisibility { get; set; }

        public bool? OverrideDepartureButtonVisibility { get; set; }

        public Lock Item
        {
            get => this.lockDevice;
            set
            {
                this.lockDevice = value;
                // An empty property name makes listeners re-read every property, which is needed
                // because nearly all of them derive from the replaced lock.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Example: a lock with Low battery is disabled even when the schedule grants access; a
        /// lock with a non-low status is enabled unless a schedule evaluation state exists and is
        /// not Granted.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (this.lockDevice.LastKnownBatteryStatus == BatteryStatus.Low)
                {
                    return false;
                }

                if (this.IsGrantedLockAccessBySchedule == false)
                {
                    return false;
                }

                return true;
            }
        }

        public bool ShowLiftDoorHandleBeforeLockingInformation => this.lockDevice.RequiresLiftedDoorHandleBeforeLocking;

        public bool ShowSluggishDoorInformation => this.lockDevice.SluggishDoor;

        /// <summary>
        /// Both conditions must hold: the lock must have a wake-up type other than None and the
        /// factory flag must not have switched the information off.
        /// </summary>
        public bool ShowWakeUpInformation => this.lockDevice.WakeUp != LockWakeUpType.None && this.showWakeUpInformation;

        public LockWakeUpType WakeUpType => this.lockDevice.WakeUp;

        public string CurrentDeviceOwner { get; private set; }

        /// <summary>
        /// The header line is shown if any one of the five pieces of information inside it is
        /// shown, and hidden only when all five are off.
        /// </summary>
        public bool HeaderLineVisible => this.HeaderVisible || this.DescriptionVisible || this.ShowWakeUpInformation || this.ShowLiftDoorHandleBeforeLockingInformation || this.ShowSluggishDoorInformation;

        public bool RegistrationButtonsLayoutVisible => this.AllowArrivalRegistration || this.AllowDepartureRegistration;

        /// <summary>
        /// The separator sits between two buttons, so it appears only when both are visible.
        /// </summary>
        public bool UnlockLockSeparationLineVisible => this.UnlockButtonVisible && this.LockButtonVisible;

        public bool HeaderVisible
        {
            get
            {
                if (string.IsNullOrEmpty(this.Header))
                {
                    return false;
                }

                return true;
            }
        }

        public bool DescriptionVisible
        {
            get
            {
                if (string.IsNullOrEmpty(this.Description))
                {
                    return false;
                }

                return true;
            }
        }

        public bool UnlockButtonVisible
        {
            get
            {
                if (this.OverrideUnlockButtonVisibility != null)
                {
                    return (bool)this.OverrideUnlockButtonVisibility;
                }

                return true;
            }
        }

        public bool LockButtonVisible
        {
            get
            {
                if (this.OverrideLockButtonVisibility != null)
                {
                    return (bool)this.OverrideLockButtonVisibility;
                }

                // Without an override, locks marked UnlockOnly or Latchbolt hide the lock button.
                return !this.lockDevice.UnlockOnly && !this.lockDevice.Latchbolt;
            }
        }

        /// <summary>
        /// Example: a latchbolt lock with no overrides hides the lock button, so UnlockButtonSpan
        /// is 2 and this stays 1; if both buttons are forced hidden, both spans become 2.
        /// </summary>
        public int LockButtonSpan
        {
            get
            {
                if (this.UnlockButtonVisible == false)
                {
                    return 2;
                }

                return 1;
            }
        }

        public int UnlockButtonSpan
        {
            get
            {
                if (this.LockButtonVisible == false)
                {
                    return 2;
                }

                return 1;
            }
        }

        public bool AllowArrivalRegistration
        {
            get
            {
                if (this.OverrideArrivalButtonVisibility != null)
                {
                    return (bool)this.OverrideArrivalButtonVisibility;
                }

                // Without an override, only client locks and medicine cabinet locks offer arrival
                // registration; every other category hides it. AllowDepartureRegistration applies
                // the same rule.
                if (this.lockDevice.Category == LockCategoryType.ClientLock ||
                    this.lockDevice.Category == LockCategoryType.MedicineCabinetLock)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Departure spans both columns when arrival is hidden; the two span properties mirror each
        /// other in the same way as the lock and unlock spans.
        /// </summary>
        public int DepartureRegistrationButtonSpan
        {
            get
            {
                if (this.AllowArrivalRegistration == false)
                {
                    return 2;
                }

                return 1;
            }
        }

        public int ArrivalRegistrationButtonSpan
        {
            get
            {
                if (this.AllowDepartureRegistration == false)
                {
                    return 2;
                }

                return 1;
            }
        }

        public bool AllowDepartureRegistration
        {
            get
            {
                if (this.OverrideDepartureButtonVisibility != null)
                {
                    return (bool)this.OverrideDepartureButtonVisibility;
                }

                if (this.lockDevice.Category == LockCategoryType.ClientLock ||
                    this.lockDevice.Category == LockCategoryType.MedicineCabinetLock)
                {
                    return true;
                }

                return false;
            }
        }

        public bool ShowBatteryStatus
        {
            get
            {
                // A lock that is not battery powered never shows a status, whatever its last known
                // value; a battery-powered lock with Low status always shows it.
                if (this.lockDevice.BatteryPowered == false)
                {
                    return false;
                }

                if (this.lockDevice.LastKnownBatteryStatus == BatteryStatus.Low)
                {
                    return true;
                }

                // Non-low statuses show only when the core flag is set and the status is not
                // ordered below Critical. A null CoreInfo counts as unset, so the icon is
                // hidden.
                return AbstractVelriVex.Core.CoreInfo?.ShowCriticalBatteryInformationIcons == true && !(this.lockDevice.LastKnownBatteryStatus < BatteryStatus.Critical);
            }
        }

        public BatteryStatus LastKnownBatteryStatus => this.lockDevice.LastKnownBatteryStatus;

        public bool IsGrantedLockAccessBySchedule
        {
            get
            {
                // A missing schedule set counts as granted, so locks without access schedules stay
                // enabled; otherwise only a last evaluation state of Granted grants access.
                if (AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules == null ||
                    AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules.LastLockAccessScheduleEvaluationState == LockAccessScheduleState.Granted)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only a newer copy of the same lock, matched by ObjectId, may replace the current one; it
        /// is assigned through Item so listeners are notified. A different lock throws and leaves
        /// the current item in place.
        /// </summary>
        public void RefreshLock(Lock updatedLock)
        {
            if (this.Item.ObjectId == updatedLock.ObjectId)
            {
                this.Item = updatedLock;
                return;
            }

            throw new Exception("Unable to replace with another lock.");
        }

        /// <summary>
        /// Expected to be called when schedule evaluation changes; it notifies only IsEnabled,
        /// since that is the single property here that reads the schedule state.
        /// </summary>
        internal void OnLockAccessScheduleStateChanged()
        {
            Logger.Info("DEVELOPER", $"Updating DeviceControlItem with AccessScheduleState: {AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules?.LastLockAccessScheduleEvaluationState} for Lock: {this.lockDevice.SerialNumber}");

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        }

        #region Device UI control STYLING

        /// <summary>
        /// A new collection is built on every read. Both buttons visible gives two equal star
        /// columns; otherwise a single auto-width column is returned.
        /// </summary>
        public Xamarin.Forms.ColumnDefinitionCollection LockControlColumnDefinitions
        {
            get
            {
                if (this.LockButtonVisible == true &&
                    this.UnlockButtonVisible == true)
                {
                    return new Xamarin.Forms.ColumnDefinitionCollection()
                    {
                        new Xamarin.Forms.ColumnDefinition
                        {
                            Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star)
                        },
                        new Xamarin.Forms.ColumnDefinition
                        {
                            Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star)
                        }
                    };
                }
                else
                {
                    return new Xamarin.Forms.ColumnDefinitionCollection()
                    {
                        new Xamarin.Forms.ColumnDefinition
                        {
                            Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Auto)
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Same layout rule as the lock controls, keyed on arrival and departure: two equal star
        /// columns when both are allowed, else one auto column.
        /// </summary>
        public Xamarin.Forms.ColumnDefinitionCollection RegistrationColumnDefinitions
        {
            get
            {
                if (this.AllowArrivalRegistration == true &&
                    this.AllowDepartureRegistration == true)
                {
                    return new Xamarin.Forms.ColumnDefinitionCollection()
                    {
                        new Xamarin.Forms.ColumnDefinition
                        {
                            Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star)
                        },
                        new Xamarin.Forms.ColumnDefinition
                        {
                            Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star)
                        }
                    };
                }
                else
                {
                    return new Xamarin.Forms.ColumnDefinitionCollection()
                    {
                        new Xamarin.Forms.ColumnDefinition
                        {
                            Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Auto)
                        }
                    };
                }
            }
        }
        #endregion
    }
}
