/*
 * Sets a lock's sluggish-door flag by finding the lock by object id, requiring a connected server,
 * and submitting a report. Only when the server reports success is the flag written into the
 * locally stored lock. An analytics event is recorded whenever the lock was found.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Request;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class SetSluggishDoorRequest : AbstractLoggedInRequest<SetSluggishDoorResponse, IDigitalKeySupportedCore>
    {
        private readonly string lockId;
        private readonly bool sluggishDoor;

        public SetSluggishDoorRequest(string lockId, bool sluggishDoor)
        {
            this.lockId = lockId;
            this.sluggishDoor = sluggishDoor;
        }

        protected override async Task<SetSluggishDoorResponse> ProcessRequest()
        {
            // Stays false unless the server reports success, so an unknown lock id returns a
            // response with Success false.
            var reportSluggishDoorSuccess = false;

            var modifiedLock = await Core.DigitalKeyManager.Model.GetLockByObjectId(lockId);
            if (modifiedLock != null)
            {
                try
                {
                    var serverConnectionState = await Core.ConnectionStatus.GetConnectionStatus<Server.ServerConnection>(true);
                    if (serverConnectionState != SharedCore.Server.ServerConnectionState.Connected)
                    {
                        // Throwing here skips the report, but the finally block still runs and
                        // logs SuccessfullyReported as False before the exception leaves the
                        // method.
                        throw new SharedCoreException(SharedCoreErrorCode.NotConnectedToServer);
                    }

                    reportSluggishDoorSuccess = await Core.DigitalKeyManager.Server.SubmitLockReport(new Model.Reports.SluggishDoorLockReport
                    {
                        LockId = lockId,
                        SluggishDoor = sluggishDoor
                    }, new Model.Reports.LockReportClientCollection());

                    // The local lock changes only after the server accepts the report, so the
                    // stored flag does not run ahead of the server.
                    if (reportSluggishDoorSuccess)
                    {
                        modifiedLock.SluggishDoor = sluggishDoor;
                        await Core.DigitalKeyManager.Model.StoreLock(modifiedLock);
                    }
                }
                finally
                {
                    // Runs even when the connection check or the submission throws.
                    Core.Analytics.TrackEvent("SetSluggishDoor", new Dictionary<string, string>
                    {
                        { "SluggishDoor", sluggishDoor.ToString() },
                        { "SuccessfullyReported", reportSluggishDoorSuccess.ToString() }
                    });
                }
            }

            return new SetSluggishDoorResponse
            {
                Success = reportSluggishDoorSuccess
            };
        }
    }
}
