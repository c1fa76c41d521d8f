/*
 * States of a timesheet signing attempt: pending, done or failed.
 */
namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public enum TimesheetSignStatus
    {
        Pending,
        Done,
        Failed
    }
}
