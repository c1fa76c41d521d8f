/*
 * Location detail page id, with DeviceControlItem forwarded from DalviDexShared on each read, as
 * in ClientDetailPage.
 */
using SharedResources.AutomationIds.VelriVex;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class LocationDetailPage
    {
        public string Page { get; } = "com.renrito.Id.LocationDetailPage";
        public DeviceControlItem DeviceControlItem { get => AutomationIds.HomeCare.DalviDexShared.DeviceControlItem; }
    }
}
