/*
 * Sends a test request for one image hash and checks the reply to decide whether the task
 * succeeded. The callback fails on an error code or a missing image list, then scans the returned
 * slots in order. The first slot whose hash equals the requested hash decides the outcome: the
 * task completes if that slot is pending and fails otherwise. A list with no matching hash fails
 * the task.
 */
using System.Linq;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    internal class Test : FirmwareUpgradeTask
    {
        private const string DEBUG_TAG = "Reset";

        /// <summary>
        /// Hash of the image to mark for test; it is sent with the request and also used by the
        /// callback to find the slot in the response.
        /// </summary>
        private readonly byte[] hash;

        public Test(byte[] hash)
        {
            this.hash = hash;
        }

        public override DFU.State GetState()
        {
            return DFU.State.TEST;
        }

        public override int GetPriority()
        {
            return PRIORITY_TEST_AFTER_UPLOAD;
        }

        public override void Start(ITaskManager<DFU.Settings, DFU.State> performer)
        {
            var settings = performer.GetSettings();
            var manager = new ImageManager(settings.Transport);
            manager.Test(hash, new TestCallback(this, performer, hash));
        }

        private sealed class TestCallback : IMcuMgrCallback<McuMgrImageStateResponse>
        {
            private readonly Test test;
            private readonly ITaskManager<DFU.Settings, DFU.State> performer;
            private readonly byte[] hash;
            public TestCallback(Test test, ITaskManager<DFU.Settings, DFU.State> performer, byte[] hash)
            {
                this.test = test;
                this.performer = performer;
                this.hash = hash;
            }

            public void OnResponse(McuMgrImageStateResponse response)
            {
                Logger.Developer(DEBUG_TAG, $"Test response: {response}");
                if (!response.IsSuccess())
                {
                    performer.OnTaskFailed(test, new McuMgrErrorException(response.GetReturnCode()));
                    return;
                }

                var images = response.Images;
                if (images == null)
                {
                    performer.OnTaskFailed(test, new McuMgrException("Tested image not found."));
                    return;
                }
                // Slots are compared by hash only, without regard to their image number.
                foreach (var slot in images)
                {
                    Logger.Info(DEBUG_TAG, "Comparing Image hashes, Slot: {0} Hash: {1}  Looking for: {2}",
                        () => new object[] { slot.Image, ByteHelper.ByteArrayToString(slot.Hash), ByteHelper.ByteArrayToString(hash) });

                    if (slot.Hash.SequenceEqual(hash))
                    {
                        // Only a pending matching slot counts as success; a matching slot that is
                        // not pending fails the task.
                        if (slot.Pending)
                        {
                            performer.OnTaskCompleted(test);
                        }
                        else
                        {
                            performer.OnTaskFailed(test, new McuMgrException("Tested image is not in a pending state."));
                        }
                        // Stops at the first matching slot, so later slots with the same hash are
                        // never examined.
                        return;
                    }
                }
                // Reached when no slot's hash matched, including when the image list is empty.
                performer.OnTaskFailed(test, new McuMgrException("Tested image not found."));
            }

            public void OnError(McuMgrException error)
            {
                performer.OnTaskFailed(test, error);
            }
        }
    }
}
