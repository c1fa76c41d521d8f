/*
 * A planned resource activity with a completion flag. It holds no caches, so its invalidation does
 * nothing.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class PlannedResourceActivity : ResourceActivity
    {
        public bool IsCompleted { get; set; } = false;

        public override void InvalidateCachedData()
        {
        }
    }
}
