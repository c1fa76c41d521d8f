/*
 * Reads the device information of a lock that uses the Gunhild protocol over a BLE central
 * transport. CreateLockSession checks the transport and protocol and builds two extra transports
 * for the same lock. It then creates a read session and subscribes to its DeviceInformationFound
 * event. The handler copies the reported fields into one response object kept for the life of the
 * request, and CreateResponse hands that object back. DestroyLockSession clears the stored lock
 * and removes the handler, and a failed session creation becomes a communication-failed lock
 * report.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// Represents a LockGunhildReadDeviceInformationRequest
    /// </summary>
    public sealed class LockGunhildReadDeviceInformationRequest : AbstractLockSingleSessionRequest<LockGunhildReadDeviceInformationResponse>
    {
        /// <summary>
        /// Prefix for log lines, built once from the lock id; for example, lock id "L7" gives "L7 -
        /// LockGunhildReadDeviceInformationRequest".
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Single response instance created with the request; the event handler writes into it and
        /// CreateResponse returns this same object, so any field the session never reports keeps
        /// its default value.
        /// </summary>
        private readonly LockGunhildReadDeviceInformationResponse lockGunhildReadDeviceInformationResponse =
            new LockGunhildReadDeviceInformationResponse();

        /// <summary>
        /// Lock the current session was built for; it is set in CreateLockSession and cleared in
        /// DestroyLockSession.
        /// </summary>
        private Lock currentLockDevice;

        /// <summary>
        /// Initializes an instance of <see cref="LockGunhildReadDeviceInformationRequest"/>
        /// </summary>
        /// <param name="lockId">The lock identifier</param>
        public LockGunhildReadDeviceInformationRequest(string lockId) : base(lockId)
        {
            DEBUG_TAG = LockId + " - LockGunhildReadDeviceInformationRequest";
        }

        internal override void CreateSessionFailedReport(Exception exception)
        {
            // The cast yields null for any other exception type, and also when the exception
            // itself is null.
            var digitalKeyException = exception as DigitalKeyException;

            Logger.Debug(DEBUG_TAG, "Adding comm-fail report for submission to backend 'later'");

            // Without a DigitalKeyException there are no codes to carry, so the report falls back
            // to ErrorCode 0xFF and MinorErrorCode 0; a DigitalKeyException passes its own two
            // codes through.
            OnCreateLockReport(new CommunicationFailedLockReport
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
            // Only Gunhild locks are accepted, and any other protocol is rejected before a
            // transport is built.
            if (lockObject.Protocol != LockProtocolType.Gunhild)
                throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportLockProtocol);

            currentLockDevice = lockObject;

            // Both extra transports address the same lock through the shared Bluetooth manager by
            // serial number, device address and discovered identifier, and go to the session next
            // to the BLE central transport.
            var dfuSessionTransport = new DfuSessionTransport(Core.BluetoothManager, currentLockDevice.SerialNumber,
                currentLockDevice.DeviceAddress, currentLockDevice.DiscoveredIdentifier);
            var deviceInformationTransport = new DeviceInformationSessionTransport(Core.BluetoothManager, currentLockDevice.SerialNumber,
                currentLockDevice.DeviceAddress, currentLockDevice.DiscoveredIdentifier);

            var readDeviceInformationSession =
                new GunhildReadDeviceInformationSession(bleCentralSessionTransport, dfuSessionTransport, deviceInformationTransport,
                    currentLockDevice.ObjectId, Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager);
            // This subscription is the only route by which the read values reach the response;
            // DestroyLockSession removes it again.
            readDeviceInformationSession.DeviceInformationFound += GunhildReadDeviceInformationSession_DeviceInformationFound;

            // The session is built synchronously, so an already completed task is returned.
            return Task.FromResult<AbstractSession>(readDeviceInformationSession);
        }

        /// <summary>
        /// Overrides the <see cref="AbstractRequest{TResponse}.CreateResponse"/>>
        /// </summary>
        protected override Task<LockGunhildReadDeviceInformationResponse> CreateResponse()
        {
            return Task.FromResult(lockGunhildReadDeviceInformationResponse);
        }

        private void GunhildReadDeviceInformationSession_DeviceInformationFound(object sender,
            GunhildDeviceInformationEventArgs e)
        {
            // Copies each field of the event args onto the shared response; if the event fires
            // more than once, the last values win.
            lockGunhildReadDeviceInformationResponse.VendorId = e.VendorId;
            lockGunhildReadDeviceInformationResponse.VendorIdSource = e.VendorIdSource;
            lockGunhildReadDeviceInformationResponse.ProductId = e.ProductId;
            lockGunhildReadDeviceInformationResponse.ProductVersion = e.ProductVersion;
            lockGunhildReadDeviceInformationResponse.ProtocolVersion = e.ProtocolVersion;
            lockGunhildReadDeviceInformationResponse.ProtocolType = e.ProtocolType;
            lockGunhildReadDeviceInformationResponse.ManufacturerName = e.ManufacturerName;
            lockGunhildReadDeviceInformationResponse.ModelNumber = e.ModelNumber;
            lockGunhildReadDeviceInformationResponse.SerialNumber = e.SerialNumber;
            lockGunhildReadDeviceInformationResponse.FirmwareRevision = e.FirmwareRevision;
            lockGunhildReadDeviceInformationResponse.SoftwareRevision = e.SoftwareRevision;
            lockGunhildReadDeviceInformationResponse.HardwareRevision = e.HardwareRevision;
        }

        internal override Task DestroyLockSession(AbstractSession session)
        {
            currentLockDevice = null;

            // Any AbstractSession may arrive here, so the type check guards the unsubscribe and
            // leaves other session types untouched.
            if (session is GunhildReadDeviceInformationSession readDeviceInformationSession)
            {
                readDeviceInformationSession.DeviceInformationFound -=
                    GunhildReadDeviceInformationSession_DeviceInformationFound;
            }
            return Task.CompletedTask;
        }
    }
}
