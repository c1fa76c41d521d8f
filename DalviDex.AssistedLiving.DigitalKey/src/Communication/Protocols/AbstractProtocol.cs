/*
 * Base for protocol implementations: derived classes must supply Setup, while cleanup, cancel and
 * awaiting cleanup default to immediate success. Setting Id rebuilds the log tag, a disconnect
 * event is raised through OnProtocolDisconnected, and disposing clears its subscribers.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    internal abstract class AbstractProtocol : IProtocol, IDisposable
    {
        private int _Id;
        public virtual int Id
        {
            get => _Id;
            internal set
            {
                _Id = value;
                // Later log lines carry the id, so id 7 gives the tag "7 - AbstractProtocol".
                DEBUG_TAG = $"{_Id} - {nameof(AbstractProtocol)}";
            }
        }

        private string DEBUG_TAG = nameof(AbstractProtocol);

        protected AbstractProtocol()
        {
            // Id has not been set yet, so this line logs under the plain class name.
            Logger.Debug(DEBUG_TAG, "Creating");
        }

        public abstract Task<bool> Setup(TimeSpan timeout);

        public virtual Task<bool> Cleanup(bool forced)
        {
            return Task.FromResult(true);
        }

        public virtual Task<bool> AwaitCleanup(TimeSpan timeout)
        {
            return Task.FromResult(true);
        }

        public virtual bool Cancel()
        {
            return true;
        }

        public event EventHandler<ProtcolDisconnectedEventArgs> OnDisconnected;
        protected virtual void OnProtocolDisconnected()
        {
            Logger.Debug(DEBUG_TAG, "ProtocolDisconnected");

            // The null-conditional call skips raising when nobody is subscribed.
            OnDisconnected?.Invoke(this, new ProtcolDisconnectedEventArgs());
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Logger.Debug(DEBUG_TAG, "Disposing");
                // Once every handler is dropped, disconnects after disposal notify no one.
                OnDisconnected = default(EventHandler<ProtcolDisconnectedEventArgs>);
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
