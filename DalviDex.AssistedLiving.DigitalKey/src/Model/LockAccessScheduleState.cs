/*
 * Access result: granted, denied by schedule, or denied because the time could not be verified.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockAccessScheduleState
    {
        Granted,
        DeniedAccordningToSchedule,
        DeniedUnableToVerifyTime
    }
}
