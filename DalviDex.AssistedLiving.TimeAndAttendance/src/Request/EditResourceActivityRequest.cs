/*
 * Edits a performed resource activity. It loads the activity and the target resource task by id
 * and fails with a TimeAndAttendanceException if either is missing. It copies the task's name and
 * id onto the activity, and applies time edits and state resets only when the activity has ended
 * or has a conflict or validation failure. After storing, it sends an analytics event. The event
 * reports whether the task or time changed, using two instance flags that ProcessRequest and
 * HandleChangedTime set along the way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SharedCore;
using SharedCore.Logging;
using SharedCore.Time;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	public class EditResourceActivityRequest : AbstractEditActivityRequest
	{
		private const string DEBUG_TAG = nameof(EditResourceActivityRequest);

		public string ResourceActivityId { get; set; } = string.Empty;
		public string ResourceTaskId { get; set; } = string.Empty;
		public DateTime? NewStartTime { get; set; }
		public DateTime? NewEndTime { get; set; }

		/// <summary>
		/// Starts false and is set true only when the stored task id differs from ResourceTaskId;
		/// it is read by TrackResourceActivityEdit.
		/// </summary>
		private bool hasChangedTask = false;
		/// <summary>
		/// Set only inside HandleChangedTime, so it stays false for activities in states that skip
		/// time editing.
		/// </summary>
		private bool hasChangedTime = false;

		protected override async Task<EditActivityResponse> ProcessRequest()
		{
			Logger.Info(DEBUG_TAG, $"Requested edit of {nameof(ResourceActivity)}, {nameof(ResourceActivityId)}: {ResourceActivityId}");

			PerformedResourceActivity resourceActivity = await Core.TimeAndAttendance.Model.GetPerformedResourceActivityById(ResourceActivityId)
				?? throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingResourceActivity);

			ResourceTask resourceTask = await Core.TimeAndAttendance.Model.GetResourceTaskById(ResourceTaskId)
				?? throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingResourceTask);

			//Check if user has changed the activity
			if (resourceActivity.ResourceTaskId != ResourceTaskId)
			{
				hasChangedTask = true;
			}

			// The name and task id are overwritten even when the task is unchanged, which keeps
			// Name in step with the task's current name.
			resourceActivity.Name = resourceTask.Name;
			resourceActivity.ResourceTaskId = ResourceTaskId;

			// Only these four states accept new times; for any other state the new times are
			// ignored, but the task change is still stored.
			if (resourceActivity.CurrentState == ActivityState.Ended ||
				resourceActivity.CurrentState == ActivityState.EndedReported ||
				resourceActivity.CurrentState == ActivityState.ValidationFailure ||
				resourceActivity.CurrentState == ActivityState.Conflict)
			{
				HandleChangedTime(resourceActivity);
				//temporary solution to update resource activity state on local
				if (resourceActivity.CurrentState == ActivityState.DeclinedReported)
				{
					resourceActivity.CurrentState = ActivityState.Declined;
				}
				else if (resourceActivity.CurrentState == ActivityState.EndedReported)
				{
					resourceActivity.CurrentState = ActivityState.Ended;
				}
				else if (resourceActivity.CurrentState == ActivityState.ValidationFailure)
				{
					resourceActivity.CurrentState = resourceActivity.PreviousState;
				}
			}

			await Core.TimeAndAttendance.Model.StorePerformedResourceActivity(resourceActivity);
			Logger.Info(DEBUG_TAG, $"Successfully edited a {nameof(ResourceActivity)}, {nameof(ResourceActivity)}: {ResourceActivityId}");

			TrackResourceActivityEdit(resourceActivity.IsPrePlanned);

			return new EditActivityResponse();
		}

		private void HandleChangedTime(PerformedResourceActivity resourceActivity)
		{
			// This must run before the assignments below, because it compares the requested times
			// with the values that are still stored.
			hasChangedTime = HasChangedTime(resourceActivity);

			resourceActivity.EditedStartTime = NewStartTime.HasValue ? NewStartTime.Value.ToUniversalTime() : resourceActivity.EditedStartTime;
			resourceActivity.EditedEndTime = NewEndTime.HasValue ? NewEndTime.Value.ToUniversalTime() : resourceActivity.EditedEndTime;
			resourceActivity.EditTime = TimeManager.GetTimeUTC();
		}

		/// <summary>
		/// Compares only hour and minute in UTC, taking EditedStartTime/EditedEndTime first and
		/// falling back to StartTime/EndTime. A null new time, or a missing old one, counts as no
		/// change. For example, a stored 08:30 and a new 08:30:45 give false, as does the same
		/// 08:30 on a different day, while 08:31 gives true.
		/// </summary>
		private bool HasChangedTime(PerformedResourceActivity resourceActivity)
		{
			bool changeTime = false;

			if (NewStartTime.HasValue)
			{
				DateTime newStartTimeUTC = NewStartTime.Value.ToUniversalTime();

				if (resourceActivity.EditedStartTime.HasValue)
				{
					// Using |= lets a change in either the start or the end make the result true.
					changeTime |= newStartTimeUTC.Hour != resourceActivity.EditedStartTime.Value.Hour ||
						newStartTimeUTC.Minute != resourceActivity.EditedStartTime.Value.Minute;
				}
				else if (resourceActivity.StartTime.HasValue)
				{
					changeTime |= newStartTimeUTC.Hour != resourceActivity.StartTime.Value.Hour ||
						newStartTimeUTC.Minute != resourceActivity.StartTime.Value.Minute;
				}
			}

			if (NewEndTime.HasValue)
			{
				DateTime newEndTimeUTC = NewEndTime.Value.ToUniversalTime();

				if (resourceActivity.EditedEndTime.HasValue)
				{
					changeTime |= newEndTimeUTC.Hour != resourceActivity.EditedEndTime.Value.Hour ||
						newEndTimeUTC.Minute != resourceActivity.EditedEndTime.Value.Minute;
				}
				else if (resourceActivity.EndTime.HasValue)
				{
					changeTime |= newEndTimeUTC.Hour != resourceActivity.EndTime.Value.Hour ||
						newEndTimeUTC.Minute != resourceActivity.EndTime.Value.Minute;
				}
			}

			return changeTime;
		}

		private void TrackResourceActivityEdit(bool prePlanned)
		{
			// Values are sent as bool strings. PlannedWorkshift is an empty string when there is
			// no active workshift.
			Core.Analytics.TrackEvent("ResourceActivityEdit", new Dictionary<string, string>()
			{
				{ "ResourceTaskChanged", hasChangedTask.ToString() },
				{ "TimeChanged", hasChangedTime.ToString() },
				{ "PlannedActivity", prePlanned.ToString() },
				{ "PlannedWorkshift", Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.IsPrePlanned.ToString() ?? string.Empty }
			});
		}
	}
}
