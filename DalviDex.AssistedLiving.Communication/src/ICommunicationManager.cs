using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Communication.Authorization;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Server;

namespace DalviDex.AssistedLiving.Communication
{
    /// <summary>
    /// The entry point for online status, administration messages and communication authorization.
    /// </summary>
    public interface ICommunicationManager
    {
        /// <summary>
        /// Event triggered when resource online status list is refreshed
        /// </summary>
        event EventHandler ResourceOnlineStatusRefreshed;

        /// <summary>
        /// Indicates when online resources lats refreshed
        /// </summary>
        DateTime OnlineResourcesLastRefresh { get; }

        /// <summary>
        /// Indicates when administration messages lats refreshed
        /// </summary>
        DateTime AdministrationMessagesLastRefresh { get; }

        /// <summary>
        /// Communication model manager
        /// </summary>
        CommunicationModelManager CommunicationModelManager { get; }

        /// <summary>
        /// Communication server connector
        /// </summary>
        CommunicationServerConnector CommunicationServerConnector { get; }

        /// <summary>
        /// Collection of all online resources
        /// </summary>
        ResourceOnlineStatusCollection OnlineResources { get; }

        /// <summary>
        /// Collection of all offline resources
        /// </summary>
        ResourceOnlineStatusCollection OfflineResources { get; }

        /// <summary>
        /// Get communication authorization
        /// </summary>
        ICommunicationAuthorization Authorization { get; }

        /// <summary>
        /// Initializes the Communication Manager
        /// </summary>
        Task Init();

        /// <summary>
        /// Trigger ResourceOnlineStatusRefreshed event
        /// </summary>
        void OnResourceOnlineStatusRefreshed();

        /// <summary>
        /// Refresh the state of administration messages.
        /// </summary>
        Task RefreshAdministrationMessages();
    }
}
