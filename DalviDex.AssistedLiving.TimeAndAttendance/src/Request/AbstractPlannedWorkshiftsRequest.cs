/*
 * Ties planned-workshift requests to the logged-in request base, GetPlannedWorkshiftsResponse and
 * the time-and-attendance core, adding nothing else.
 */
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public abstract class AbstractPlannedWorkshiftsRequest : AbstractLoggedInRequest<GetPlannedWorkshiftsResponse, ITimeAndAttendanceSupportedCore>
    {

    }
}
