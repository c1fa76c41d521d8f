/*
 * Registers a battery replacement for a lock. It loads the lock and resets its stored battery
 * status to Normal, using the configured critical-battery communication delay. It then starts a
 * lock report request for the given client without awaiting it and records an analytics event. It
 * returns an empty response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Request;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Settings.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class BatteryChangeRequest: AbstractLoggedInRequest<BatteryChangeResponse, IDigitalKeySupportedCore>
    {
        private const string DEBUG_TAG = "BatteryChangeRequest";
        public string LockId { get; set; } = string.Empty;
        public string LocationId { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;

        protected override async Task<BatteryChangeResponse> ProcessRequest()
        {
            Logger.Debug(DEBUG_TAG, $"Battery change requested; ");

            // An unknown LockId stops the request with an Unknown error before any state is
            // changed.
            Lock lockObject = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);
            if (lockObject == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.Unknown, "Missing required objects");
            }
            // The setting is read as a TimeSpan and passed to the model update together with the
            // Normal status.
            var deniedCommunicationDelay = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay);

            await Core.DigitalKeyManager.Model.UpdateLockBatteryStatus(lockObject.ObjectId, BatteryStatus.Normal, null, deniedCommunicationDelay);

            LockReport lockReport = new BatteryChangeLockReport
            {
                LockId = LockId,
                LocationId = LocationId
            };

            // The report request reuses this request's Token and executing core, so it runs as the
            // same logged-in caller. ClientId is sent as a single-element recipient array.
            var createReportRequest = new CreateLockReportRequest(lockReport, new[] { ClientId })
            {
                Token = Token
            };
            createReportRequest.SetExecutingCore(Core);
            // The task from Process is handed to ForgetOrThrow rather than awaited, so the
            // response does not wait for the report to be created.
            createReportRequest.Process().ForgetOrThrow();

            // All values come from the lock object loaded at the start of the request.
            Core.Analytics.TrackEvent("RegisterBatteryChange", new Dictionary<string, string> {
                {"LockSerialNumber", lockObject.SerialNumber},
                {"FirmwareVersion", lockObject.SoftwareVersion.ToString()},
                {"HardwareVersion", lockObject.HardwareVersion},
                {"LockProtocol", lockObject.Protocol.ToString()},
                {"LastKnownBatteryStatus", lockObject.LastKnownBatteryStatus.ToString()},

            }); ;

            return new BatteryChangeResponse();
        }
    }
}
