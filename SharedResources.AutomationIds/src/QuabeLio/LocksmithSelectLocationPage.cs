/*
 * Location counterpart of LocksmithSelectClientPage with the same shape: page, search bar, list
 * layout, select button and a done popup id, all fixed strings without placeholders.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class LocksmithSelectLocationPage
    {
        public string Page { get; } = "com.renrito.Id.LocksmithSelectLocationPage";
        public string LocationsSearchBar { get; } = "com.renrito.Id.LocationsSearchBar";
        public string LocationsListLayout { get; } = "com.renrito.Id.LocationsListLayout";
        public string SelectLocationButton { get; } = "com.renrito.Id.SelectLocationButton";
        public string ConnectLockToLocationDonePopup { get; } = "com.renrito.Id.ConnectLockToLocationDonePopup";
    }
}
