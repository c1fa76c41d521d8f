/*
 * Describes a core that supports both time-and-attendance and assisted living and also exposes a
 * PersonalAssistanceManager.
 */
using DalviDex.AssistedLiving.TimeAndAttendance;

namespace DalviDex.AssistedLiving.PersonalAssistance
{
    public interface IPersonalAssistanceSupportedCore : ITimeAndAttendanceSupportedCore, IAssistedLivingSupportedCore
    {
        PersonalAssistanceManager PersonalAssistanceManager { get; }
    }
}
