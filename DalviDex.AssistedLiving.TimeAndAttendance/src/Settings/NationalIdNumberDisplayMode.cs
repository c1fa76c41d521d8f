/*
 * How much of a national ID number to show: all of it, part of it, or none.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Settings
{
    public enum NationalIdNumberDisplayMode
    {
        Full,
        Partial,
        None,
    }
}
