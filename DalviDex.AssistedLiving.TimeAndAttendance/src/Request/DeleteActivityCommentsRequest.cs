/*
 * Removes one activity note through the time-and-attendance model, finding it by the note's own
 * object id together with the id of the activity it belongs to, then returns an empty response.
 * VerifyPreconditions rejects a null note before the base class's checks run, so ProcessRequest
 * can read Comment's ids without a null check.
 */
using System;
using System.Threading.Tasks;

using SharedCore;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
	public class DeleteActivityCommentsRequest : AbstractLoggedInRequest<DeleteActivityCommentsResponse, ITimeAndAttendanceSupportedCore>
	{
		public ActivityNote Comment { get; }

		public DeleteActivityCommentsRequest(ActivityNote comment)
		{
			Comment = comment;
		}

		protected override async Task<DeleteActivityCommentsResponse> ProcessRequest()
		{
			await Core.TimeAndAttendance.Model.RemoveActivityNoteById(Comment.ObjectId, Comment.ActivityId);

			return new DeleteActivityCommentsResponse();
		}

		protected override Task VerifyPreconditions()
		{
			if (Comment == null)
			{
				throw new ArgumentNullException("Comment cannot be null!");
			}

			return base.VerifyPreconditions();
		}
	}
}
