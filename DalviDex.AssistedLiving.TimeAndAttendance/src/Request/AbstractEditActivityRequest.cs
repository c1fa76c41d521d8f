using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	/// <summary>
	/// Base class for shared activity editing logic
	/// </summary>
	public abstract class AbstractEditActivityRequest : AbstractWorkshiftStartedRequest<EditActivityResponse, ITimeAndAttendanceSupportedCore>
	{
	}
}
