using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using SharedCore.Logging;
using Xamarin.Essentials;

namespace SharedCore.Server
{
    /// <summary>
    /// Knows the app's servers and whether each can be reached (its heartbeat).
    /// </summary>
    public interface IConnectionStatusManager
    {
        bool HasInternetConnection { get; }

        /// <summary>
        /// Raised when the device gains or loses its internet connection.
        /// </summary>
        event EventHandler<ConnectionStateEventArgs> InternetConnectionChanged;

        void AddServer(AbstractServerConnection server);

        void AddServer<TServer>(TServer server) where TServer : AbstractServerConnection;

        /// <summary>
        /// The state of the server of type TServer: its last heartbeat when that is recent, a new
        /// heartbeat otherwise or when refreshState is set. NoInternet without internet;
        /// NotAvailable for a server that was never added or whose communication is disabled.
        /// </summary>
        Task<ServerConnectionState> GetConnectionStatus<TServer>(bool refreshState = false) where TServer : AbstractServerConnection;

        /// <summary>
        /// Why the last heartbeat of TServer failed; null when it succeeded.
        /// </summary>
        Exception GetLastHeartBeatException<TServer>() where TServer : AbstractServerConnection;

        bool IsServerCommunicationDisabled<TServer>() where TServer : AbstractServerConnection;

        /// <summary>
        /// Turns talking to TServer off (it then counts as not available) or on again.
        /// </summary>
        void SetServerCommunicationDisabled<TServer>(bool disabled) where TServer : AbstractServerConnection;
    }

    public class ConnectionStatusManager : IConnectionStatusManager
    {
        private const string DEBUG_TAG = nameof(ConnectionStatusManager);

        /// <summary>
        /// A heartbeat younger than this is reused instead of asking the server again.
        /// </summary>
        public static readonly TimeSpan HeartbeatValidity = TimeSpan.FromSeconds(30);

        private class ServerEntry
        {
            public AbstractServerConnection Server;
            public ServerConnectionState LastState = ServerConnectionState.Undetermined;
            public DateTime LastCheckUtc = DateTime.MinValue;
            public bool CommunicationDisabled;
            public Task<ServerConnectionState> RunningCheck;
        }

        private readonly ConcurrentDictionary<Type, ServerEntry> servers = new ConcurrentDictionary<Type, ServerEntry>();
        private bool? lastInternetState;

        public event EventHandler<ConnectionStateEventArgs> InternetConnectionChanged;

        public bool HasInternetConnection
        {
            get
            {
                bool hasInternet = Connectivity.NetworkAccess == NetworkAccess.Internet;
                if (lastInternetState.HasValue && lastInternetState.Value != hasInternet)
                {
                    Logger.Info(DEBUG_TAG, $"Internet connection {(hasInternet ? "regained" : "lost")}");
                    lastInternetState = hasInternet;
                    InternetConnectionChanged?.Invoke(this, new ConnectionStateEventArgs(hasInternet));
                }
                lastInternetState = hasInternet;
                return hasInternet;
            }
        }

        public void AddServer(AbstractServerConnection server)
        {
            servers[server.GetType()] = new ServerEntry { Server = server };
        }

        public void AddServer<TServer>(TServer server) where TServer : AbstractServerConnection
        {
            servers[typeof(TServer)] = new ServerEntry { Server = server };
        }

        public async Task<ServerConnectionState> GetConnectionStatus<TServer>(bool refreshState = false) where TServer : AbstractServerConnection
        {
            if (!HasInternetConnection)
            {
                return ServerConnectionState.NoInternet;
            }

            ServerEntry entry = FindEntry(typeof(TServer));
            if (entry == null)
            {
                Logger.Warn(DEBUG_TAG, $"No server of type {typeof(TServer).Name} is known");
                return ServerConnectionState.NotAvailable;
            }

            if (entry.CommunicationDisabled)
            {
                return ServerConnectionState.NotAvailable;
            }

            if (!refreshState && entry.LastState != ServerConnectionState.Undetermined && DateTime.UtcNow - entry.LastCheckUtc < HeartbeatValidity)
            {
                return entry.LastState;
            }

            Task<ServerConnectionState> check;
            lock (entry)
            {
                if (entry.RunningCheck == null || entry.RunningCheck.IsCompleted)
                {
                    entry.RunningCheck = entry.Server.CheckHeartbeat();
                }
                check = entry.RunningCheck;
            }

            ServerConnectionState state = await check;
            entry.LastState = state;
            entry.LastCheckUtc = DateTime.UtcNow;
            return state;
        }

        public Exception GetLastHeartBeatException<TServer>() where TServer : AbstractServerConnection
        {
            return FindEntry(typeof(TServer))?.Server.LastHeartbeatException;
        }

        public bool IsServerCommunicationDisabled<TServer>() where TServer : AbstractServerConnection
        {
            return FindEntry(typeof(TServer))?.CommunicationDisabled ?? false;
        }

        public void SetServerCommunicationDisabled<TServer>(bool disabled) where TServer : AbstractServerConnection
        {
            ServerEntry entry = FindEntry(typeof(TServer));
            if (entry != null)
            {
                entry.CommunicationDisabled = disabled;
                entry.LastState = ServerConnectionState.Undetermined;
                Logger.Info(DEBUG_TAG, $"Communication with {typeof(TServer).Name} {(disabled ? "disabled" : "enabled")}");
            }
        }

        /// <summary>
        /// The entry added for this type, or for a server of a subtype of it.
        /// </summary>
        private ServerEntry FindEntry(Type serverType)
        {
            if (servers.TryGetValue(serverType, out ServerEntry entry))
            {
                return entry;
            }

            foreach (var pair in servers)
            {
                if (serverType.IsAssignableFrom(pair.Key))
                {
                    return pair.Value;
                }
            }
            return null;
        }
    }
}
