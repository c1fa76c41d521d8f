/*
 * Reads or writes the settings of a Gunhild lock, and the constructor used decides which. The
 * lock-id-only constructor fixes the operation to Get, while the one taking settings fixes it to
 * Set. CreateLockSession validates the transport and protocol and builds the shared transports. It
 * then creates either a read session, whose OnGunhildSettingsRead event fills this request's
 * fields, or a write session that carries the given settings. CreateResponse packs the settings
 * and the firmware and bootloader versions from those fields into a new response, and
 * DestroyLockSession clears the lock and removes the read handler.
 */
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Represents a LockGunhildSettingsRequest
    /// </summary>
    public sealed class LockGunhildSettingsRequest : AbstractLockSingleSessionRequest<LockGunhildSettingsResponse>
    {
        /// <summary>
        /// A enum for operation type
        /// </summary>
        public enum GunhildSettingsOperation
        {
            /// <summary>
            /// Type Get
            /// </summary>
            Get = 1,
            /// <summary>
            /// Type Set
            /// </summary>
            Set = 2
        }
        private readonly string DEBUG_TAG;
        /// <summary>
        /// Fixed by the chosen constructor; it selects the branch in CreateLockSession.
        /// </summary>
        private readonly GunhildSettingsOperation settingsOperation;
        private Lock currentLockDevice;
        /// <summary>
        /// For Set it holds the settings to write; for Get the read handler overwrites it.
        /// CreateResponse returns whichever value it holds at that moment.
        /// </summary>
        private GunhildLockSettings gunhildSettings;
        /// <summary>
        /// Filled only by the read handler, so it stays null for a Set request or a read that never
        /// reported.
        /// </summary>
        private SoftwareVersion firmwareVersion;
        private SoftwareVersion bootloadVersion;
        /// <summary>
        /// Starts empty and is replaced by the hardware revision from the read event.
        /// </summary>
        private string hardwareVersion = string.Empty;

        /// <summary>
        /// Initializes an instance of <see cref="LockGunhildSettingsRequest"/>
        /// </summary>
        /// <param name="lockId">The lock identifier</param>
        public LockGunhildSettingsRequest(string lockId) : base(lockId)
        {
            DEBUG_TAG = LockId + " - LockGunhildSettingsRequest";

            // Without settings the only possible operation is Get.
            settingsOperation = GunhildSettingsOperation.Get;
        }

        /// <summary>
        /// Initializes an instance of <see cref="LockGunhildSettingsRequest"/>
        /// </summary>
        /// <param name="lockId">The lock identifier</param>
        /// <param name="gunhildSettings">The gunhild settings</param>
        public LockGunhildSettingsRequest(string lockId, GunhildLockSettings gunhildSettings) : base(lockId)
        {
            DEBUG_TAG = LockId + " - LockGunhildSettingsRequest";

            settingsOperation = GunhildSettingsOperation.Set;
            // Stored as given; a null value is caught only later, in CreateLockSession.
            this.gunhildSettings = gunhildSettings;
        }

        internal override void CreateSessionFailedReport(System.Exception exception)
        {
            var digitalKeyException = exception as DigitalKeyException;

            Logger.Debug(DEBUG_TAG, "Adding comm-fail report for submission to backend 'later'");

            // A non-DigitalKeyException or a null exception gives ErrorCode 0xFF and
            // MinorErrorCode 0; a DigitalKeyException keeps its own codes.
            OnCreateLockReport(new Model.Reports.CommunicationFailedLockReport
            {
                ErrorCode = digitalKeyException?.ErrorCode ?? 0xFF,
                MinorErrorCode = digitalKeyException?.MinorErrorCode ?? 0
            });
        }

        internal override Task<AbstractSession> CreateLockSession(AbstractTransport transport, Lock lockObject)
        {
            // Verify parameters
            if (!(transport is BleCentralSessionTransport bleCentralSessionTransport))
                throw new DigitalKeyException(DigitalKeyErrorCode.IncompatibleLockTransport);
            // Any protocol other than Gunhild is rejected before the transports are built.
            if (lockObject.Protocol != LockProtocolType.Gunhild)
                throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportLockProtocol);

            currentLockDevice = lockObject;

            // Both transports are built before the branch because both session types take them.
            var dfuSessionTransport = new DfuSessionTransport(Core.BluetoothManager, lockObject.SerialNumber,
                lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
            var deviceInformationTransport = new DeviceInformationSessionTransport(Core.BluetoothManager, lockObject.SerialNumber,
                lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);

            // The enum name goes into the log text, for example "Preparing to Get
            // Gunhild-settings...".
            Logger.Info(DEBUG_TAG, $"Preparing to {settingsOperation} Gunhild-settings...");
            switch (settingsOperation)
            {
                case GunhildSettingsOperation.Get:
                    var readGunhildSettingsSession = new ReadGunhildSettingsSession(bleCentralSessionTransport,
                        dfuSessionTransport, deviceInformationTransport, lockObject.ObjectId,
                        Core.DigitalKeyManager.Authorization, Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager);
                    // Only the read session gets a handler; it is what fills the fields that
                    // CreateResponse later reads.
                    readGunhildSettingsSession.OnGunhildSettingsRead += GunhildSettingsSession_OnGunhildSettingsRead;
                    return Task.FromResult<AbstractSession>(readGunhildSettingsSession);
                case GunhildSettingsOperation.Set:
                    // The null check happens here rather than in the constructor, so a Set request
                    // with null settings fails only at session creation, after the transports
                    // exist.
                    if (gunhildSettings == null)
                        throw new SharedCoreException(SharedCoreErrorCode.NumberSettingsObjectWasNull);

                    // No handler is attached to the write session, so after a write the response
                    // carries the settings that were passed in and null versions.
                    var writeGunhildSettingSession = new WriteGunhildSettingsSession(gunhildSettings,
                        bleCentralSessionTransport, dfuSessionTransport, deviceInformationTransport,
                        lockObject.ObjectId, Core.DigitalKeyManager.Authorization, Core.Settings,
                        Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager);
                    return Task.FromResult<AbstractSession>(writeGunhildSettingSession);
                default:
                    // Guards against values other than Get and Set, which are the only two the
                    // constructors assign.
                    throw new SharedCoreException(SharedCoreErrorCode.UnknownSettingsOperation);
            }
        }

        private void GunhildSettingsSession_OnGunhildSettingsRead(object sender,
            ReadGunhildSettingsEventArgs e)
        {
            // Replaces the request's fields with the values from the event, so a Get response
            // reflects the last read reported.
            gunhildSettings = e.Settings;
            firmwareVersion = e.FirmwareVersion;
            bootloadVersion = e.BootloaderVersion;
            hardwareVersion = e.HardwareRevision;
        }

        /// <summary>
        /// Overrides the <see cref="AbstractRequest{TResponse}.CreateResponse"/>>
        /// </summary>
        protected override Task<LockGunhildSettingsResponse> CreateResponse()
        {
            // Builds a new response on each call from the field values current at that moment.
            return Task.FromResult(new LockGunhildSettingsResponse
            {
                Settings = gunhildSettings,
                FirmwareVersion = firmwareVersion,
                BootloaderVersion = bootloadVersion
            });
        }

        internal override Task DestroyLockSession(AbstractSession session)
        {
            currentLockDevice = null;

            // Only the read session had a handler attached, so a write session passes through
            // unchanged.
            if (session is ReadGunhildSettingsSession readGunhildSettingsSession)
            {
                readGunhildSettingsSession.OnGunhildSettingsRead -= GunhildSettingsSession_OnGunhildSettingsRead;
            }

            return Task.CompletedTask;
        }
    }
}
