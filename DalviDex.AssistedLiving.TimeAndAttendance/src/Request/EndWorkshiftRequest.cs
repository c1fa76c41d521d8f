/*
 * A concrete workshift-ending request whose behaviour comes entirely from the generic base.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class EndWorkshiftRequest : AbstractEndWorkshiftRequest<ITimeAndAttendanceSupportedCore>
    {
    }
}
