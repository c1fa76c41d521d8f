/*
 * Activity lifecycle states: Ongoing, Ended and Declined each have a Reported variant, and the
 * value 7 is not used.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum ActivityState
    {
        Planned = 0,
        Ongoing = 1,
        OngoingReported = 2,
        Ended = 3,
        EndedReported = 4,
        Declined = 5,
        DeclinedReported = 6,
        Deleted = 8,
        Conflict = 9,
        ValidationFailure = 10
    }
}
