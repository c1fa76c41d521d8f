/*
 * Before an end-activity request runs, this applies the inherited workshift-started preconditions.
 * Then, only when the core setting requiring automatic time and time zone is true, it has
 * TimeManager validate the device time against the connection status.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Request;
using SharedCore.Time;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public abstract class AbstractEndActivityRequest : AbstractWorkshiftStartedRequest<EndActivityResponse, ITimeAndAttendanceSupportedCore>
    {
        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            if (Core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.RequireAutomaticTimeAndTimeZone))
            {
                await TimeManager.ValidateDeviceTime<ServerConnection>(Core.ConnectionStatus, Core.Analytics);
            }
        }
    }
}
