/*
 * Adds the loaded time-and-attendance permission flags to the common assisted-living authorization
 * contract.
 */
using DalviDex.AssistedLiving.Authorization;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Authorization
{
    public interface ITimeAndAttendanceAuthorization : ICommonAssistedLivingAuthorization
    {
        GrantedTimeAndAttendancePermissions Permissions { get; }
    }
}
