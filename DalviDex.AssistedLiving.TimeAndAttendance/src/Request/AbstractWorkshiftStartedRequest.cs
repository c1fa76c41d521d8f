/*
 * Adds one rule to the logged-in checks: the current workspace must have an active workshift, or
 * WorkshiftNotStarted is thrown. Derived requests can then rely on ActiveWorkshift not being null.
 */
using System.Threading.Tasks;
using SharedCore.Request;
using SharedCore.Response;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	public abstract class AbstractWorkshiftStartedRequest<R, C> : AbstractLoggedInRequest<R, C> where R : AbstractResponse where C : ITimeAndAttendanceSupportedCore
	{
		protected override async Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			if(Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift == null)
			{
				throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.WorkshiftNotStarted);
			}
		}
	}
}
