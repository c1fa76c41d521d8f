/*
 * Ids for the lists, segment control and search button of the locksmith start page.
 * RenritoMixedListItem and LockItem are new instances owned by each LocksmithStartPage, unlike the
 * getters elsewhere that forward shared objects on every read.
 */
using SharedResources.AutomationIds.SharedUI;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class LocksmithStartPage
    {
        public string Page { get; } = "com.renrito.Id.LocksmithStartPage";
        public string DisconnectedLocksList { get; } = "com.renrito.Id.DisconnectedLocksList";
        public string SearchLocksList { get; } = "com.renrito.Id.SearchLocksList";
        public string SegmentController { get; } = "com.renrito.Id.LocksmithSegmentController";
        public string SearchButton { get; } = "com.renrito.Id.SearchLocksButton";
        public RenritoMixedListItem RenritoMixedListItem { get; } = new RenritoMixedListItem();
        public LockItem LockItem { get; } = new LockItem();
    }
}
