/*
 * Base for resource activities, each of which reports ResourceActivity as its activity type.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public abstract class ResourceActivity : Activity
    {
        public override ActivityType GetActivityType()
        {
            return ActivityType.ResourceActivity;
        }
    }
}
