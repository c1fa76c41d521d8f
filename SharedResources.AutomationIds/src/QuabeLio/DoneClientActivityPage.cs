/*
 * Ids for a finished client activity page. It does not derive from BaseClientActivityPage, so
 * shared ids such as ClientFullName are repeated here.
 */
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class DoneClientActivityPage
    {
        public string ClientFullName { get; } = "com.renrito.Id.ClientFullName_{0}";
        public string Page { get; } = "com.renrito.Id.DoneClientActivityPage";
        public string DoubleManning { get; } = "com.renrito.Id.DoubleManning";
        public string ValidationMessage { get; } = "com.renrito.Id.ValidationMessage";
        public string EditButton { get; } = "com.renrito.Id.DoneClientActivityEditButton";
        public ServiceItem ServiceItem { get => AutomationIds.HomeCare.CommonHomeCare.ServiceItem; }
        /// <summary>
        /// Returns the open-client-detail button id held by the HomeCare TimeAndAttendance planned
        /// activity page, so both pages share one value.
        /// </summary>
        public string OpenClientDetailButton { get => AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.OpenClientDetailButton; }
    }
}
