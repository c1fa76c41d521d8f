/*
 * Timesheet states with explicit numeric values from 0 to 6, so each member's number stays fixed.
 */
namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public enum TimesheetStatus
    {
        Unsigned = 0,
        Signed = 1,
        Cosigned = 2,
        Rejected = 3,
        Locked = 4,
        Pending = 5,
        Awaiting = 6,
    }
}
