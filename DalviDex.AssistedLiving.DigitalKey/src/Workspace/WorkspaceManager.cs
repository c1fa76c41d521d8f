/*
 * Keeps the current organization's lock access schedule and decides whether access is allowed at
 * the present moment. Schedules are fetched from the model by organization id, and the first one
 * becomes ActiveLockAccessSchedules. OnAccessesChanged only reloads it, while
 * LoadLockAccessSchedule reloads and then evaluates. Evaluation shifts internet UTC time into the
 * server time zone from settings and checks its time of day against each schedule item's window.
 * The result is stored on the schedule object, and LockAccessScheduleStateChanged is raised only
 * when it differs from the stored value. Battery changes reported by the model are passed on as
 * LockBatteryStatusChanged with the affected lock.
 */
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TimeZoneConverter;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.DigitalKey.Workspace
{
    public class WorkspaceManager
    {
        #region Private members
        private const string DEBUG_TAG = "WorkspaceManager";

        // Used for updating collections when multiple accesses updates
        protected SemaphoreSlim UpdateCollectionMutex;

        private readonly ModelManager modelManager;
        private readonly IConnectionStatusManager connectionStatus;
        private readonly ISettingsManager settingsManager;
        private readonly IDigitalKeyAuthorization resourceAuthorization;

        protected object pendingWorkshiftLock = new object();
        #endregion

        #region Events
        public event EventHandler<LockAccessScheduleState> LockAccessScheduleStateChanged;

        public event EventHandler<LockBatteryStatusChangedEventArgs> LockBatteryStatusChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Null when no schedule exists for the organization or after ResetWorkspace.
        /// EvaluateLockAccessSchedule treats null as Granted.
        /// </summary>
        public LockAccessSchedule ActiveLockAccessSchedules { get; internal set; }
        #endregion

        #region Constructors
        internal WorkspaceManager(
            IDigitalKeyAuthorization authorization,
            ModelManager model,
            IConnectionStatusManager connectionStatusManager,
            ISettingsManager settings)
        {
            UpdateCollectionMutex = new SemaphoreSlim(1);
            resourceAuthorization = authorization;
            modelManager = model;
            connectionStatus = connectionStatusManager;
            settingsManager = settings;

            ActiveLockAccessSchedules = null;

            modelManager.LockBatteryStatusChanged += ModelManager_LockBatteryStatusChanged;
        }
        #endregion

        internal async Task OnAccessesChanged()
        {
            Logger.Info(DEBUG_TAG, "Detected updated Accesses from CacheManager, Reloading LockSchedules...");

            var lockAccessSchedules = await modelManager.GetLockAccessSchedulesByOrganisationId(resourceAuthorization.CurrentOrganizationId);
            // FirstOrDefault yields null when the organization has no schedules. The Count logged
            // below requires the returned list itself to be non-null.
            ActiveLockAccessSchedules = lockAccessSchedules.FirstOrDefault();

            Logger.Info(DEBUG_TAG, $"Loading schedule complete found {lockAccessSchedules.Count} schedules, selected the first");
        }

        #region Override functions

        /// <summary>
        /// Initializes the workspace manager.
        /// </summary>
        public Task Initialize()
        {
            return Task.CompletedTask;
        }
        #endregion

        internal void ResetWorkspace()
        {
            ActiveLockAccessSchedules = null;
        }


        private void ModelManager_LockBatteryStatusChanged(object sender, Lock lockDeviceWithChangedBatteryStatus)
        {
            // A null lock is not forwarded, and no event args are created when nobody is
            // subscribed.
            if (LockBatteryStatusChanged != null && lockDeviceWithChangedBatteryStatus != null)
            {
                LockBatteryStatusChanged(this, new LockBatteryStatusChangedEventArgs(lockDeviceWithChangedBatteryStatus));
            }
        }

        /// <summary>
        /// Updates internal <see cref="ActiveLockAccessSchedules"/> with latest from database
        /// </summary>
        public async Task LoadLockAccessSchedule()
        {

            var lockAccressScheduleForOrganization =
                await modelManager.GetLockAccessSchedulesByOrganisationId(resourceAuthorization.CurrentOrganizationId);

            // Set the first one from database as the scheule
            ActiveLockAccessSchedules = lockAccressScheduleForOrganization.FirstOrDefault();

            // When no schedule was found this returns Granted and neither stores a state nor
            // raises an event.
            await EvaluateLockAccessSchedule(ActiveLockAccessSchedules);

            Logger.Info(DEBUG_TAG, $"Loading schedule complete found {lockAccressScheduleForOrganization.Count} schedules, selected the first");
        }

        /// <summary>
        /// Evaluates the given lock access schedule and sets its <see cref="LockAccessScheduleState"/>.
        /// Depends on the internet time from <see cref="WorkspaceManager.connectionStatus"/>
        /// and the server time zone setting from <see cref="WorkspaceManager.settingsManager"/>.
        /// </summary>
        public async Task<LockAccessScheduleState> EvaluateLockAccessSchedule(LockAccessSchedule lockAccessSchedule)
        {

            // Starts as denied and becomes Granted only if some item's window contains the current
            // server-zone time.
            LockAccessScheduleState newState = LockAccessScheduleState.DeniedAccordningToSchedule;

            if (lockAccessSchedule == null)
            {
                return LockAccessScheduleState.Granted;
            }

            // Check if there exists a schedule for the organization
            if (lockAccessSchedule.Items.Count > 0)
            {
                Logger.Info(DEBUG_TAG, $"Evaluating LockAccessScheduleState...");

                // A result of DateTime.MinValue means the time could not be verified, which leads
                // to DeniedUnableToVerifyTime rather than a fallback to device time. A schedule
                // with no items is always Granted.
                var referenceTimeTaskResult = await TimeManager.GetInternetUtcTime(connectionStatus);
                //Unable to verify time - return DeniedUnableToVerifyTime

                if (referenceTimeTaskResult != DateTime.MinValue) // Time is correct
                {
                    var refTimeZone = settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.ServerTimeZoneInfoId);

                    Logger.Info(DEBUG_TAG, $"Trying to find timezone from id {refTimeZone}");

                    // TZConvert resolves the id from the setting whether it is a Windows or an
                    // IANA time zone id.
                    TimeZoneInfo tz = TZConvert.GetTimeZoneInfo(settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.ServerTimeZoneInfoId));

                    Logger.Info(DEBUG_TAG, $"Calculating using timezone {tz.Id} from setting with offset {tz.GetUtcOffset(referenceTimeTaskResult).TotalHours} hours (Is Daylight? {tz.IsDaylightSavingTime(referenceTimeTaskResult)}), device local timezone {TimeZoneInfo.Local.Id}");

                    // The UTC value is shifted by the zone offset at that instant, for example
                    // 08:30 UTC with a +2 hour offset gives 10:30, and 10:30 is the time of day
                    // compared below.
                    var rerenceTimeInsertedTimeZone = referenceTimeTaskResult.AddHours(tz.GetUtcOffset(referenceTimeTaskResult).TotalHours);

                    foreach (var currentItem in lockAccessSchedule.Items)
                    {
                        // Items are checked in order, and the first matching window grants access
                        // and stops the loop.
                        if (DateTimeHandler.IsTimeBetween(rerenceTimeInsertedTimeZone.TimeOfDay, currentItem.StartTime, currentItem.EndTime))
                        {
                            Logger.Info(DEBUG_TAG, $"Settings granted since {rerenceTimeInsertedTimeZone.TimeOfDay} was between start: {currentItem.StartTime} and end: {currentItem.EndTime}");
                            newState = LockAccessScheduleState.Granted;
                            break;
                        }
                    }
                }
                else
                {
                    newState = LockAccessScheduleState.DeniedUnableToVerifyTime;
                }
            }
            else
            {
                newState = LockAccessScheduleState.Granted;
            }

            // The state is stored on the schedule object itself, so the event fires only when this
            // object's stored state actually changes.
            if (lockAccessSchedule.LastLockAccessScheduleEvaluationState != newState)
            {
                Logger.Info(DEBUG_TAG, $"LockAccessScheduleState has changed. From: {lockAccessSchedule.LastLockAccessScheduleEvaluationState} to {newState}");

                lockAccessSchedule.LastLockAccessScheduleEvaluationState = newState;

                LockAccessScheduleStateChanged?.Invoke(this, newState);
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"LockAccessScheduleState is keeping current state: {lockAccessSchedule.LastLockAccessScheduleEvaluationState}");
            }

            // Equals newState in both branches, because the stored state was either updated or
            // already matched.
            return lockAccessSchedule.LastLockAccessScheduleEvaluationState;
        }

    }

    public class LockBatteryStatusChangedEventArgs : EventArgs
    {
        public LockBatteryStatusChangedEventArgs(Lock updatedLock)
        {
            UpdatedLock = updatedLock;
        }

        public Lock UpdatedLock { get; }
    }
}
