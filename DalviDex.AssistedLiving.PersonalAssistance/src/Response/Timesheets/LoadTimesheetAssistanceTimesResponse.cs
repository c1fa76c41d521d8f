/*
 * Response wrapping a loaded timesheet. LoadedTimesheet is getter-only, so it is fixed by the
 * constructor and cannot be reassigned afterwards.
 */
using SharedCore.Response;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Response.Timesheets
{
    public class LoadTimesheetAssistanceTimesResponse : AbstractResponse
    {
        public LoadTimesheetAssistanceTimesResponse(Timesheet loadedTimesheet)
        {
            LoadedTimesheet = loadedTimesheet;
        }

        public Timesheet LoadedTimesheet { get; }
    }
}
