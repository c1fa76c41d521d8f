/*
 * Base set of ids shared by the active and edit client activity pages, which inherit every
 * property here. That includes the entries of the page options menu and ServiceItem, which is
 * forwarded from CommonHomeCare on each read.
 */
using SharedResources.AutomationIds;

namespace SharedResources.AutomationIds.QuabeLio
{
    public class BaseClientActivityPage
    {
        /// <summary>
        /// One-slot template. DoneClientActivityPage declares the same string separately instead of
        /// inheriting it.
        /// </summary>
        public string ClientFullName { get; } = "com.renrito.Id.ClientFullName_{0}";
        public string OpenClientInformationButton { get; } = "com.renrito.Id.OpenClientInformationButton";
        /// <summary>
        /// Same value as PAActiveWorkShiftPage.OpenNotesButton.
        /// </summary>
        public string OpenNotesButton { get; } = "com.renrito.Id.OpenNotesButton";
        public string SpecifiedTimesButton { get; } = "com.renrito.Id.SpecifiedTimesButton";
        public string DoubleManningButton { get; } = "com.renrito.Id.DoubleManningButton";
        public string PageOptions { get; } = "com.renrito.Id.ClientActivityPageOptions";
        public string DeclineVisitOption { get; } = "com.renrito.Id.DeclineVisitOption";
        public string CancelVisitOption { get; } = "com.renrito.Id.CancelVisitOption";
        public string LockAppOption { get; } = "com.renrito.Id.LockAppOption";
        public string ShowFutureClientActivities { get; } = "com.renrito.Id.ClientActivityShowFutureClientActivities";
        public ServiceItem ServiceItem { get => AutomationIds.HomeCare.CommonHomeCare.ServiceItem; }
    }
}
