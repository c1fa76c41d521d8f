/*
 * Runs one Bluetooth session with a lock and guarantees its teardown. Subclasses supply how the
 * session is created and destroyed, and RunSession executes it. ProcessRequest creates the
 * session, hooks analytics tracking handlers onto both transport and session, runs it, then
 * unhooks, destroys and disposes it before rethrowing any captured failure. Tracking events pass
 * through OnTrackAppCenterEvent, which adds the lock's model details to the event metadata before
 * sending it to Core.Analytics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.Bluetooth.Transport;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Base request that encapsulates common functionality of requests requiring a SINGLE 
    /// bluetooth session with a lock.
    /// Request is mainly responsible for creating/destroying the session/transport.
    /// Generic session execution is then delegated to the subclasses
    /// </summary>
    /// <typeparam name="R"></typeparam>
    public abstract class AbstractLockSingleSessionRequest<R>: AbstractLockSessionRequest<R> where R : AbstractLockSessionResponse, new()
    {
        private readonly string DEBUG_TAG;

        //Session manipulation (transport is private for now)
        internal abstract Task<AbstractSession> CreateLockSession(AbstractTransport transport, Model.Lock lockObject);
        internal abstract Task DestroyLockSession(AbstractSession session);

        protected AbstractLockSingleSessionRequest(string lockId) : base(lockId)
        {
            // The tag embeds the lock id so log lines from concurrent lock requests can be told
            // apart.
            DEBUG_TAG = $"{LockId} - AbstractLockSingleSessionRequest";
        }

        internal override async Task ProcessRequest(AbstractTransport transport, Model.Lock lockObject)
        {
            Logger.Debug(DEBUG_TAG, "Single lock session requested, marking Core as busy (no timer ticks)");

            // Creation happens before the try, so if it throws, the exception propagates directly
            // with no handlers attached and no teardown attempted.
            AbstractSession session = await CreateLockSession(transport, lockObject);

            // Holds the failure so it can be thrown only after cleanup in the finally block has
            // finished.
            Exception sessionException = null;
            try
            {
                // Subscribing inside the try ensures the finally block's unsubscribe always runs
                // for the same handlers.
                transport.OnAppCenterTrackEvent += Transport_OnAppCenterTrackEvent;   //Needed for tracking ble charachteristic timeout(s)
                session.OnAppCenterTrackEvent += Transport_OnAppCenterTrackEvent;   //Needed for tracking ble charachteristic timeout(s)
                await RunSession(session);
            }
            catch (Exception e)
            {
                Logger.Warn(DEBUG_TAG, "Single-session execution failed!", e);

                // Unsupported or invalid command codes are wrapped as a SharedCoreException with
                // BluetoothSessionAborted, carrying the original exception. Any other
                // DigitalKeyException, or any other exception type, is kept unchanged.
                if (e is DigitalKeyException digitalKeyException)
                {
                    //Special case for unsupported commands - then we should continue with close-command instead of aborting session
                    if ((digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothCommandNotSupported)
                        || (digitalKeyException.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothInvalidCommand))
                    {
                        Logger.Info(DEBUG_TAG, $"LockDevice: {LockId} dosn't support command: {digitalKeyException.MinorErrorCode}");
                        sessionException = new SharedCoreException(SharedCoreErrorCode.BluetoothSessionAborted, digitalKeyException);
                    }
                    else
                    {
                        sessionException = digitalKeyException;
                    }
                }
                else
                {
                    sessionException = e;
                }
            }
            finally
            {
                // Handlers are removed before DestroyLockSession, so tracking events raised during
                // teardown are not forwarded to analytics.
                transport.OnAppCenterTrackEvent -= Transport_OnAppCenterTrackEvent;
                session.OnAppCenterTrackEvent -= Transport_OnAppCenterTrackEvent;

                await DestroyLockSession(session);
                session.Dispose();
            }

            //Rethrow the sessionException, if we got one (not in finally clause to avoid blocking diposal of session)
            if (sessionException != null)
            {
                throw sessionException;
            }
        }

        /// <summary>
        /// Adapts the event arguments to OnTrackAppCenterEvent, passing the event name and its
        /// metadata dictionary through.
        /// </summary>
        private Task Transport_OnAppCenterTrackEvent(TrackAppCenterEventEventArgs e)
        {
            return OnTrackAppCenterEvent(e.EventName, e.OptionalMetadata);
        }

        protected async Task OnTrackAppCenterEvent(string eventName, Dictionary<string, string> metadata)
        {
            // The caller's dictionary is extended in place. Dictionary.Add throws if it already
            // holds any of these keys. When no lock is found, every value becomes the string
            // "null".
            var lockModel = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);
            metadata.Add("Serialnumber", lockModel?.SerialNumber ?? "null");
            metadata.Add("Protocol", lockModel?.Protocol.ToString() ?? "null");
            // LockHelpers is called only when the lock was found, because it needs a real model
            // object.
            metadata.Add("LockModel", lockModel != null ? LockHelpers.GetLockModel(lockModel).ToString() : "null");
            metadata.Add("LockVersion", lockModel?.SoftwareVersion.ToString() ?? "null");
            metadata.Add("BootloaderVersion", lockModel?.BootloaderVersion.ToString() ?? "null");
            metadata.Add("HardwareVersion", lockModel?.HardwareVersion ?? "null");
            metadata.Add("Transport", lockModel?.Transport.ToString() ?? "null");
            metadata.Add("WakeUp", lockModel?.WakeUp.ToString() ?? "null");
            Core.Analytics.TrackEvent(eventName, metadata);
        }
    }
}
