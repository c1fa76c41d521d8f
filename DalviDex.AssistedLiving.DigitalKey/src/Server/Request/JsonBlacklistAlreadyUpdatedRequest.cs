namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    /// <summary>
    /// Request body for a blacklist the lock already had: the same body as for a blacklist the lock
    /// was updated with (installed version, and the report's creation time as the update time).
    /// </summary>
    internal class JsonBlacklistAlreadyUpdatedRequest : JsonBlacklistReportUpdateRequest
    {
    }
}
