namespace SharedResources.Resources
{
    /// <summary>
    /// Helpers for the localized texts of SharedResource. Imported with "using static" by the
    /// registration request, which uses none of its members.
    /// </summary>
    public static class LocalizationHelper
    {
    }
}
