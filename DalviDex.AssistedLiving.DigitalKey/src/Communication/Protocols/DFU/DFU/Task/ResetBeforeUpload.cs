/*
 * Reset task that runs with PRIORITY_RESET_INITIAL instead of Reset's own priority; all other
 * behaviour comes unchanged from Reset.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU.Task {
    internal class ResetBeforeUpload : Reset {
        public ResetBeforeUpload() {
        }

        public override int GetPriority() {
            return FirmwareUpgradeTask.PRIORITY_RESET_INITIAL;
        }
    }
}
