/*
 * Numeric error codes for time-and-attendance failures, covering workshifts, client and resource
 * activities, and checks on start, end and break times.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Exceptions
{
    public enum TimeAndAttendanceErrorCode
    {
        /// <summary>
        /// The values are set explicitly and leave gaps (122, 125), so a code is known by its
        /// number, not by its position; keep the existing numbers when adding members.
        /// </summary>
        MissingWorkshift = 120,
        WorkshiftNotStarted = 121,
        WorkshiftContainsOngoingClientActivites = 123,
        MissingPlannedClientActivity = 124,
        NoClientActivityStarted = 126,
        MissingClientActivity = 127,
        MissingService = 128,
        MissingSpecifiedTimeCategory = 129,
        MissingNoteType = 130,
        LockControlCancelled = 131,
        ClientActivityAlreadyStarted = 132,
        ActivityStartTimeOutsideWorkshift = 133,
        ActivityEndTimeOutsideWorkshift = 134,
        ActivityStartTimeAfterEndTime = 135,
        BreakStartTimeOutsideWorkshift = 136,
        BreakEndTimeOutsideWorkshift = 137,
        BreakStartTimeAfterEndTime = 138,
        TimesOverlap = 139,
        InvalidActivityLength = 140,
        StartTimeBeforeWorkshiftStartTime = 141,
        EndTimeBeforeWorkshiftStartTime = 142,
        StartTimeAfterWorkshiftEndTime = 143,
        EndTimeAfterWorkshiftEndTime = 144,
        StartTimeAfterWorkshiftEndTime2 = 145,
        EndTimeAfterWorkshiftEndTime2 = 146,
        ResourceActivityAlreadyStarted = 147,
        MissingResourceTask = 148,
        MissingResourceActivity = 149,
        MissingPlannedResourceActivity = 150,
        WorkshiftContainsOngoingResourceActivites = 151,
        /// <summary>
        /// Unknown sits at 255, apart from the 120–151 range that the specific codes use.
        /// </summary>
        Unknown = 255,
    }
}
