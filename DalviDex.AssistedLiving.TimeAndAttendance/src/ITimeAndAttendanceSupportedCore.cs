/*
 * Core contract for hosts that support time-and-attendance; it exposes the manager beside the
 * assisted-living and shared core services.
 */
using DalviDex.AssistedLiving.TimeAndAttendance.Authorization;
using SharedCore;

namespace DalviDex.AssistedLiving.TimeAndAttendance
{
    public interface ITimeAndAttendanceSupportedCore : IAssistedLivingSupportedCore, ISharedCore
    {
        TimeAndAttendanceManager TimeAndAttendance { get; }
    }
}
