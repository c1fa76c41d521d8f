using System;

namespace SharedCore.Server
{
    /// <summary>
    /// How a server can be reached right now.
    /// </summary>
    public enum ServerConnectionState
    {
        /// <summary>
        /// Not checked (yet).
        /// </summary>
        Undetermined,

        /// <summary>
        /// The device has no internet connection.
        /// </summary>
        NoInternet,

        /// <summary>
        /// The server could not be reached or did not answer in time.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// The server answered its heartbeat with an error status.
        /// </summary>
        RenritoCareNotAvailable,

        /// <summary>
        /// The server answered its heartbeat.
        /// </summary>
        Connected
    }

    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionStateEventArgs(bool hasInternetConnection)
        {
            HasInternetConnection = hasInternetConnection;
        }

        public bool HasInternetConnection { get; }
    }
}
