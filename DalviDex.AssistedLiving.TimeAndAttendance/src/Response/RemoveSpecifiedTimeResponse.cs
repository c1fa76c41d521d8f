using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Response
{
    /// <summary>
    /// Response to the request <see cref="RemoveSpecifiedTimeRequest"/>
    /// </summary>
    public class RemoveSpecifiedTimeResponse : AbstractResponse
    {
    }
}
