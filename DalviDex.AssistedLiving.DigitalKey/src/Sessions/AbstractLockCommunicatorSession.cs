/*
 * Specialises the communicator session for one lock by passing the lock id and
 * RenritoObjectType.Lock to the base session. It turns setup progress and failure into localised
 * status text for the user and lets subclasses raise ExtractedLockProperties. It also loads the
 * lock's stored model, failing with a DigitalKeyException when the lock is absent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;
using SharedCore.Settings;
using SharedCore.Analytics;
using static SharedResources.Resources.SharedResource;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal abstract class AbstractLockCommunicatorSession : AbstractRenritoObjectCommunicatorSession
    {
        private readonly string DEBUG_TAG;

        public event EventHandler<LockProperties> ExtractedLockProperties;

        protected readonly IBluetoothManager bluetoothManager;

        protected AbstractLockCommunicatorSession(string lockId, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager, params ICommunicator<IProtocol>[] communicators) :
            
            base(lockId, RenritoObjectType.Lock, settings, analytics, model, communicators)
        {
            // The tag carries the lock id, so log lines from sessions for different locks can be
            // told apart.
            DEBUG_TAG = $"{lockId} :: {nameof(AbstractLockCommunicatorSession)}";
            this.bluetoothManager = bluetoothManager;
        }

        internal override Task SetSettingsUpStatus(bool isRetry, int nbrOfAttemptsLeft)
        {
            // The first attempt and a retry get different texts; nbrOfAttemptsLeft is not used,
            // and cancelling stays allowed while connecting.
            string status = !isRetry ? TextConnectingToLock : TextConnectingAgain;

            UpdateSessionStatus(status: status, cancelSupported: true);

            return Task.CompletedTask;
        }

        internal override void SetSetupFailedStatus()
        {
            // Once setup has failed, the status no longer offers cancel.
            UpdateSessionStatus(status: TextFailedToConnect, cancelSupported: false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting the event to null drops every subscriber at once.
                ExtractedLockProperties = null; // Remove subscribers
            }

            base.Dispose(disposing);
        }
        protected virtual void OnExtractedLockProperties(LockProperties lockProperties)
        {
            // This is a no-op when nothing is subscribed; the session is passed as sender.
            ExtractedLockProperties?.Invoke(this, lockProperties);
        }

        protected override async Task<bool> Cleanup(SessionCleanupBehaviour behaviour = SessionCleanupBehaviour.Gracefully)
        {
            bool result = await base.Cleanup(behaviour);

            return result;
        }

        /// <summary>
        /// Get RenritoObject
        /// Throws <see cref="DigitalKeyException(DigitalKeyErrorCode)"/> if Lock could not be retrieved from storage
        /// </summary>
        /// <returns>The lock</returns>
        /// <exception cref="DigitalKeyException">When could not be retrieved</exception>
        protected async Task<Lock> GetLockObject()
        {
            // A null result from the model manager becomes a DigitalKeyException with MissingLock,
            // so callers never get a null lock.
            Lock lockObject = await modelManager.GetLockByObjectId(RenritoObjectId) ?? throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);

            return lockObject;
        }
    }
}
