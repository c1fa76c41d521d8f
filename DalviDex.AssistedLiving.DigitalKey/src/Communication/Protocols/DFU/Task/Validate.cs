/*
 * Reads the device's image list and, from the hashes and flags it finds, decides which follow-up
 * tasks the task manager needs for the requested images and mode. Start sends a list request. For
 * each requested image number, the callback looks up that image's slots and enqueues an upload
 * when no slot already holds the image's hash. It then enqueues test, confirm or
 * confirm-after-reset tasks as the mode needs. Across all images it gathers whether a reset before
 * upload and a final reset are needed, enqueues each once, and reports Validate completed last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU.Task;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    internal class Validate : FirmwareUpgradeTask
    {
        /// <summary>
        /// Pairs of image number and image to install; the number is matched against each slot's
        /// Image field in the response.
        /// </summary>
        private readonly List<KeyValuePair<int, McuMgrImage>> images;
        private readonly DFU.Mode mode;
        /// <summary>
        /// Has effect only when a final reset is enqueued, in which case an EraseStorage task is
        /// enqueued just before it.
        /// </summary>
        private readonly bool eraseSettings;

        public Validate(
            DFU.Mode mode,
            List<KeyValuePair<int, McuMgrImage>> images,
            bool eraseSettings
        )
        {
            this.mode = mode;
            this.images = images;
            this.eraseSettings = eraseSettings;
        }

        public override DFU.State GetState()
        {
            return DFU.State.VALIDATE;
        }

        public override int GetPriority()
        {
            return PRIORITY_VALIDATE;
        }

        public override void Start(ITaskManager<DFU.Settings, DFU.State> performer)
        {
            var settings = performer.GetSettings();
            var manager = new ImageManager(settings.Transport);
            manager.List(
                new ValidateCallback(this, performer, mode, images, eraseSettings)
            );
        }

        private static readonly int SLOT_PRIMARY = 0;
        /// <summary>
        /// Slot number the response uses for the secondary slot; only this slot's flags feed the
        /// resendConfirm and confirmed-secondary checks.
        /// </summary>
        private static readonly int SLOT_SECONDARY = 1;

        private sealed class ValidateCallback : IMcuMgrCallback<McuMgrImageStateResponse>
        {
            private readonly ITaskManager<DFU.Settings, DFU.State> performer;
            private readonly Validate validateTask;
            private readonly DFU.Mode mode;
            private readonly List<KeyValuePair<int, McuMgrImage>> images;
            private readonly bool eraseSettings;
            private readonly string DEBUG_TAG = "ValidateCallback";

            public ValidateCallback(
                Validate validateTask,
                ITaskManager<DFU.Settings, DFU.State> performer,
                DFU.Mode mode,
                List<KeyValuePair<int, McuMgrImage>> images,
                bool eraseSettings
            )
            {
                this.performer = performer;
                this.validateTask = validateTask;
                this.mode = mode;
                this.images = images;
                this.eraseSettings = eraseSettings;
            }

            public void OnError(McuMgrException error)
            {
                performer.OnTaskFailed(validateTask, error);
            }

            public void OnResponse(McuMgrImageStateResponse response)
            {
                Logger.Developer("Validation response: {0}", response.ToString());

                if (!response.IsSuccess())
                {
                    performer.OnTaskFailed(validateTask, new McuMgrErrorException(response.GetReturnCode()));
                    return;
                }

                // Device slot list from the response; it shadows the images field, which is read
                // below through this.images.
                var images = response.Images;

                if (images == null)
                {
                    var e = new McuMgrException("Missing images information");

                    Logger.Error(DEBUG_TAG, $"Missing images information: {response}", e);
                    performer.OnTaskFailed(validateTask, e);
                    return;
                }

                // Search for the hash of each image
                var resetConfirmed = false;
                // resetConfirmed collects, across all images, whether a final Reset must be
                // enqueued; resendConfirm collects whether a ResetBeforeUpload is needed.
                var resendConfirm = false;
                foreach (var pair in this.images)
                {
                    var image = pair.Key;
                    var mcuMgrImage = pair.Value;
                    // The four state flags stay false in the slot loop unless a slot of this image
                    // holds the matching hash, in which case they copy that slot's flags.
                    var foundMatchingHash = false;
                    var foundPendingState = false;
                    var foundPermanentState = false;
                    var foundConfirmedState = false;
                    var foundActiveState = false;
                    foreach (var slot in images)
                    {
                        // Slots of other image numbers are skipped, so each requested image is
                        // judged only by its own slots.
                        if (slot.Image != image)
                        {
                            continue;
                        }

                        Logger.Info(
                        DEBUG_TAG,
                            "Comparing Image hashes, Slot: {0} Hash: {1}  Looking for: {2}",
                            () => new object[]
                            {
                                    slot.Slot, ByteHelper.ByteArrayToString(slot.Hash), ByteHelper.ByteArrayToString(mcuMgrImage.GetHash())
                            }
                        );

                        if (slot.Hash.SequenceEqual(mcuMgrImage.GetHash()))
                        {
                            Logger.Info(DEBUG_TAG, $"Found matching hash in slot {slot.Slot} Pending: {slot.Pending}, Confirmed: {slot.Confirmed}, Active: {slot.Active}");
                            foundMatchingHash = true;
                            foundPendingState = slot.Pending;
                            foundPermanentState = slot.Permanent;
                            foundConfirmedState = slot.Confirmed;
                            foundActiveState = slot.Active;

                            // A confirmed matching hash in the secondary slot sets resetConfirmed
                            // regardless of mode.
                            if (foundConfirmedState && slot.Slot == SLOT_SECONDARY)
                            {
                                resetConfirmed = true;
                            }
                            // The first matching slot decides; slots after it are not checked, but
                            // non-matching slots before it may already have set resendConfirm.
                            break;
                        }
                        else
                        {
                            if (slot.Slot == SLOT_SECONDARY)
                            {
                                // Taken together, these checks set resendConfirm whenever a
                                // non-matching secondary slot is pending or confirmed; for
                                // example, a secondary slot holding an older hash marked pending
                                // leads to a ResetBeforeUpload task.
                                if (slot.Pending || slot.Confirmed)
                                {
                                    if (slot.Confirmed)
                                    {
                                        resendConfirm = true;
                                    }
                                    if (slot.Pending || slot.Permanent)
                                    {
                                        resendConfirm = true;
                                    }
                                }
                            }
                        }
                    }

                    if (!foundMatchingHash)
                    {
                        // No slot holds this hash, so the image is uploaded; its flags remain
                        // false, so the mode checks below treat it as not yet tested or confirmed.
                        performer.Enqueue(new UploadTask(mcuMgrImage, image));
                    }

                    // Add any additional tasks to the performer for the image
                    switch (mode)
                    {
                        case DFU.Mode.TEST_AND_CONFIRM:
                            // For example, a matching slot that is pending but neither permanent
                            // nor confirmed skips Test, sets resetConfirmed and enqueues
                            // ConfirmAfterReset; a freshly uploaded image gets Test, is then
                            // treated as pending, and gets the same reset and ConfirmAfterReset.
                            if (!foundPendingState && !foundConfirmedState && !foundActiveState)
                            {
                                performer.Enqueue(new Test(mcuMgrImage.GetHash()));
                                // Marked pending so that the check below sets resetConfirmed for
                                // the newly tested image.
                                foundPendingState = true;
                            }
                            if (foundPendingState)
                            {
                                resetConfirmed = true;
                            }
                            // An image that is already permanent or confirmed gets no confirm
                            // after the reset.
                            if (!foundPermanentState && !foundConfirmedState)
                            {
                                performer.Enqueue(new ConfirmAfterReset(mcuMgrImage.GetHash()));
                            }
                            break;

                        case DFU.Mode.TEST_ONLY:
                            if (!foundPendingState && !foundConfirmedState && !foundActiveState)
                            {
                                performer.Enqueue(new Test(mcuMgrImage.GetHash()));
                                foundPendingState = true;
                            }
                            if (foundPendingState)
                            {
                                resetConfirmed = true;
                            }
                            break;
                        case DFU.Mode.CONFIRM_ONLY:
                            // Enqueues Confirm and marks the image permanent, so the reset is
                            // requested; an image already confirmed but not permanent gets neither
                            // Confirm nor a reset from this branch.
                            if (!foundPermanentState && !foundConfirmedState)
                            {
                                performer.Enqueue(new Confirm(mcuMgrImage.GetHash()));
                                foundPermanentState = true;
                            }
                            if (foundPermanentState)
                            {
                                resetConfirmed = true;
                            }
                            break;
                        // Any other mode adds no tasks beyond the upload.
                        default:
                            break;
                    }
                }

                // Enqueued at most once, however many images asked for it.
                if (resendConfirm)
                {
                    performer.Enqueue(new ResetBeforeUpload());
                }

                // A single Reset, preceded by EraseStorage when requested, serves every image that
                // needed one.
                if (resetConfirmed)
                {
                    if (eraseSettings)
                    {
                        performer.Enqueue(new EraseStorage());
                    }
                    performer.Enqueue(new Reset());
                }

                // Reported last, so that every follow-up task is already enqueued when the task
                // manager learns that Validate finished.
                performer.OnTaskCompleted(validateTask);
            }
        }
    }
}
