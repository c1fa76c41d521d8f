/*
 * Supplies the ids for a planned client activity page: fixed buttons and menu options, indexed
 * address and phone options, and service and client message items read from the common HomeCare
 * holder.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class ViewPlannedClientActivityPage
    {
        public string Page => "com.renrito.Id.PlannedClientActivityPage";
        public string StartActivityButton => "com.renrito.Id.PlannedClientActivityStartActivityButton";
        public string OpenClientDetailButton => "com.renrito.Id.OpenClientDetailButton";
        public string ClientPhoneCallButton => "com.renrito.Id.ClientPhoneCallButton";
        /// <summary>
        /// AddressOption and PhoneOption append the index with no separator, so 2 gives
        /// "com.renrito.Id.AddressOption2". HomeAddress inserts an underscore first.
        /// </summary>
        public string AddressOption => "com.renrito.Id.AddressOption{0}";
        /// <summary>
        /// Needs one argument as well; for example, 2 gives "com.renrito.Id.HomeAddress_2".
        /// </summary>
        public string HomeAddress => "com.renrito.Id.HomeAddress_{0}";
        public string PhoneOption => "com.renrito.Id.PhoneOption{0}";
        /// <summary>
        /// The remaining string ids are plain literals and take no format argument.
        /// </summary>
        public string PageOptions => "com.renrito.Id.PlannedClientActivityPageOptions";
        public string DeclineVisitOption => "com.renrito.Id.DeclineVisitOption";
        public string LockAppOption => "com.renrito.Id.LockAppOption";
        /// <summary>
        /// Read from AutomationIds.HomeCare.CommonHomeCare on each access, so this page shares
        /// those item holders with the other HomeCare pages that read them.
        /// </summary>
        public ServiceItem ServiceItem => AutomationIds.HomeCare.CommonHomeCare.ServiceItem;
        public ClientMessageLayout ClientMessageLayout => AutomationIds.HomeCare.CommonHomeCare.ClientMessageLayout;
    }
}
