/*
 * Two settings enums that count from 0: DataSecurity chooses between Default and HMAC256Enabled,
 * and DefaultClientsTab lists three client tab choices.
 */
using SharedCore.Exceptions;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.Settings
{
    public enum DataSecurity
    {
        Default,
        HMAC256Enabled,
    }

    public enum DefaultClientsTab
    {
        Clients,
        VisitedClients,
        SearchLock
    }

}
