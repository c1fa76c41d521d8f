/*
 * Entry task of a firmware upgrade. It holds the mode, the images and the erase flag, and when
 * started it enqueues a Validate task with them and marks itself completed at once. It reports
 * state VALIDATE and priority 0. If Validate also reports VALIDATE, the performer raises no
 * state-change event when moving from this task to Validate.
 */
using System.Collections.Generic;

using SharedCore.Helpers;
using SharedCore.Logging;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU.Task {
    public class PerformDfu : FirmwareUpgradeTask {
        private readonly List<KeyValuePair<int, McuMgrImage>> images;
        private readonly Mode mode;
        private readonly bool eraseSettings;

        public PerformDfu(Mode mode, List<KeyValuePair<int, McuMgrImage>> images, bool eraseSettings) {
            this.mode = mode;
            this.images = images;
            this.eraseSettings = eraseSettings;
        }

        public override State GetState() {
            return State.VALIDATE;
        }

        public override int GetPriority() {
            return 0;
        }

        public override void Start(ITaskManager<Settings, State> performer) {
            // The Validate task gets the same image list instance that was passed in here.
            performer.Enqueue(new Validate(mode, images, eraseSettings));
            performer.OnTaskCompleted(this);
        }
    }
}
