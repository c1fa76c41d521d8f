/*
 * Fields shared by specified-time categories and their performed entries: name, sort order, type
 * and duration precision.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public abstract class SpecifiedTime : SharedCore.Model.IdentifiableObject
    {
        public string Name { get; set; } = string.Empty;
        public int SortOrder { get; set; } = 0;
        public SpecifiedTimeType SpecifiedTimeType { get; set; }
        public DurationPrecision DurationPrecision { get; set; }


    }
}
