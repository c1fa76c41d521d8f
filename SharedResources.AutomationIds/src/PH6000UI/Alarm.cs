/*
 * Exposes one alarm detail page holder, created once for each Alarm instance.
 */
namespace SharedResources.AutomationIds.PH6000UI
{
    public class Alarm
    {
        public DefaultAlarmDetailPage DefaultAlarmDetailPage { get; } = new DefaultAlarmDetailPage();
    }
}
