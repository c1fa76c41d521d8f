/*
 * Loads a performed client activity by ClientActivityId, applies the optional new start and end
 * times and the double-staff flag, and stamps the edit time in UTC. It then moves reported or
 * failed states back to a local state, clears the validation message and stores the activity. If
 * no activity is found, a TimeAndAttendanceException with MissingClientActivity is thrown and
 * nothing is stored.
 */
using System;
using System.Threading.Tasks;

using SharedCore.Logging;
using SharedCore.Time;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	public class EditClientActivityRequest : AbstractEditActivityRequest
	{
		private const string DEBUG_TAG = nameof(EditClientActivityRequest);

		public string ClientActivityId { get; set; } = string.Empty;
		public DateTime? NewStartTime { get; set; }
		public DateTime? NewEndTime { get; set; }

		public bool DoubleStaff { get; set; }

		protected override async Task<EditActivityResponse> ProcessRequest()
		{
			Logger.Info(DEBUG_TAG, $"Requested edit of {nameof(ClientActivity)}, {nameof(ClientActivityId)}: {ClientActivityId}");
			var clientActivity = await Core.TimeAndAttendance.Model.GetPerformedClientActivityById(ClientActivityId)
				?? throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingClientActivity);

			// A null NewStartTime or NewEndTime keeps the current edited value, so one end can be
			// changed alone. For example, NewStartTime set and NewEndTime null updates only
			// EditedStartTime. Given values are converted to UTC before they are stored.
			clientActivity.EditedStartTime = NewStartTime.HasValue ? NewStartTime.Value.ToUniversalTime() : clientActivity.EditedStartTime;
			clientActivity.EditedEndTime = NewEndTime.HasValue ? NewEndTime.Value.ToUniversalTime() : clientActivity.EditedEndTime;
			clientActivity.EditTime = TimeManager.GetTimeUTC();

			// The flag is written only when it differs, but the activity is stored either way.
			if (DoubleStaff != clientActivity.IsDoubleManned)
			{
				clientActivity.IsDoubleManned = DoubleStaff;
			}

			//temporary solution to update client activity state on local
			if (clientActivity.CurrentState == ActivityState.DeclinedReported)
			{
				clientActivity.CurrentState = ActivityState.Declined;
			}
			else if (clientActivity.CurrentState == ActivityState.EndedReported)
			{
				clientActivity.CurrentState = ActivityState.Ended;
			}
			else if (clientActivity.CurrentState == ActivityState.ValidationFailure || clientActivity.CurrentState == ActivityState.Conflict)
			{
				// ValidationFailure and Conflict go back to PreviousState, while the two Reported
				// states become their plain form. Any other state is left unchanged.
				clientActivity.CurrentState = clientActivity.PreviousState;
			}

			// This is cleared on every edit, whatever the state was.
			clientActivity.ValidationFailureMessage = string.Empty;

			await Core.TimeAndAttendance.Model.StorePerformedClientActivity(clientActivity);
			Logger.Info(DEBUG_TAG, $"Successfully edited a {nameof(ClientActivity)}, {nameof(ClientActivityId)}: {ClientActivityId}");
			return new EditActivityResponse();
		}
	}
}
