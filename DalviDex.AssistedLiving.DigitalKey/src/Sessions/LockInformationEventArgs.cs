/*
 * Event data for lock readings taken during a session: battery and battery-resistor values before
 * and after, a possible depassivation flag, and the firmware version, which starts as a new
 * SoftwareVersion.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal class LockInformationEventArgs
        : EventArgs
    {
        public bool IsLockPossiblyDepassivated { get; set; }
        public int BatteryValueBefore { get; set; }
        public int BatteryValueAfter { get; set; }
        public int BatteryResistorValueBefore { get; set; }
        public int? BatteryResistorValueAfter { get; set; } = 0;
        public SoftwareVersion FirmwareVersion { get; set; }

        internal LockInformationEventArgs()
        {
            FirmwareVersion = new SoftwareVersion();
        }
    }
}
