/*
 * Reads or writes a lock's parameter block over an authenticated Harald session, with the choice
 * made by the operation passed to the constructor. In the authenticated step it first asks the
 * lock for its software version, and only a major version of 2 or more allows the read or write;
 * an older lock gets a logged warning and no change. A read raises the configuration event with
 * the raw parameters, the lock properties and the stored lock object, then hands the same
 * properties to OnExtractedLockProperties. Nothing runs before authentication, and the post step
 * waits a fixed three seconds.
 */
using SharedCore.Analytics;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Settings;
using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Model;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Transport;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    internal class HaraldParameterSession : AbstractAuthenticatedHaraldLockSession
    {
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Selects the branch in ExecuteAuthenticatedSession; any value other than Get or Set makes
        /// that step throw.
        /// </summary>
        private readonly ParameterOperationType Operation;
        /// <summary>
        /// Used only by the Set operation, where it is passed to WriteParameters as given; a Get
        /// session never reads it.
        /// </summary>
        private readonly byte[] SetParameters;

        /// <summary>
        /// Event notifying that the lock parameter configuration has been extracted.
        /// </summary>
        public event EventHandler<LockParametersConfiguration> OnExtractedLockParametersConfiguration;

        internal HaraldParameterSession(
            AbstractTransport transport,
            string lockId,
            ParameterOperationType operation,
            IAssistedLivingAuthorization authorization,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            ServerConnection server,
            IConnectionStatusManager connectionStatus,
            IBluetoothManager bluetoothManager,
            byte[] setParameters)
            : base(transport, lockId, authorization, settings, analytics, model, server, connectionStatus, bluetoothManager)
        {
            DEBUG_TAG = lockId + " - HaraldParameterSession";
            Logger.Debug(DEBUG_TAG, "Created!");
            Operation = operation;
            SetParameters = setParameters;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Clearing the event on disposal stops the session from keeping its subscribers
            // referenced or calling them afterwards.
            if (disposing)
            {
                OnExtractedLockParametersConfiguration = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Nothing to do before authentication.
        /// </summary>
        protected override Task ExecutePreAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Do communication with the lock while authenticated.
        /// </summary>
        protected override async Task ExecuteAuthenticatedSession()
        {
            Lock lockObject = await GetLockObject();

            // Version can be required to do some operations, get it before executing anything
            byte[] swVer = await Communicator.GetSoftwareVersion();
            Logger.Debug(DEBUG_TAG, "SW ver :" + swVer.ByteArrayToString(swVer.Length));
            // The first byte is taken as the major version, e.g. a reply of {2, 1, 0} gives 2,
            // which passes both checks below, while {1, 9, 0} gives 1 and only logs a warning.
            var majorSwVer = swVer[0];

            switch (Operation)
            {
                case ParameterOperationType.Get:
                    if (majorSwVer >= 2)
                    {
                        byte[] parameters = await Communicator.ReadParameters();
                        byte[] swVerArray = swVer;
                        Logger.Debug(DEBUG_TAG, "Read parameters from lock successfully");
                        var lockProperties = new LockProperties(swVerArray, lockObject);
                        // Subscribers get the configuration before OnExtractedLockProperties runs;
                        // with no subscribers the null-conditional call skips the event and the
                        // properties are still passed on.
                        OnExtractedLockParametersConfiguration?.Invoke(this, new LockParametersConfiguration(parameters, lockProperties, lockObject));
                        OnExtractedLockProperties(lockProperties);
                    }
                    else
                    {
                        Logger.Warn(DEBUG_TAG, "Could not read data from lock due to old lock version");
                    }
                    break;
                case ParameterOperationType.Set:
                    if (majorSwVer >= 2)
                    {
                        await Communicator.WriteParameters(SetParameters);
                        Logger.Debug(DEBUG_TAG, "Wrote parameters to lock successfully");
                    }
                    else
                    {
                        Logger.Warn(DEBUG_TAG, "Could not write data to lock due to old lock version");
                    }
                    break;
                default:
                    // An unknown operation fails the authenticated step with an Unknown error code
                    // instead of ending it silently.
                    throw new SharedCoreException(SharedCoreErrorCode.Unknown, "Invalid parameter control type: " + Operation);
            }
        }

        /// <summary>
        /// Add delay after the disconnect sequence.
        /// </summary>
        protected override async Task ExecutePostAuthenticatedSession()
        {
            // Holds the session for 3000 ms in the post step, as its summary describes for the
            // time after disconnect.
            await Task.Delay(3000);
        }
    }
}
