// Stands in for the firmware update service (SMP, McuMgr over BLE) of a simulated Gunhild lock.
using System;
using Android.Bluetooth;
using Java.Util;

namespace AndroidHost
{
    /// <summary>
    /// The lock's SMP service: closed until the lock is asked to open it.
    /// </summary>
    public sealed class SimulatedSmpServer
    {
        public const string ServiceUuid = "8d53dc1d-1db7-4cd3-868b-8a527460aa84";
        public const string CharacteristicUuid = "da2e7828-fbce-4e01-ae9e-261174997c48";

        private readonly SimulatedGunhildLock owner;
        private int[] version;

        public SimulatedSmpServer(SimulatedGunhildLock owner, int[] version)
        {
            this.owner = owner;
            this.version = version;
        }

        public void Open()
        {
        }

        public void Reset()
        {
        }

        public GattStatus Write(byte[] value)
        {
            return GattStatus.WriteNotPermitted;
        }
    }
}
