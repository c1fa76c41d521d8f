/*
 * Base class holding the timesheets button id, inherited by PAActiveWorkShiftPage and PALocksPage.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class AbstractPAPage
    {
        public string OpenTimesheetsButton { get; } = "com.renrito.Id.OpenTimesheetsButton";
    }
}
