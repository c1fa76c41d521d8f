/*
 * Ids for the locksmith client selection page. ClientsListLayout equals the value in PAMainPage,
 * and the done popup equals the one in LocksmithDetailPage, so those strings are shared across
 * pages.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class LocksmithSelectClientPage
    {
        public string Page { get; } = "com.renrito.Id.LocksmithSelectClientPage";
        public string ClientsSearchBar { get; } = "com.renrito.Id.ClientsSearchBar";
        public string ClientsListLayout { get; } = "com.renrito.Id.ClientsListLayout";
        public string SelectClientButton { get; } = "com.renrito.Id.SelectClientButton";
        public string ConnectLockToClientDonePopup { get; } = "com.renrito.Id.ConnectLockToClientDonePopup";
    }
}
