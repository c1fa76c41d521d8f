/*
 * Contract for the protocol layer that a communicator carries. It can be set up within a timeout,
 * cancelled, cleaned up (optionally by force) and awaited for cleanup, and it signals
 * disconnection through an event.
 */
using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    interface IProtocol : IDisposable
    {
        #region -- Public properties --

        int Id { get; }

        #endregion

        #region -- Public methods --

        Task<bool> AwaitCleanup(TimeSpan timeout);
        Task<bool> Cleanup(bool forced);
        Task<bool> Setup(TimeSpan timeout);
        bool Cancel();

        #endregion

        #region -- Events --

        event EventHandler<ProtcolDisconnectedEventArgs> OnDisconnected;

        #endregion
    }
}
