/*
 * Reads or writes a Tyra lock's parameters in an authenticated session, chosen by the operation
 * passed in. A read fetches the raw parameters and properties and builds LockProperties against
 * the stored lock model. It hands the properties to the base's OnExtractedLockProperties, then
 * raises OnExtractedLockParametersConfiguration with the combined configuration. A write sends the
 * bytes given to the constructor, and after either operation the post-authenticated step waits 3
 * seconds.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Settings;
using SharedCore.Analytics;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra
{
    internal class TyraParameterSession : AbstractAuthenticatedTyraLockSession
    {
        private readonly string DEBUG_TAG;

        private readonly TyraParameterOperationType Operation;
        /// <summary>
        /// Sent unchanged by a Set operation; a Get operation does not read them.
        /// </summary>
        private readonly byte[] SetParameters;

        /// <summary>
        /// Raised only on a Get, after the base has received the properties; Dispose clears its
        /// subscribers.
        /// </summary>
        public event EventHandler<LockParametersConfiguration> OnExtractedLockParametersConfiguration;

        internal TyraParameterSession(AbstractTransport transport, string lockId, TyraParameterOperationType operation, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager, byte[] parametersToSet) : base(transport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - " + nameof(TyraParameterSession);
            Logger.Debug(DEBUG_TAG, "Created!");

            Operation = operation;
            SetParameters = parametersToSet;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnExtractedLockParametersConfiguration = null;
            }
            base.Dispose(disposing);
        }

        protected override Task ExecutePreAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            switch (Operation)
            {
                case TyraParameterOperationType.Get:
                    byte[] getParameters = await Communicator.GetParameters();
                    // The parameters are logged only as hex text passed through MaskWithStars.
                    Logger.Debug(DEBUG_TAG, $"Parameters:{ByteHelper.ByteArrayToString(getParameters, getParameters.Length).MaskWithStars()}");

                    byte[] getProperties = await Communicator.GetProperties();
                    Lock selectedLock = await GetLockObject();
                    LockProperties selectedLockProperties = new LockProperties(getProperties, selectedLock);
                    // The properties reach the base before subscribers of the configuration event
                    // see them.
                    OnExtractedLockProperties(selectedLockProperties);
                    OnExtractedLockParametersConfiguration?.Invoke(this, new LockParametersConfiguration(getParameters, selectedLockProperties, selectedLock));
                    break;
                case TyraParameterOperationType.Set:
                    await Communicator.SetParameters(SetParameters);
                    break;
                default:
                    // Any operation value other than Get or Set fails the session with an
                    // infrastructure error.
                    throw new SharedCoreException(SharedCoreErrorCode.Infrastructure, "Invalid parameter control type: " + Operation.ToString());
            }
        }

        protected override async Task ExecutePostAuthenticatedSession()
        {
            // Holds the session for 3 seconds after either operation before it continues.
            await Task.Delay(3000);
        }
    }
}
