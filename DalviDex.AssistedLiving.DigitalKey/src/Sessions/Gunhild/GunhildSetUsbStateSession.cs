/*
 * Sends one authenticated command that sets the lock's USB interface state to the boolean passed
 * to the constructor. ExecuteAuthenticatedSession is not async and returns the communicator's task
 * directly, so the session runner sees that task's completion or fault when it awaits it.
 */
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using SharedCore.Analytics;
using DalviDex.AssistedLiving.DigitalKey.Authorization;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    internal class GunhildSetUsbStateSession : AbstractAuthenticatedGunhildLockSession
    {
        private readonly string DEBUG_TAG;
        private readonly bool usbState;
        private const int maxRecordsEachGet = 59;

        internal GunhildSetUsbStateSession(
            BleCentralSessionTransport transport,
            DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId,
            bool usbState,
            IDigitalKeyAuthorization authorization,
            ISettingsManager settings,
            IAnalytics analytics,
            ModelManager model,
            DalviDex.Bluetooth.Interfaces.IBluetoothManager bluetoothManager)
            : base(transport, dfuTransport, deviceInformationTransport, lockId, authorization, settings, analytics, model, bluetoothManager)
        {
            this.usbState = usbState;
            this.DEBUG_TAG = lockId + " - GunhildSetUsbStateSession";
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override Task ExecuteAuthenticatedSession()
        {
            Logger.Debug(DEBUG_TAG, "Executing authenticated session");

            return this.GunhildCommunicator.SetUsbInterfaceState(this.usbState);
        }
    }
}
