/*
 * Page id plus cancel and close button ids whose values contain no page-specific part.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PAWaitForMobileBankIdPage
    {
        public string Page { get; } = "com.renrito.Id.PAWaitForMobileBankIdPage";
        public string CancelButton { get; } = "com.renrito.Id.CancelButton";
        public string CloseButton { get; } = "com.renrito.Id.CloseButton";
    }
}
