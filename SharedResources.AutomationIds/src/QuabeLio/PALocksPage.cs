/*
 * Adds only its page id to the inherited OpenTimesheetsButton.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PALocksPage : AbstractPAPage
    {
        public string Page { get; } = "com.renrito.Id.PALocksPage";
    }
}
