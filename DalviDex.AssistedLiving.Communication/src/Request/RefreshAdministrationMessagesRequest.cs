/*
 * Refreshes the administration messages shown to a logged-in user, from the backend or from the
 * local store only. VerifyPreconditions rejects requests that come too soon after the last refresh
 * and records the new refresh time. It then requires a connected communication server when
 * RefreshFromBackend is set. ProcessRequest downloads the messages that changed since the last
 * backend refresh time for the current organization. It stores them in bulk followed by a reload,
 * or one at a time, and then advances both timestamp settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Response;
using DalviDex.AssistedLiving.Communication.Server;
using DalviDex.AssistedLiving.Communication.Settings;
using DalviDex.AssistedLiving.Request;
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Server;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.Communication.Request
{
    public class RefreshAdministrationMessagesRequest : AbstractLoggedInRequest<RefreshAdministrationMessagesResponse, IAssistedLivingCommunicationSupportedCore>
    {
        private const string DEBUG_TAG = "RefreshAdministrationMessagesRequest";

        /// <summary>
        /// When true, the last backend refresh setting is reset to DateTime.MinValue before
        /// CommunicationManager.AdministrationMessagesLastBackendRefresh is read for the download.
        /// The downloaded collection is then stored in bulk and followed by a reload, rather than
        /// stored message by message.
        /// </summary>
        public bool RefreshAll { get; set; }

        /// <summary>
        /// The minimum time since a refresh request for the actually request to be executed. If not fulfilled a AdministrationMessageTooMuchFrequentRequest 
        /// exception is thrown. Default: 1 min.
        /// </summary>
        public TimeSpan MinTimeSinceLastRefreshRequest { get; set; } = new TimeSpan(0, 1, 0);

        /// <summary>
        /// If false the refresh will only use the local store. Default: true.
        /// </summary>
        public bool RefreshFromBackend { get; set; } = true;

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            // Pre-condition: Clients shouldn't spam the Server with this request. 
            TimeSpan? timeSinceLastRequest = TimeManager.GetTimeUTC() - Core.CommunicationManager?.AdministrationMessagesLastRefresh;
            // If CommunicationManager is null or has no last refresh, the lifted subtraction
            // yields null and this comparison is false, so the request proceeds. Example: a
            // refresh 30 s ago against the 1 min default gives 30 s < 60 s, and the request
            // throws.
            if (timeSinceLastRequest < MinTimeSinceLastRefreshRequest)
            {
                throw new SharedCoreException(SharedCoreErrorCode.AdministrationMessageTooMuchFrequentRequest);
            }

            // Store the refresh request - pre-condition is until this point fullfilled
            await Core.Settings.UpdateCoreSetting(CommunicationSettingTypes.AdministrationMessagesLastRefresh, TimeManager.GetTimeUTC());

            // Pre-condition: Store administration messages from the backend only if online, else we use the local store only
            if (RefreshFromBackend && await Core.ConnectionStatus.GetConnectionStatus<CommunicationServerConnector>(true) != ServerConnectionState.Connected)
            {
                // The refresh time was already stored above, so a rejected offline attempt still
                // starts a new throttle window.
                throw new SharedCoreException(SharedCoreErrorCode.ServerConnectorAdministrationMessageStoreNotOnline);
            }
        }

        protected override async Task<RefreshAdministrationMessagesResponse> ProcessRequest()
        {
            // VerifyPreconditions tolerated a null manager through ?., but every step below
            // dereferences it.
            if (Core.CommunicationManager == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.DataMangerNull);
            }

            if (RefreshAll)
            {
                // This reset is written even when RefreshFromBackend is false, so it is not tied
                // to a download in this call.
                await Core.Settings.UpdateCoreSetting(CommunicationSettingTypes.AdministrationMessagesLastBackendRefresh, DateTime.MinValue);
            }

            if (RefreshFromBackend)
            {
                // Download the administration messages
                AdministrationMessageCollection administrationMessageCollection =
                    await Core.CommunicationManager.CommunicationServerConnector.GetAdministrationMessages(new List<string> { Core.AssistedLivingManager.Authorization.CurrentOrganizationId }, Core.CommunicationManager.AdministrationMessagesLastBackendRefresh);

                if (RefreshAll)
                {
                    this.Core.Analytics.TrackEvent("Refresh all administration messages", new Dictionary<string, string>() { { "New Messages", administrationMessageCollection.Count.ToString() } });
                    Logger.Info(DEBUG_TAG, string.Format("Downloaded and stored {0} administration messages with refresh all", administrationMessageCollection.Count), "ProcessRequest");

                    // Bulk store first, then RefreshAdministrationMessages, so the manager's
                    // in-memory list is rebuilt from what was just stored.
                    await Core.CommunicationManager.CommunicationModelManager.StoreAdministrationMessages(administrationMessageCollection);
                    await Core.CommunicationManager.RefreshAdministrationMessages();
                }
                else
                {
                    // "Old delta messages" is the manager's message count before this delta is
                    // stored.
                    this.Core.Analytics.TrackEvent("Refresh delta administration messages", 
                        new Dictionary<string, string>()
                        {
                            { "New delta messages", administrationMessageCollection.Count.ToString() },
                            { "Old delta messages", Core.CommunicationManager.AdministrationMessages.Count.ToString() },
                        });
                    Logger.Info(DEBUG_TAG, string.Format("Downloaded and stored {0} administration messages with refresh delta", administrationMessageCollection.Count), "ProcessRequest");

                    // Store all new/changed administration messages
                    foreach (AdministrationMessage administrationMessage in administrationMessageCollection)
                    {
                        // Each message is stored on its own. No reload of the manager's list
                        // follows in this branch.
                        await Core.CommunicationManager.CommunicationModelManager.StoreAdministrationMessage(administrationMessage);
                    }

                }

                // This is reached only after every store has completed. If the download or a store
                // throws, the backend timestamp stays unchanged and the next delta request asks
                // for the same period again.
                await Core.Settings.UpdateCoreSetting(CommunicationSettingTypes.AdministrationMessagesLastBackendRefresh, TimeManager.GetTimeUTC());
            }

            // Store the actual time
            await Core.Settings.UpdateCoreSetting(CommunicationSettingTypes.AdministrationMessagesLastRefresh, TimeManager.GetTimeUTC());

            // The response carries no data of its own. Its effect is the stored messages and the
            // updated timestamp settings.
            return new RefreshAdministrationMessagesResponse();
        }

    }
}
