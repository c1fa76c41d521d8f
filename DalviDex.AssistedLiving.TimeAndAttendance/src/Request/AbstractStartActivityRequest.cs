/*
 * Guards the start of a new activity. After the workshift check from the base request, it
 * optionally validates the device time and then refuses to continue while a client or resource
 * activity is already active in the current workspace. Subclasses do the actual starting; this
 * class only adds preconditions.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Time;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using Entities = DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	public abstract class AbstractStartActivityRequest : AbstractWorkshiftStartedRequest<StartActivityResponse, ITimeAndAttendanceSupportedCore>
	{
	    private const string DEBUG_TAG = "StartActivityRequest";

		protected override async Task VerifyPreconditions()
		{
			// The base checks run first, so a missing workshift is reported before any time or
			// activity check.
			await base.VerifyPreconditions();

 			// Check time and timezone
			if(Core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.RequireAutomaticTimeAndTimeZone))
			{
				// Runs only when the RequireAutomaticTimeAndTimeZone setting is true, and is
				// awaited before either activity check runs.
				await TimeManager.ValidateDeviceTime<ServerConnection>(Core.ConnectionStatus, Core.Analytics);
			}

			// Check that any activities are not already started
			if(Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null)
			{
				Logger.Warn(DEBUG_TAG, $"Unable to start new {nameof(Entities.ClientActivity)}, {nameof(Entities.ClientActivity)} ({Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId}) already started");
				throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.ClientActivityAlreadyStarted);
			}

			// The client activity is checked before the resource activity, so if both are active
			// the error raised is ClientActivityAlreadyStarted.
			if(Core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity != null)
			{
				Logger.Warn(DEBUG_TAG, $"Unable to start new {nameof(Entities.ResourceActivity)}, {nameof(Entities.ResourceActivity)} ({Core.TimeAndAttendance.CurrentWorkspace.ActiveResourceActivity.ObjectId}) already started");
				throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.ResourceActivityAlreadyStarted);
			}
		}
	}
}
