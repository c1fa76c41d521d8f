/*
 * Carries a firmware upgrade's progress to event handlers as an immutable pair, a percentage and
 * the firmware state reported with it, both fixed at construction.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;

namespace DalviDex.AssistedLiving.DigitalKey.Request {
    public class FirmwareUpgradeRequestProgressChangedEventArgs : EventArgs {
        public int Percent { get; }
        public SmpFirmwareState UpgradeState { get; }
        public FirmwareUpgradeRequestProgressChangedEventArgs(int percent, SmpFirmwareState upgradeState) {
            Percent = percent;
            UpgradeState = upgradeState;
        }
    }
}
