/*
 * Turns a Gunhild lock's USB on or off over Bluetooth. VerifyPreconditions refuses the request
 * unless special features are enabled, then runs the base checks. CreateLockSession validates the
 * transport and protocol and hands the requested state to a set-USB session. No events are
 * subscribed, so the response carries no data, and DestroyLockSession only clears the stored lock.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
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
    /// Represents a LockGunhildSetUsbStateRequest
    /// </summary>
    public sealed class LockGunhildSetUsbStateRequest : AbstractLockSingleSessionRequest<AbstractLockSessionResponse>
    {
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Fixed at construction; true asks for USB to be active and false for it to be inactive.
        /// </summary>
        private readonly bool usbState;
        private Lock currentLockDevice;

        /// <summary>
        /// Initializes an instance of <see cref="LockGunhildSetUsbStateRequest"/>
        /// </summary>
        /// <param name="lockId">The lock identifier</param>
        /// <param name="usbState">True if USB should be active - otherwise false</param>
        public LockGunhildSetUsbStateRequest(string lockId, bool usbState) : base(lockId)
        {
            DEBUG_TAG = LockId + " - LockGunhildSetUsbStateRequest";

            this.usbState = usbState;
        }

        /// <inheritdoc />
        protected override Task VerifyPreconditions()
        {
            // This check runs before the base preconditions, so with special features disabled the
            // request fails with BluetoothCommandNotSupported and the base checks never run.
            if (!Core.SpecialFeatures.SpecialFeaturesEnabled)
                throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothCommandNotSupported);

            return base.VerifyPreconditions();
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
            // Any protocol other than Gunhild is rejected before a transport is built.
            if (lockObject.Protocol != LockProtocolType.Gunhild)
                throw new DigitalKeyException(DigitalKeyErrorCode.DeviceDontSupportLockProtocol);

            // Stored only to be cleared again in DestroyLockSession; nothing else in this class
            // reads it.
            currentLockDevice = lockObject;

            var dfuSessionTransport = new DfuSessionTransport(Core.BluetoothManager, lockObject.SerialNumber,
                lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
            var deviceInformationTransport = new DeviceInformationSessionTransport(Core.BluetoothManager, lockObject.SerialNumber,
                lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);

            // The usbState captured at construction goes to the session, which is returned without
            // any event handler attached.
            var setUsbStateSession = new GunhildSetUsbStateSession(bleCentralSessionTransport,
                dfuSessionTransport, deviceInformationTransport, lockObject.ObjectId, usbState, Core.DigitalKeyManager.Authorization,
                Core.Settings, Core.Analytics, Core.DigitalKeyManager.Model, Core.BluetoothManager);

            return Task.FromResult<AbstractSession>(setUsbStateSession);
        }

        /// <summary>
        /// Overrides the <see cref="AbstractRequest{TResponse}.CreateResponse"/>>
        /// </summary>
        protected override Task<AbstractLockSessionResponse> CreateResponse()
        {
            // Builds a fresh response on each call, with nothing copied from the session.
            return Task.FromResult(new AbstractLockSessionResponse());
        }

        internal override Task DestroyLockSession(AbstractSession session)
        {
            currentLockDevice = null;
            return Task.CompletedTask;
        }
    }
}
