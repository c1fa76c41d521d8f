/*
 * Checks the rules that gate a lock session: schedule windows evaluated by WorkspaceManager in the
 * server's time zone, and the countdown TimeLeftUntilBlockedLockOperation derives from how long a
 * battery has been critical. It also checks the mapping of schedules to and from their JSON form.
 * The first two tests run in a fresh DigitalKeyTestCore and observe workspace events; the mapping
 * test needs no core. Window folds any time span into a time of day, so windows built by adding
 * hours to the current time stay valid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Server.Model;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using DalviDex.AssistedLiving.Settings;
using SharedCore.Time;
using Xunit;

namespace RalteVia.Tests.DigitalKey
{
    /// <summary>
    /// What lets a lock session start: the organisation's access schedule and the lock's battery.
    /// </summary>
    [Collection("AssistedLiving")]
    public class LockAccessRuleTests
    {
        [Fact]
        public Task ScheduleGrantsAccessOnlyInsideAWindowReadInTheServersTimeZone() => DigitalKeyTestCore.Run(async (core, digitalKey) =>
        {
            // Tokyo keeps +9 h all year; the windows are read on its clock, not on UTC's.
            await core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.ServerTimeZoneInfoId, "Asia/Tokyo");
            // Tokyo has no daylight saving, so adding 9 hours to UTC gives its clock exactly; e.g.
            // 20:30 UTC gives 05:30 the next day, of which only 05:30 is kept.
            TimeSpan tokyoNow = (TimeManager.GetTimeUTC() + TimeSpan.FromHours(9)).TimeOfDay;
            WorkspaceManager workspace = digitalKey.CurrentWorkspace;
            var changes = new List<LockAccessScheduleState>();
            // The expected list at the end holds two changes for three evaluations, so the first
            // Granted result is expected to raise no event.
            workspace.LockAccessScheduleStateChanged += (sender, state) => changes.Add(state);

            var schedule = new LockAccessSchedule();
            // One hour either side of now; near midnight Window wraps the ends, e.g. 00:30 gives
            // 23:30 to 01:30, a window across midnight that the test still expects to grant.
            schedule.Items.Add(Window(tokyoNow - TimeSpan.FromHours(1), tokyoNow + TimeSpan.FromHours(1)));
            Assert.Equal(LockAccessScheduleState.Granted, await workspace.EvaluateLockAccessSchedule(schedule));
            Assert.False(schedule.AccessIsDenied);

            schedule.Items.Clear();
            // Two to three hours ahead, so now lies outside it; e.g. 22:30 gives 00:30 to 01:30.
            schedule.Items.Add(Window(tokyoNow + TimeSpan.FromHours(2), tokyoNow + TimeSpan.FromHours(3)));
            Assert.Equal(LockAccessScheduleState.DeniedAccordningToSchedule, await workspace.EvaluateLockAccessSchedule(schedule));
            Assert.True(schedule.AccessIsDenied);

            // A schedule without windows restricts nothing.
            schedule.Items.Clear();
            // An empty Items list gives Granted and, following the denial, is expected to raise
            // the second change event.
            Assert.Equal(LockAccessScheduleState.Granted, await workspace.EvaluateLockAccessSchedule(schedule));
            Assert.Equal(new[] { LockAccessScheduleState.DeniedAccordningToSchedule, LockAccessScheduleState.Granted }, changes);
        });

        [Fact]
        public Task LockCriticalForLongerThanTheDelayIsBlockedAndMarkedDischarged() => DigitalKeyTestCore.Run(async (core, digitalKey) =>
        {
            await core.Settings.UpdateCoreSetting(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunication, true);
            // Blocking comes after 60 critical days and the warning after 7, which sets the three
            // cases below.
            await core.Settings.UpdateCoreSetting(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay, TimeSpan.FromDays(60));
            await core.Settings.UpdateCoreSetting(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationWarningDelay, TimeSpan.FromDays(7));
            var changed = new List<BatteryStatus>();
            // Records the stored battery status each time the workspace reports a change; only the
            // blocked case is expected to report one.
            digitalKey.CurrentWorkspace.LockBatteryStatusChanged += (sender, e) => changed.Add(e.UpdatedLock.LastKnownBatteryStatus);

            var lockObject = new Lock { ObjectId = "301", SerialNumber = "KE0000301", BatteryPowered = true, LastKnownBatteryStatus = BatteryStatus.Critical };

            // Critical for 3 days: not yet in the warning period.
            lockObject.BatteryStatusCriticalSince = TimeManager.GetTimeUTC() - TimeSpan.FromDays(3);
            await digitalKey.Model.StoreLock(lockObject);
            // 3 days is inside the 7-day warning delay, so there is no countdown yet:
            // TimeSpan.MaxValue.
            Assert.Equal(TimeSpan.MaxValue, await lockObject.TimeLeftUntilBlockedLockOperation(core.Settings, digitalKey.Model));

            // Critical for 10 days: warned, 50 days left.
            lockObject.BatteryStatusCriticalSince = TimeManager.GetTimeUTC() - TimeSpan.FromDays(10);
            await digitalKey.Model.StoreLock(lockObject);
            TimeSpan left = await lockObject.TimeLeftUntilBlockedLockOperation(core.Settings, digitalKey.Model);
            // 60 − 10 = 50 days; the one-minute lower margin allows for time passing between
            // setting BatteryStatusCriticalSince and the computation.
            Assert.InRange(left, TimeSpan.FromDays(50) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(50));
            Assert.Empty(changed);

            // Critical for 61 days: blocked, and the lock is stored as discharged.
            lockObject.BatteryStatusCriticalSince = TimeManager.GetTimeUTC() - TimeSpan.FromDays(61);
            await digitalKey.Model.StoreLock(lockObject);
            // 61 exceeds 60, so no time is left, and the lock is stored as Discharged, which
            // raises the single change recorded.
            Assert.Equal(TimeSpan.Zero, await lockObject.TimeLeftUntilBlockedLockOperation(core.Settings, digitalKey.Model));
            Assert.Equal(new[] { BatteryStatus.Discharged }, changed);

            // A lock on mains power is never blocked.
            lockObject.BatteryPowered = false;
            // The lock is not stored again; BatteryPowered false alone gives MaxValue despite the
            // critical status.
            Assert.Equal(TimeSpan.MaxValue, await lockObject.TimeLeftUntilBlockedLockOperation(core.Settings, digitalKey.Model));
        });

        [Fact]
        public void AScheduleKeepsItsWindowsWhenMappedFromAndToTheServersForm()
        {
            var json = new JsonLockAccessSchedule { Id = "61", OrganizationId = 1 };
            json.Items.Add(new JsonLockAccessScheduleItem { StartTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(16) });

            var schedule = new LockAccessSchedule();
            // The mapping must replace this window, not keep it: Assert.Single below fails if both
            // survive.
            schedule.Items.Add(Window(TimeSpan.FromHours(1), TimeSpan.FromHours(2)));
            Assert.True(json.MapToModel(schedule));
            LockAccessScheduleItem window = Assert.Single(schedule.Items);
            // ScheduleId is taken from the JSON Id, and the times pass through unchanged.
            Assert.Equal(("61", TimeSpan.FromHours(8), TimeSpan.FromHours(16)), (window.ScheduleId, window.StartTime, window.EndTime));

            var outgoing = new JsonLockAccessSchedule();
            // Mapping back yields one item with the same end time.
            Assert.True(outgoing.MapFromModel(schedule));
            Assert.Equal(TimeSpan.FromHours(16), Assert.Single(outgoing.Items).EndTime);
        }

        /// <summary>
        /// C# % keeps the dividend's sign, so a day is added before the second %, folding any span
        /// into [0, 24 h): −1 h gives 23 h, 25 h gives 1 h.
        /// </summary>
        private static LockAccessScheduleItem Window(TimeSpan start, TimeSpan end) => new LockAccessScheduleItem
        {
            StartTime = TimeSpan.FromTicks((start.Ticks % TimeSpan.TicksPerDay + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay),
            EndTime = TimeSpan.FromTicks((end.Ticks % TimeSpan.TicksPerDay + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay),
        };
    }
}
