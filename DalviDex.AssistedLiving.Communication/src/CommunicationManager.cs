/*
 * Builds and connects the communication module. The constructor creates the model manager,
 * authorization, server connector and sync cache from the injected services, then subscribes to
 * authorization, stored-message and connectivity events. Init must run after construction: it sets
 * up the connector, registers it with the connection status manager, registers permission and
 * setting types, and arms the background report deadline. Each TimerTicked call pushes unsubmitted
 * reports once that deadline has passed, then moves the deadline 15 minutes ahead. A regained
 * internet connection resets the deadline, so the next tick syncs at once. Administration messages
 * are kept in memory, reloaded on demand and patched when stored messages change.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Communication.Authorization;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Model.Cache;
using DalviDex.AssistedLiving.Communication.Server;
using DalviDex.AssistedLiving.Communication.Settings;
using DalviDex.AssistedLiving.Model;
using SharedCore.Authorization;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model.EventManager;
using SharedCore.ResourcePermissions;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Time;
using DalviDex.AssistedLiving.Communication.ResourcePermissons;
using DalviDex.AssistedLiving.Model.Cache;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RalteVia.Tests")]

namespace DalviDex.AssistedLiving.Communication
{
    public class CommunicationManager : ICommunicationManager
    {
        const string DEBUG_TAG = "CommunicationManager";





        /// <summary>
        /// Kept after construction because Init needs it to register the permission types.
        /// </summary>
        readonly IPermissionManager permissionsManager;
        /// <summary>
        /// Read on every access of the last-refresh properties and passed to Init for setting type
        /// registration.
        /// </summary>
        readonly ISettingsManager settingsManager;
        /// <summary>
        /// Init uses this to register the server connector, and the constructor uses it for the
        /// internet-change subscription.
        /// </summary>
        readonly IConnectionStatusManager connectionStatus;







        // Events

        public event EventHandler ResourceOnlineStatusRefreshed;



        // Constructor
        public CommunicationManager(
            IBaseSQLiteStorage baseSQLiteStorage, IPermissionManager permissions, IConnectionStatusManager connectionStatus, ISettingsManager settings, IAssistedLivingAuthorization assistedLivingAuthorization, IAssistedLivingSyncManager assistedLivingSyncManager)
        {
            Logger.Info(DEBUG_TAG, "Setting up ConverstionManager");

            permissionsManager = permissions;
            settingsManager = settings;
            this.connectionStatus = connectionStatus;

            // Created first because the sync cache below takes this model manager.
            CommunicationModelManager = new CommunicationModelManager(baseSQLiteStorage, settings);
            Authorization = new CommunicationAuthorization(assistedLivingAuthorization, permissionsManager);
            // The connector takes the authorization object, so Authorization must be assigned
            // before this line. The connector takes the API registered here from the DependencyService.
            Xamarin.Forms.DependencyService.Register<ICommunicationApi, CommunicationApi>();
            // Built only after Authorization is assigned and the API is registered, because the
            // connector depends on both.
            CommunicationServerConnector = new CommunicationServerConnector(settingsManager, Authorization);

            // Built last because it needs the model manager, the connector and the connection
            // status that are already in place.
            Cache = new CommunicationSyncManager(assistedLivingSyncManager, CommunicationModelManager, CommunicationServerConnector, connectionStatus);


            // Setup eventhandlers
            Authorization.AuthorizationChanged += ResourceAuthorization_AuthorizationChanged;


            // Inserts and updates go to the same handler, so a message saved either way is
            // reflected in AdministrationMessages.
            CommunicationModelManager.EventManager.ListenFor<AdministrationMessage>(this, EventType.Inserted, string.Empty, OnRefreshAdministrationMessage);
            CommunicationModelManager.EventManager.ListenFor<AdministrationMessage>(this, EventType.Updated, string.Empty, OnRefreshAdministrationMessage);

            // Each collection gets its own comparer: resources compare by name, and messages
            // compare by written-at time.
            OnlineResources = new ResourceOnlineStatusCollection()
            {
                Comparer = new Model.Comparers.ResourceNameComparer()
            };
            OfflineResources = new ResourceOnlineStatusCollection()
            {
                Comparer = new Model.Comparers.ResourceNameComparer()
            };
            AdministrationMessages = new AdministrationMessageCollection()
            {
                Comparer = new Model.Comparers.AdministrationMessageWrittenAtComparer()
            };


            // Subscribed last, so a connectivity change cannot reach the handler before the
            // collections above exist.
            connectionStatus.InternetConnectionChanged += ConnectionStatus_InternetConnectionChanged;
        }


        public ICommunicationSyncManager Cache { get; }
        public CommunicationModelManager CommunicationModelManager { get; }
        public CommunicationServerConnector CommunicationServerConnector { get; }

        public ICommunicationAuthorization Authorization { get; }

        public ResourceOnlineStatusCollection OnlineResources { get; }
        public ResourceOnlineStatusCollection OfflineResources { get; }
        public AdministrationMessageCollection AdministrationMessages { get; }

        /// <summary>
        /// Read from core settings on each access, so this class holds no copy of these times.
        /// </summary>
        public DateTime OnlineResourcesLastRefresh => settingsManager.GetCoreSetting<DateTime>(CommunicationSettingTypes.LastOnlineResourcesRefresh);
        public DateTime AdministrationMessagesLastRefresh => settingsManager.GetCoreSetting<DateTime>(CommunicationSettingTypes.AdministrationMessagesLastRefresh);
        public DateTime AdministrationMessagesLastBackendRefresh => settingsManager.GetCoreSetting<DateTime>(CommunicationSettingTypes.AdministrationMessagesLastBackendRefresh);

        /// <summary>
        /// Next local time at which TimerTicked may sync reports. It is internal so the test
        /// assembly can set it.
        /// </summary>
        internal DateTime BackgroundSyncReportsTime { get; set; }



        public async Task Init()
        {
            CommunicationServerConnector.Setup();
            connectionStatus.AddServer(CommunicationServerConnector);

            // Register resourcePermission
            CommunicationResourcePermissionType.RegisterPermisstionTypes(permissionsManager);

            // CoreSettingtype
            await CommunicationSettingTypes.RegisterCoreSettingTypes(settingsManager);
            // Set to the current time, so the first tick that sees a strictly later clock runs a
            // sync.
            BackgroundSyncReportsTime = TimeManager.GetTimeLocal();
        }

        public async Task TimerTicked()
        {
            // For example, with a deadline of 10:00 and a tick at 10:00:01, the sync runs and the
            // next deadline becomes 10:15:01.
            if (TimeManager.GetTimeLocal() > BackgroundSyncReportsTime)
            {
                // Reset for next time
                BackgroundSyncReportsTime = TimeManager.GetTimeLocal().AddMinutes(15);

                // The deadline has already moved before this block, so a failed sync is logged and
                // retried no sooner than the next deadline.
                try
                {
                    Logger.Debug(DEBUG_TAG, "Background reporting trying to report unsynchronized objects");
                    await Cache.ReportHandler.SyncAllUnsubmittedReports();
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Exception during Background reporting: {ex}", ex);
                }
            }
        }


        /// <summary>
        /// Raises ResourceOnlineStatusRefreshed with empty event args. Nothing happens if no
        /// handler is attached.
        /// </summary>
        public void OnResourceOnlineStatusRefreshed() => ResourceOnlineStatusRefreshed?.Invoke(this, new EventArgs());



        #region Public
        /// <summary>
        /// Replaces the whole in-memory list with the current user's stored messages. Clear runs
        /// first, so the list is briefly empty.
        /// </summary>
        public async Task RefreshAdministrationMessages()
        {
            var administrationMessages = await this.CommunicationModelManager.GetAllAdministrationMessages(Authorization.CurrentUserId);
            AdministrationMessages.Clear();
            AdministrationMessages.AddRange(administrationMessages);
        }

        /// <summary>
        /// Looks up the changed message for the current user by its object id. A null result leaves
        /// the list unchanged.
        /// </summary>
        async Task OnRefreshAdministrationMessage(Type modelType, EventType eventType, string objectId)
        {
            var updatedMessage = await this.CommunicationModelManager.GetAdministrationMessageByMessageId(Authorization.CurrentUserId, objectId);
            if (updatedMessage == null)
            {
                return;
            }

            // Any older copy is removed before the check, so a message that has expired drops out
            // of the list and is not re-added.
            AdministrationMessages.RemoveAll(message => message.ObjectId == updatedMessage.ObjectId);
            // Only calendar dates are compared. A message whose ValidTo date equals today's UTC
            // date is still shown, but one that ended yesterday is not.
            if (TimeManager.GetTimeUTC().Date <= updatedMessage.ValidTo.Date) AdministrationMessages.Add(updatedMessage);
            await WorkaroundHelpers.WaitForiOSBuffer();
        }


        #endregion Public





        #region Private
        /// <summary>
        /// Only a loss of authorization clears the lists. Gaining authorization leaves them as they
        /// are until they are refreshed.
        /// </summary>
        Task ResourceAuthorization_AuthorizationChanged(AuthorizationChangedEventArgs e)
        {
            if (!e.IsAuthorized)
            {
                OnlineResources.Clear();
                OfflineResources.Clear();
                AdministrationMessages.Clear();
            }

            return Task.CompletedTask;
        }

        void ConnectionStatus_InternetConnectionChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.HasInternetConnection)
            {
                Logger.Info(DEBUG_TAG, "Internet connection regained, resetting sync time");
                // MinValue makes the next TimerTicked comparison true, so unsubmitted reports are
                // sent on the following tick.
                BackgroundSyncReportsTime = DateTime.MinValue;
            }
        }


        #endregion Private
    }
}
