using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    /// <summary>
    /// Abstract class that will contain the shared logic between the activity requests
    /// </summary>
    public abstract class AbstractActivityRequest : AbstractLoggedInRequest<GetActivityResponse, ITimeAndAttendanceSupportedCore>
    {
    }
}
