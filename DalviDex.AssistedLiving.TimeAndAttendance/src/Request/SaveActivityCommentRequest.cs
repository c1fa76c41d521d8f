/*
 * Stores a note for a client activity. The constructor keeps the caller's ActivityNote, and
 * VerifyPreconditions rejects a null note or one without a note type. ProcessRequest fills in the
 * note's ID, activity ID and UTC write time before handing it to the model.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class SaveActivityCommentRequest : AbstractLoggedInRequest<SaveActivityCommentResponse, ITimeAndAttendanceSupportedCore>
    {
        public ActivityNote Note
        {
            get;
        }

        public string ClientActivityId
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// The note is held by reference, so the fields ProcessRequest assigns are also changed on
        /// the caller's instance.
        /// </summary>
        public SaveActivityCommentRequest(ActivityNote note)
        {
            Note = note;
        }

        protected override async Task<SaveActivityCommentResponse> ProcessRequest()
        {

            if (string.IsNullOrEmpty(Note.ObjectId))
            {
                // An ID is generated only when none is set; the "N" format gives 32 hex digits
                // without hyphens.
                Note.ObjectId = Guid.NewGuid().ToString("N");
            }

            // ActivityId is always overwritten, and gets an empty string if ClientActivityId was
            // never set.
            Note.ActivityId = ClientActivityId;
            Note.WrittenAt = TimeManager.GetTimeUTC();

            await Core.TimeAndAttendance.Model.StoreActivityNote(Note);

            return new SaveActivityCommentResponse();
        }

        protected override Task VerifyPreconditions()
        {
            if(Note == null)
            {
                throw new TimeAndAttendanceException("Note not supplied in request");
            }

            if(string.IsNullOrEmpty(Note.NoteTypeId))
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingNoteType);
            }

            return base.VerifyPreconditions();
        }
    }
}
