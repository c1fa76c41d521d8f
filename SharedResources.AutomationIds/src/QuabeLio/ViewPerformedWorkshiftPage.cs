/*
 * Declares an empty page holder, so it supplies no identifiers.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class ViewPerformedWorkshiftPage
    {
    }
}
