using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    /// <summary>
    /// Base for performed workshift requests that require a logged-in user.
    /// </summary>
    public abstract class AbstractWorkshiftsRequest : AbstractLoggedInRequest<GetWorkshiftsResponse, ITimeAndAttendanceSupportedCore>
    {

    }
}
