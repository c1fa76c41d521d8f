/*
 * Brings the locally stored locks in one battery status into line with the server's list of locks
 * in that status. It runs only when the server connection is confirmed as connected. It fetches
 * the current organization's locks in that status from the server and compares their IDs with the
 * locally stored locks in the same status. Locks missing from the server list go back to Normal,
 * and newly listed locks take the server's status and critical-since time. An empty response is
 * returned in every case.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Server;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class UpdateLockBatteryStatusRequest : AbstractInitializedRequest<UpdateLockBatteryStatusResponse, IDigitalKeySupportedCore>
    {
        private const string DEBUG_TAG = nameof(UpdateLockBatteryStatusRequest);

        /// <summary>
        /// Both the server query and the local query filter on this status, so the comparison only
        /// covers locks in this one status.
        /// </summary>
        public BatteryStatus BatteryStatusToCheckFor { get; set; }

        protected override async Task<UpdateLockBatteryStatusResponse> ProcessRequest()
        {
            ServerConnectionState serverConnectionState = await Core.ConnectionStatus.GetConnectionStatus<Server.ServerConnection>(true);
            if (serverConnectionState != ServerConnectionState.Connected)
            {
                Logger.Info(DEBUG_TAG, "No server connection unable to update Lock battery status");
                return new UpdateLockBatteryStatusResponse();
            }

            var timetaken = Stopwatch.StartNew();

            Logger.Info(DEBUG_TAG, $"Starting to update locks with {BatteryStatusToCheckFor} batteystatus");

            JsonLocksBatteryStatusResponse jsonLocksBatteryStatus = await Core.DigitalKeyManager.Server.GetLocksWithBatteryStatus(new() { Core.AssistedLivingManager.Authorization.CurrentOrganizationId }, BatteryStatusToCheckFor);
            
            // A null server result leaves every local lock unchanged, but the completion time is
            // still logged.
            if (jsonLocksBatteryStatus != null)
            {
                Logger.Info(DEBUG_TAG, $"Found {jsonLocksBatteryStatus.Locks.Count} with {BatteryStatusToCheckFor} battery status.");
                var locks = await Core.DigitalKeyManager.Model.GetLocksWithBatteryStatus(BatteryStatusToCheckFor);

                var locksId = locks.Select(x => x.ObjectId);
                var jsonLocksIds = jsonLocksBatteryStatus.Locks.Select(x => x.Id);

                // Set differences on IDs: local {1,2} and server {2,3} give removed {1} and added
                // {3}, while lock 2 is left untouched. These are deferred queries, so each Count,
                // Any and Contains evaluates them again.
                var removed = locksId.Except(jsonLocksIds);
                var added = jsonLocksIds.Except(locksId);
                
                Logger.Info(DEBUG_TAG, $"{removed.Count()} locks no longer have {BatteryStatusToCheckFor} batterystatus");
                Logger.Info(DEBUG_TAG, $"{added.Count()} locks now has {BatteryStatusToCheckFor} batterystatus");

                // The delay is read once and passed to every update below.
                TimeSpan denyDelay = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay);
                
                if (removed.Any())
                {
                    // These locks come from the local list, so the model object itself is updated,
                    // with a null critical-since time.
                    foreach (var l in locks.FindAll(x => removed.Contains(x.ObjectId)))
                    {
                        //set batterystatus to normal
                        await Core.DigitalKeyManager.Model.UpdateLockBatteryStatus(l, BatteryStatus.Normal, null, denyDelay);
                    }
                }

                if (added.Any())
                {
                    foreach (var l in jsonLocksBatteryStatus.Locks.FindAll(x => added.Contains(x.Id)))
                    {
                        // The update is keyed by the server ID, because added locks have no
                        // matching local object. The server's numeric status is cast to the enum.
                        await Core.DigitalKeyManager.Model.UpdateLockBatteryStatus(l.Id, (BatteryStatus)l.BatteryStatus, l.BatteryCriticalSince, denyDelay);
                    }
                }
            }

            timetaken.Stop();

            Logger.Info(DEBUG_TAG, $"Batterystatus updated complete. Time taken: {timetaken.ElapsedMilliseconds} ms");
            return new UpdateLockBatteryStatusResponse();
        }
    }
}
