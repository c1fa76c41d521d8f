/*
 * Ids for verifying a work shift. VisitItem takes two values, so string.Format(VisitItem, 8, 9)
 * gives com.renrito.Id.VisitItem_8-9; the other ids are fixed.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PAVerifyWorkshiftPage
    {
        public string Page { get; } = "com.renrito.Id.PAVerifyWorkshiftPage";
        public string CancelVerifyWorkshiftButton { get; } = "com.renrito.Id.CancelVerifyWorkshiftButton";
        public string ReportWorkshiftLaterButton { get; } = "com.renrito.Id.ReportWorkshiftLaterButton";
        public string ReportWorkshiftNowButton { get; } = "com.renrito.Id.ReportWorkshiftNowButton";
        public string VisitItem { get; } = "com.renrito.Id.VisitItem_{0}-{1}";
    }
}
