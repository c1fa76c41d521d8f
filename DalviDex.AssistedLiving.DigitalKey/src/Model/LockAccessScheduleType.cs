/*
 * Only one schedule type exists, Organization, and its value is 0.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockAccessScheduleType
    {
        Organization
    }
}
