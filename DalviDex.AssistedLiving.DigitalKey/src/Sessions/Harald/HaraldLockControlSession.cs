/*
 * Performs one lock control action (lock, unlock, arrive or leave) on a Harald lock once the base
 * class has authenticated. The authenticated hook sets the lock's time, reads the firmware version
 * and key file header, installs a newer key file when needed and reports the installed version. It
 * then carries out the action and records a matching report. For firmware major 2 and above it
 * also reads EE data and parameters, uploads reports, may rewrite the parameters and stores a
 * changed firmware version on the lock object. The collected battery and firmware values are
 * delivered at the end through LockInformationExtracted.
 */
using SharedCore.Helpers;
using DalviDex.Bluetooth.Transport;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Server;
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using System.Security.Cryptography;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using SharedCore.Settings;
using SharedCore.Analytics;
using SharedCore.Server;
using SharedCore.Model;
using SharedCore.Exceptions;
using DalviDex.Bluetooth.Interfaces;
using Resources = SharedResources.Resources;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    internal class HaraldLockControlSession : AbstractAuthenticatedHaraldLockSession
    {
        /// <summary>
        /// Raised once, at the end of ExecuteAuthenticatedSession, with the battery and firmware
        /// values gathered there.
        /// </summary>
        internal EventHandler<LockInformationEventArgs> LockInformationExtracted;

        private readonly string DEBUG_TAG;
        /// <summary>
        /// Chooses the action taken after the key file step; values outside the four handled cases
        /// throw.
        /// </summary>
        private readonly HaraldLockControlType lockControlType;

        internal HaraldLockControlSession(AbstractTransport transport, string lockId, HaraldLockControlType lockControlType, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, ServerConnection server, IConnectionStatusManager connectionStatus, IBluetoothManager bluetoothManager) : base(transport, lockId, authorization, settings, analytics, model, server, connectionStatus, bluetoothManager)
        {
            DEBUG_TAG = $"{lockId} - HaraldLockControlSession";
            Logger.Debug(DEBUG_TAG, "Created!");

            this.lockControlType = lockControlType;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LockInformationExtracted = null;
            }


            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs after Logout, and only when SkipLogout is false; it only updates the status text.
        /// </summary>
        protected override Task ExecutePostAuthenticatedSession()
        {
            var updatingLogsStatus = Resources.SharedResource.UpdatingLogs;
            UpdateSessionStatus(updatingLogsStatus);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Lock control needs no work before login.
        /// </summary>
        protected override Task ExecutePreAuthenticatedSession()
        {
            return Task.CompletedTask;
        }

        protected override async Task ExecuteAuthenticatedSession()
        {
            var lockInformation = new LockInformationEventArgs();

            await Communicator.SetTime();

            // Byte 0 is the major and byte 1 the minor version; the same array goes to
            // GetKeyFileForLock, where it decides the default key file format.
            var lockFirmwareVersion = await Communicator.GetSoftwareVersion();
            Logger.Info(DEBUG_TAG, $"SW ver: {lockFirmwareVersion[0]}.{lockFirmwareVersion[1]}");
            int majorSWVersion = lockFirmwareVersion[0];
            int minorSWVersion = lockFirmwareVersion[1];

            // was the lock keyfile updated
            var DidUpdateKeyFile = false;

            var lockInUse = await GetLockObject();

            var lockKeyFileHeader = await Communicator.ReadKeyFileHeader();
            // The lock counts as holding a zero list when ByteHelper.ByteArrayToInt with argument
            // 6 returns 0 for the header; this flag both forces a download and allows a default
            // key file.
            var zeroListInLock = SharedCore.Helpers.ByteHelper.ByteArrayToInt(lockKeyFileHeader, 6) == 0;

            if (zeroListInLock)
            {
                Logger.Info(DEBUG_TAG, "Lock has a ZeroList");
                analyticsManager.TrackEvent("ZeroList Lock detected", new System.Collections.Generic.Dictionary<string, string> {
                       { "SoftwareVersion", lockInUse.SoftwareVersion.ToString() }
                });
            }


            // read keyfile from server
            var KeyFileForLock = await GetKeyFileForLock(RenritoObjectId, passthruIsUsed, zeroListInLock, lockFirmwareVersion);

            // Assigned on both branches: the new file's version after an install, otherwise the
            // version the lock reports.
            int installKeyFileVersion;

            // check keyfile required and check if its should be updated
            if (KeyFileForLock != null && await Communicator.ShouldUpdateKeyFileInLock(KeyFileForLock.Version, lockKeyFileHeader, passthruIsUsed))
            {
                // update lock with key

                var KeyFileforLockBytes = Convert.FromBase64String(KeyFileForLock.Content);

                UpdateSessionStatus(Resources.SharedResource.TextUpdatingAccessListInLock);

                // The content is sent and committed as two separate steps, and the cached copy is
                // removed only after the commit returns, so a failed send or commit leaves it in
                // storage.
                await Communicator.SendKeyfile(KeyFileforLockBytes);

                await Communicator.CommitKeyfile();

                // clean up: the keyfile was send to the lock, so remove it from storage
                await modelManager.RemoveKeyFileByObjectId(RenritoObjectId);

                DidUpdateKeyFile = true;
                installKeyFileVersion = KeyFileForLock.Version;
            }
            else
            {
                // no keyfile was required since it was deemed to be equal or lower. Report on current version
                installKeyFileVersion = await Communicator.GetKeyFileVersion();
            }


            // One version report is produced per session whether or not the lock was updated;
            // DidUpdateLock tells the two cases apart.
            CreateLockReport(new KeyFileVersionLockReport
            {
                LockId = RenritoObjectId,
                InstalledVersion = installKeyFileVersion,
                DidUpdateLock = DidUpdateKeyFile
            });


            // Arrive and Leave send no command to the lock; they only create a report.
            switch (lockControlType)
            {
                case HaraldLockControlType.Lock:

                    UpdateSessionStatus(Resources.SharedResource.Locking);

                    await Communicator.Lock();

                    CreateLockReport(new LockedLockReport());

                    break;

                case HaraldLockControlType.Unlock:

                    UpdateSessionStatus(Resources.SharedResource.Unlocking);

                    await Communicator.Unlock();

                    CreateLockReport(new UnlockedLockReport());

                    break;

                case HaraldLockControlType.Arrive:

                    UpdateSessionStatus(Resources.SharedResource.Registrating);

                    CreateLockReport(new ArrivedLockReport());

                    break;

                case HaraldLockControlType.Leave:
                    UpdateSessionStatus(Resources.SharedResource.Registrating);

                    CreateLockReport(new WentLockReport());
                    break;

                default:
                    // this should never happen
                    throw new SharedCoreException(SharedCoreErrorCode.Unknown, $"Invalid lock control type: {lockControlType.ToString()}");
            }

            // from major firmware version 2 and above we should send some lock data to the backend
            if (majorSWVersion >= 2)
            {
                // The EE data is read once and reused for the counters, lock data, battery values
                // and firmware version below.
                var eeData = await Communicator.ReadEEdata();

                var counters = HaraldBlobHelpers.GetCounters(eeData);

                var lockData = HaraldBlobHelpers.GetLockData(eeData);

                // The parameter bytes read here are the ones reported below, even when new
                // parameters are written in between.
                var parameterData = await Communicator.ReadParameters();
                // from fw 2.30, we should also report down the passthru seeds

                if (minorSWVersion >= 30)
                {
                    // The minor check ignores the major within this block: 2.30 and 3.30 upload
                    // seeds, while 3.10 does not.
                    var seeds = await Communicator.GetPassthruSeedsFromLock();

                    Logger.Debug(DEBUG_TAG, "Creating Seeds report");

                    CreateLockReport(new UploadSeedsLockReport{

                        Seeds = Convert.ToBase64String(seeds)
                    });
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, "Skipping Seeds report, firmware to old. FW < x.30");
                }


                // update parameters if we have a new parameter file

                ParameterFile parameterFile = await modelManager.GetParameterFile("harald");

                // Parameters are rewritten only when a stored "harald" parameter file exists and
                // ShouldUpdateParameters agrees; CreateParameterArea builds the new area from the
                // current bytes and that file.
                if (parameterFile != null && HaraldBlobHelpers.ShouldUpdateParameters(parameterData, parameterFile))
                {
                    var newParameterData = HaraldBlobHelpers.CreateParameterArea(parameterData, parameterFile);

                    await Communicator.WriteParameters(newParameterData);
                }

                Logger.Debug(DEBUG_TAG, "Creating parameters report");

                CreateLockReport(new UploadParametersLockReport {

                    ParameterData = Convert.ToBase64String(parameterData)
                });


                Logger.Debug(DEBUG_TAG, "Creating counters report");

                CreateLockReport(new UploadCountersLockReport {
                
                    CountersData = Convert.ToBase64String(counters)
                });

                Logger.Debug(DEBUG_TAG, "Creating lockData report");

                CreateLockReport(new UploadLockDataLockReport {
                
                    LockData = Convert.ToBase64String(lockData)
                });


                // reporting battery-status (only on lock/unlock ctrl!

                lockInformation.BatteryValueBefore = Convert.ToInt32(eeData[HaraldEEDataPositions.BattBefore]);
                // Battery values go into the event arguments for every control type, but the
                // battery report below is created only for Lock and Unlock.
                lockInformation.BatteryValueAfter = Convert.ToInt32(eeData[HaraldEEDataPositions.BattAfter]);

                Logger.Info(DEBUG_TAG, $"Lock reporting battery value, Before: {lockInformation.BatteryValueBefore} After: {lockInformation.BatteryValueAfter}");

                if (lockControlType == HaraldLockControlType.Lock || lockControlType == HaraldLockControlType.Unlock)
                {
                    CreateLockReport(new BatteryStatusLockReport
                    {
                        ValueBefore = lockInformation.BatteryValueBefore,
                        ValueAfter = lockInformation.BatteryValueAfter
                    });
                }



                // Read the firmware version from the lock

                SoftwareVersion version = HaraldBlobHelpers.ExtractLockVersionFromEEData(eeData);

                lockInformation.FirmwareVersion = version;

                // The lock object is fetched again for the comparison. When the EE-data version
                // differs, a report is created, a clone of the version is assigned to the lock
                // object, and the lock is persisted with StoreLock.
                var lck = await GetLockObject();
                Logger.Info(DEBUG_TAG, "Extracted lock FW version; " + version?.ToString());
                if (lck != null && !version.Equals(lck.SoftwareVersion))
                {
                    // Report firmware version change to backend
                    Logger.Info(DEBUG_TAG, $"FW version diff detected (lock object claim: {lck.SoftwareVersion}). Update lockObject and creating Report for Backend.");
                    CreateLockReport(new SoftwareVersionLockReport()
                    {
                        SoftwareVersionMajor = version.Major,
                        SoftwareVersionMinor = version.Minor,
                        SoftwareVersionRevision = version.Revision
                    });

                    //Update lock object in memory
                    lck.SoftwareVersion = (SoftwareVersion)version.Clone();
                    //Update lock object in persistance
                    await modelManager.StoreLock(lck);
                }
            }

            // Listeners get the event after all reports are created; below firmware major 2 the
            // arguments are left as constructed, without battery or firmware values.
            LockInformationExtracted?.Invoke(this, lockInformation);
        }
    }
}
