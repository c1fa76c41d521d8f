/*
 * Data record for a note on an activity, linked by ActivityId and NoteTypeId, holding its text and
 * when it was written.
 */
using SharedCore.Model;
using System;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class ActivityNote : IdentifiableObject
    {
        #region Properties

        public DateTime WrittenAt { get; set; }

        public string Text { get; set; } = string.Empty;
        public string ActivityId { get; set; } = string.Empty;
        public string NoteTypeId { get; set; } = string.Empty;

        #endregion
    }
}
