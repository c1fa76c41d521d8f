/*
 * Checks that a lock-access schedule whose window has not started yet evaluates to anything but
 * Granted. The test sets the server time zone to UTC while a DeviceControlRepeater already exists
 * over the current workspace, and before any items are bound to it.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Settings;
using RalteVia.Tests.DigitalKey;
using SharedCore.Time;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using Xamarin.Forms;
using Xunit;

namespace RalteVia.Tests.UI
{
    [Collection("AssistedLiving")]
    public class DeviceControlRepeaterTests
    {
        [Fact]
        public Task AScheduleChangeBeforeTheLocksAreBoundLeavesTheEvaluationWhole() => DigitalKeyTestCore.Run(async (core, digitalKey) =>
        {
            Forms.Init(new Android.App.Activity(), null);
            // The `using var` declaration keeps the repeater alive until the lambda ends, so it
            // exists while the setting changes and the evaluation runs.
            using var repeater = new DeviceControlRepeater(digitalKey.CurrentWorkspace, 8);

            await core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.ServerTimeZoneInfoId, "Etc/UTC");
            // A window later in the day: access turns denied, and the repeater hears of it with no
            // items bound yet.
            TimeSpan now = TimeManager.GetTimeUTC().TimeOfDay;
            var schedule = new LockAccessSchedule();
            // The modulo keeps both times within a day, so a window that crosses midnight wraps
            // around: at 23:00 now, it runs from 01:00 to 02:00.
            schedule.Items.Add(new LockAccessScheduleItem
            {
                StartTime = TimeSpan.FromTicks((now + TimeSpan.FromHours(2)).Ticks % TimeSpan.TicksPerDay),
                EndTime = TimeSpan.FromTicks((now + TimeSpan.FromHours(3)).Ticks % TimeSpan.TicksPerDay)
            });

            // Only Granted is ruled out, so any other state passes.
            Assert.NotEqual(LockAccessScheduleState.Granted, await digitalKey.CurrentWorkspace.EvaluateLockAccessSchedule(schedule));
        });
    }
}
