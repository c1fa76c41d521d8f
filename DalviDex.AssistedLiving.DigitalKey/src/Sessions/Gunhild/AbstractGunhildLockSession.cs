/*
 * Sets up a lock session that talks over three channels. A GunhildLockCommunicator runs on the BLE
 * central transport, an SmpCommunicator on the DFU transport and a DeviceInformationCommunicator
 * on the device information transport. All three are built once in the constructor and handed to
 * the base session, and the typed properties fetch them back by type through GetCommunicator.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.NordicSemiconductor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;
using SharedCore.Analytics;
using SharedCore.Settings;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    abstract class AbstractGunhildLockSession : AbstractLockCommunicatorSession
    {
        protected AbstractGunhildLockSession(BleCentralSessionTransport transport, DfuSessionTransport dfuTransport,
            DeviceInformationSessionTransport deviceInformationTransport,
            string lockId, ISettingsManager settings, IAnalytics analytics, ModelManager model,
            IBluetoothManager bluetoothManager) :
            base(lockId, settings, analytics, model, bluetoothManager, new ICommunicator<IProtocol>[] {
                new GunhildLockCommunicator(transport),
                new SmpCommunicator(dfuTransport),
                new DeviceInformationCommunicator(deviceInformationTransport)
            })
        {
        }

        internal GunhildLockCommunicator GunhildCommunicator
        {
            get
            {
                // Each read asks the base again, and nothing is cached here.
                return GetCommunicator<GunhildLockCommunicator>();
            }
        }

        internal SmpCommunicator SmpCommunicator
        {
            get
            {
                return GetCommunicator<SmpCommunicator>();
            }
        }

        internal DeviceInformationCommunicator DeviceInformationCommunicator
        {
            get
            {
                return GetCommunicator<DeviceInformationCommunicator>();
            }
        }

        /// <summary>
        /// Passes the chosen behaviour straight to the base and adds no steps of its own. The
        /// default is Gracefully.
        /// </summary>
        protected override Task<bool> Cleanup(SessionCleanupBehaviour behavior = SessionCleanupBehaviour.Gracefully)
        {
            return base.Cleanup(behavior);
        }
    }
}
