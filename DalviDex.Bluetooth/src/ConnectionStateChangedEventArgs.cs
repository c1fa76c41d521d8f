/*
 * Carries the connection states from before and after one change, for handlers of a state-change
 * event.
 */
using System;

namespace DalviDex.Bluetooth
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionState PreviousState { get; }
        public ConnectionState NewState { get; }

        public ConnectionStateChangedEventArgs(ConnectionState previousState, ConnectionState newState)
        {
            PreviousState = previousState;
            NewState = newState;
        }
    }
}
