/*
 * Adds the active visit page ids to those inherited from BaseClientActivityPage. PageId is a
 * one-slot template, so string.Format(PageId, 5) gives com.renrito.Id.ActiveClientActivityPage_5.
 */
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class ActiveClientActivityPage : BaseClientActivityPage
    {
        public string Page { get; } = "com.renrito.Id.ActiveClientActivityPage";
        public string PageId { get; } = "com.renrito.Id.ActiveClientActivityPage_{0}";
        public string EndActivityButton { get; } = "com.renrito.Id.ActiveClientActivityEndActivityButton";
        /// <summary>
        /// Reads the shared layout through CommonHomeCare on every access instead of storing its
        /// own copy.
        /// </summary>
        public ClientMessageLayout ClientMessageLayout { get => AutomationIds.HomeCare.CommonHomeCare.ClientMessageLayout; }
    }
}
