/*
 * Confirm task that runs with the confirm-after-reset priority instead of the confirm-after-upload
 * one; its hash handling and its CONFIRM state stay unchanged.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU.Task {
    internal class ConfirmAfterReset : Confirm {
        public ConfirmAfterReset(byte[] hash) : base(hash) {
        }

        public override int GetPriority() {
            return FirmwareUpgradeTask.PRIORITY_CONFIRM_AFTER_RESET;
        }
    }
}
