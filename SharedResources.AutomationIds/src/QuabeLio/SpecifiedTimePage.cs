/*
 * Pairs the specified-times page id with the item ids read from the common HomeCare holder.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class SpecifiedTimePage
    {
        public string Page => "com.renrito.Id.SpecifiedTimesPage";
        public SpecifiedTimesItem SpecifiedTimes => AutomationIds.HomeCare.CommonHomeCare.SpecifiedTimesItem;
    }
}
