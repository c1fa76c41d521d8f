/*
 * Builds the RFCOMM client, RFCOMM server and BLE peripheral transports used by sessions. The
 * constructor creates one instance of each kind, and the factory keeps them for its whole
 * lifetime. Every Get call writes the caller's settings onto that same instance and returns it.
 * Two calls for the same kind therefore return one object, which holds the later call's settings.
 * The Get methods only configure; connecting happens later, in the transport's own setup.
 */
using DalviDex.Bluetooth.Legacy.Android.Transports.BlePeripheral;
using DalviDex.Bluetooth.Legacy.Android.Transports.Rfcomm;
using DalviDex.Bluetooth.Legacy.Sessions.Transports;
using DalviDex.Bluetooth.Transport;
using SharedCore.Helpers;

namespace DalviDex.Bluetooth.Legacy.Android.Transports
{
    public class NativeTransportFactory : ISessionTransportFactory
    {
        private readonly AbstractNativeBlePeripheralTransport blePeripheralTransport;
        private readonly NativeRfcommClientTransport rfcommClientTransport;
        private readonly NativeRfcommServerTransport rfcommServerTransport;

        public NativeTransportFactory()
        {
            // The peripheral field is typed as the abstract class, but the object assigned here is
            // always the API 21 implementation.
            blePeripheralTransport = new NativeApi21BlePeripheralTransport();
            rfcommClientTransport = new NativeRfcommClientTransport();
            rfcommServerTransport = new NativeRfcommServerTransport();
        }

        /// <summary>
        /// Gets the transport.
        /// </summary>
        /// <returns>The transport.</returns>
        /// <param name="serviceUuid">Service UUID.</param>
        /// <param name="remoteMacAddress">Remote mac address.</param>
        /// <param name="autoFindServer">If set to <c>true</c> auto find server.</param>
        /// <param name="waitForDisconnect">If set to <c>true</c> wait for disconnect.</param>
        public AbstractTransport GetRfcommClientTransport(string serviceUuid, string remoteMacAddress = null,
            bool autoFindServer = true, bool waitForDisconnect = true)
        {
            // UUID.FromString throws on a string that is not a valid UUID, and it does so before
            // any field of the shared instance is changed.
            rfcommClientTransport.ServiceUUID = Java.Util.UUID.FromString(serviceUuid);
            rfcommClientTransport.RemoteDeviceAddress = remoteMacAddress.GetValue();
            rfcommClientTransport.AutoFindServer = autoFindServer;
            rfcommClientTransport.WaitForDisconnect = waitForDisconnect;
            // This clears a cancel left from an earlier use of the shared instance. The connection
            // loops stop as soon as IsCancelled is true, so the flag must be reset first.
            rfcommClientTransport.IsCancelled = false;

            return rfcommClientTransport;
        }

        public AbstractTransport GetRfcommServerTransport(string serviceUuid, bool waitForDisconnect = true)
        {
            rfcommServerTransport.ServiceUUID = Java.Util.UUID.FromString(serviceUuid);
            rfcommServerTransport.WaitForDisconnect = waitForDisconnect;
            // The same reset as the client transport: this instance may have been cancelled during
            // a previous session.
            rfcommServerTransport.IsCancelled = false;
            return rfcommServerTransport;
        }

        public AbstractTransport GetBlePeripheralTransport(string serviceUuid, string protocolCharateristicUuid,
            byte[] manufacturerData = null, int manufacturerId = 0)
        {
            blePeripheralTransport.ServiceUUID = Java.Util.UUID.FromString(serviceUuid);
            // A null, empty or whitespace characteristic UUID is stored as null instead of being
            // parsed.
            blePeripheralTransport.ProtocolCharacteristicUUID =
                !string.IsNullOrWhiteSpace(protocolCharateristicUuid)
                    ? Java.Util.UUID.FromString(protocolCharateristicUuid)
                    : null;
            // Null manufacturer data becomes an empty array, so the transport never receives null
            // here.
            blePeripheralTransport.ManufacturerData = manufacturerData ?? new byte[] { };
            blePeripheralTransport.ManufacturerId = manufacturerId;
            return blePeripheralTransport;
        }
    }
}
