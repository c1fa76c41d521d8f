/*
 * Confirm step of the firmware upgrade. It asks the device through ImageManager to confirm the
 * image with a given hash and then completes or fails the task from the reply. The task reports
 * state CONFIRM and the confirm-after-upload priority, and subclasses change only the priority.
 * ConfirmCallback keeps the task, the performer and the hash, so the asynchronous reply is
 * reported to the performer that started the task.
 */
using System;
using System.Linq;

using SharedCore.Helpers;
using SharedCore.Logging;

using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU.Task {
    internal class Confirm : FirmwareUpgradeTask {
        private const string DEBUG_TAG = nameof(Confirm);

        private readonly byte[] hash;

        public Confirm(byte[] hash) {
            this.hash = hash;
        }

        public override State GetState() {
            return State.CONFIRM;
        }

        public override int GetPriority() {
            return FirmwareUpgradeTask.PRIORITY_CONFIRM_AFTER_UPLOAD;
        }

        public override void Start(ITaskManager<Settings, State> performer) {
            var settings = performer.GetSettings();
            // A new ImageManager is made over the settings' transport on each start; this method
            // returns at once, and only ConfirmCallback reports the outcome.
            var imageManager = new ImageManager(settings.Transport);
            imageManager.Confirm(hash, new ConfirmCallback(this, performer, hash));
        }

        private sealed class ConfirmCallback : IMcuMgrCallback<McuMgrImageStateResponse> {
            private readonly Confirm confirm;
            private readonly ITaskManager<Settings, State> performer;
            private readonly byte[] hash;

            public ConfirmCallback(Confirm confirm, ITaskManager<Settings, State> performer, byte[] hash) {
                this.confirm = confirm;
                this.performer = performer;
                this.hash = hash;
            }

            public void OnError(McuMgrException error) {
                performer.OnTaskFailed(confirm, error);
            }

            public void OnResponse(McuMgrImageStateResponse response) {
                Logger.Developer(DEBUG_TAG, "Confirm response: {0}",
                    () => new object[] { ByteHelper.ByteArrayToString(response.GetBytes()) });

                // A non-success return code fails the task with McuMgrErrorException carrying that
                // code, before the image list is examined.
                if (!response.IsSuccess()) {
                    performer.OnTaskFailed(confirm, new McuMgrErrorException(response.GetReturnCode()));
                    return;
                }

                // The image whose hash matches must be permanent or confirmed; otherwise the task
                // fails. A reply without an image list counts as an empty list.
                foreach (var mcuMgrImageStateResponse in response.Images ?? Array.Empty<McuMgrImageStateResponse.ImageSlot>()) {
                    // Hashes are compared byte by byte, and the first slot with a matching hash
                    // decides the outcome.
                    if (mcuMgrImageStateResponse.Hash.SequenceEqual(hash)) {
                        if (mcuMgrImageStateResponse.Permanent || mcuMgrImageStateResponse.Confirmed) {
                            performer.OnTaskCompleted(confirm);
                            return;
                        }

                        performer.OnTaskFailed(confirm,
                            new McuMgrException("Image not confirmed."));
                        return;
                    }
                }

                // If no slot carries the hash, including when the list is empty or missing, the
                // task completes rather than fails.
                performer.OnTaskCompleted(confirm);
            }
        }
    }
}
