/*
 * Contract for a connection that carries a protocol of type P. Because P is covariant, a
 * communicator for a derived protocol can be used where a base protocol is expected. It provides
 * connect, cancel and cleanup with timeouts, and reports connection changes through events.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators
{
    interface ICommunicator<out P> : IDisposable where P : IProtocol
    {
        #region -- Public properties --

        bool Connected { get; }
        P Protocol { get; }
        int Id { get; }

        #endregion

        #region -- Public methods --

        Task<bool> AwaitCleanup(TimeSpan timeout);
        Task<bool> Cleanup(bool forced = false);
        Task<bool> Connect(TimeSpan timeout);
        bool Cancel();

        #endregion

        #region -- Events --

        event EventHandler<CommunicatorConnectedEventArgs> OnConnected;
        event EventHandler<CommunicatorDisconnectedEventArgs> OnDisconnected;

        #endregion
    }
}
