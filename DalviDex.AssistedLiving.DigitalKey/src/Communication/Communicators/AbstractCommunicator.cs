using System;
using System.Threading;
using System.Threading.Tasks;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;

using SharedCore.Logging;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators
{
    internal abstract class AbstractCommunicator<P> : ICommunicator<P> where P : AbstractProtocol
    {
        public event EventHandler<CommunicatorConnectedEventArgs> OnConnected;
        public event EventHandler<CommunicatorDisconnectedEventArgs> OnDisconnected;

        public bool Connected { get; private set; }

        protected AbstractCommunicator(P protocol)
        {
            Id = SecureRandom.RandomInt32(0, 99999);
            protocol.Id = Id;

            DEBUG_TAG = $"{Id} - {nameof(AbstractCommunicator<P>)}";

            Protocol = protocol;
            Protocol.OnDisconnected += Protocol_OnDisconnected;
        }

        public int Id { get; }
        public P Protocol { get; }

        private readonly SemaphoreSlim disconnectMutex = new SemaphoreSlim(1);

        private readonly string DEBUG_TAG;

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region ICommunicator
        public virtual bool Cancel()
        {
            return Protocol.Cancel();
        }

        public virtual async Task<bool> Connect(TimeSpan timeout)
        {
            if (!Connected)
            {

#if DEBUG
                Logger.Debug(DEBUG_TAG, "Setting up Protocol", nameof(Connect));
#endif

                var setupResult = await Protocol.Setup(timeout);

                if (setupResult)
                {
                    Connected = true;
                    OnConnected?.Invoke(this, new CommunicatorConnectedEventArgs());
                    return true;
                }
            }

            return false;
        }

        public virtual async Task<bool> Cleanup(bool forced = false)
        {

            await disconnectMutex.WaitAsync();

            if (Connected)
            {
#if DEBUG
                Logger.Debug(DEBUG_TAG, "Cleaning up Protocol", nameof(Cleanup));
#endif

                bool cleanupResult;
                try
                {
                    cleanupResult = await Protocol.Cleanup(forced);
                }
                catch
                {
                    disconnectMutex.Release();
                    throw;
                }

                if (cleanupResult)
                {
                    Connected = false;
                    OnDisconnected?.Invoke(this, new CommunicatorDisconnectedEventArgs { Forced = forced });
                    disconnectMutex.Release();
                    return true;
                }
            }

            disconnectMutex.Release();
            return false;
        }

        public virtual Task<bool> AwaitCleanup(TimeSpan timeout)
        {
#if DEBUG
            Logger.Debug(DEBUG_TAG, "Waiting for Protocol to cleanup", nameof(AwaitCleanup));
#endif

            return Protocol.AwaitCleanup(timeout);
        }
        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
#if DEBUG
                Logger.Debug(DEBUG_TAG, "Disposing", nameof(Dispose));
#endif

                Protocol.OnDisconnected -= Protocol_OnDisconnected;
                OnConnected = null;
                OnDisconnected = null;

                Protocol.Dispose();
            }
        }

        private void Protocol_OnDisconnected(object sender, ProtcolDisconnectedEventArgs e)
        {
            _ = Task.Run(async () => {
#if DEBUG
                Logger.Debug(DEBUG_TAG, "Protocol was disconnected, lets disconnect communicator", nameof(Protocol_OnDisconnected));
#endif

                await Cleanup();
            });
        }
    }
}
