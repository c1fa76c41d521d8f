/*
 * Workshift lifecycle states, numbered 0 to 9; unlike ActivityState, the values run without a gap.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum WorkshiftState
    {
        Planned = 0,
        Ongoing = 1,
        OngoingReported = 2,
        Ended = 3,
        EndedReported = 4,
        Approved = 5,
        ApprovedReported = 6,
        Conflict = 7,
        ValidationFailure = 8,
        Deleted = 9,
    }
}
