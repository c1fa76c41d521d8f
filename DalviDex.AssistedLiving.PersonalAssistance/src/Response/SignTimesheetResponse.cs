/*
 * Response for signing a timesheet; Success can only be set inside this assembly.
 */
using SharedCore.Response;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Response
{
    public class SignTimesheetResponse : AbstractResponse
    {
        public bool Success { get; internal set; }
    }
}
