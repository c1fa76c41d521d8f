/*
 * Applies firmware to one lock through a Tyra B3 FOTA apply session. The constructor builds a log
 * tag from the lock id and sets IgnoreScreenLock. CreateLockSession builds the session from the
 * core services and subscribes to its FirmwareInstalled event, which DestroyLockSession
 * unsubscribes. The handler turns the install result into one of two analytics events. A failure
 * to create the session is only logged at info level.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Tyra;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class LockB3FotaApplyRequest : AbstractFotaLockSessionRequest<B3FotaResponse>
    {
        /// <summary>
        /// Holds the lock id as a prefix, so lock "L1" logs as "L1 - LockB3FotaApplyRequest" and
        /// logs from several locks can be told apart.
        /// </summary>
        private readonly string DEBUG_TAG;

        public LockB3FotaApplyRequest(string lockId) : base(lockId)
        {
            DEBUG_TAG = LockId + " - LockB3FotaApplyRequest";
            Logger.Info(DEBUG_TAG, "Create/construct request");

            IgnoreScreenLock = true;
        }

        internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Lock lockObject)
        {
            var b3fotaSession = new TyraB3FotaApplySession(transport, lockObject.ObjectId,
                Core.AssistedLivingManager.Authorization, Core.Settings,
                Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager);

            b3fotaSession.FirmwareInstalled += B3fotaSession_FirmwareInstalled;

            // The cast is needed because Task.FromResult would otherwise produce a Task of the
            // concrete session type, and Task<T> is not covariant.
            return Task.FromResult((AbstractSession)b3fotaSession);
        }

        internal override Task DestroyLockSession(AbstractSession session)
        {
            // Only the apply session type had the handler attached; this method does not dispose
            // the session.
            if (session is TyraB3FotaApplySession b3fotaSession)
                b3fotaSession.FirmwareInstalled -= B3fotaSession_FirmwareInstalled;

            return Task.CompletedTask;
        }

        internal override void CreateSessionFailedReport(Exception exception)
        {
            Logger.Info(DEBUG_TAG, "Create session failed report: " + exception);
        }

        protected override async Task<B3FotaResponse> CreateResponse()
        {
            Logger.Info(DEBUG_TAG, "Creating response");

            var response = await base.CreateResponse();

            return response;
        }

        private void B3fotaSession_FirmwareInstalled(object sender, FotaSessionFirmwareInstalledEventArgs e)
        {
            // The branch picks the analytics event name from the install result.
            if (e.Success)
            {
                Core.Analytics.TrackEvent("B3Fota Apply Firmware Successfull",
                        new Dictionary<string, string>
                        {
                            { "", "" }
                        });
            }
            else
            {
                Core.Analytics.TrackEvent("B3Fota Apply Firmware Failed",
                        new Dictionary<string, string>
                        {
                            { "B3Fota Apply Result", e.Success.ToString() },
                        });
            }
        }
    }
}
