/*
 * Five kinds of service, numbered 0 to 4 in the order declared.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum ServiceType
    {
        Simple = 0,
        Quantifiable = 1,
        IncludeEstimatedTime = 2,
        ExcludeEstimatedTime = 3,
        ExcludeFixedTime = 4
    }
}
