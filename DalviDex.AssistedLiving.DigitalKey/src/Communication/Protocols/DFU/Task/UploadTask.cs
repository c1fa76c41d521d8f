/*
 * Uploads one firmware image's data to the device through an image manager, and relays the
 * transfer's progress and outcome to the task manager. The transfer controller returned by the
 * first Start is kept, so that Pause and Cancel act on it and a later Start resumes it instead of
 * beginning a new upload.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    public class UploadTask : FirmwareUpgradeTask
    {
        private readonly McuMgrImage mcuMgrImage;
        /// <summary>
        /// Image number passed to the upload together with the image data.
        /// </summary>
        private readonly int image;
        /// <summary>
        /// Null until Start creates an upload; it stays null if Start throws because of the window
        /// capacity check.
        /// </summary>
        private ITransferController mUploadController;

        public UploadTask(
            McuMgrImage mcuMgrImage,
            int image
        )
        {
            this.mcuMgrImage = mcuMgrImage;
            this.image = image;
        }

        public override DFU.State GetState()
        {
            return DFU.State.UPLOAD;
        }

        public override int GetPriority()
        {
            return PRIORITY_UPLOAD;
        }

        public override void Start(ITaskManager<DFU.Settings, DFU.State> performer)
        {
            // A controller exists only after an earlier Start, so this branch resumes a paused
            // transfer rather than restarting from the beginning.
            if (mUploadController != null)
            {
                mUploadController.Resume();
            }
            else
            {
                var callback = new UploadCallback(performer, this);
                var settings = performer.GetSettings();
                var manager = new ImageManager(settings.Transport);
                // Any WindowCapacity above 1 makes Start throw before an upload is created, so
                // each retry with those settings throws again.
                if (settings.WindowCapacity > 1)
                {
                    // Window upload not yet supported
                    throw new Exception("WindowCapacity > 1 not supported for now, sorry :(");
                }
                else
                {
                    mUploadController = manager.ImageUpload(mcuMgrImage.GetData(), image, callback);
                }
            }
        }

        public override void Pause()
        {
            // Does nothing when Start has not yet created a controller; the same holds for Cancel.
            mUploadController?.Pause();
        }

        public override void Cancel()
        {
            mUploadController?.Cancel();
        }

        private sealed class UploadCallback : IUploadCallback
        {
            private readonly ITaskManager<DFU.Settings, DFU.State> performer;
            private readonly UploadTask uploadTask;
            public UploadCallback(ITaskManager<DFU.Settings, DFU.State> performer, UploadTask uploadTask)
            {
                this.performer = performer;
                this.uploadTask = uploadTask;
            }

            public void OnUploadProgressChanged(int current, int total, long timestamp)
            {
                performer.OnTaskProgressChanged(uploadTask, current, total, timestamp);
            }

            public void OnUploadFailed(McuMgrException error)
            {
                performer.OnTaskFailed(uploadTask, error);
            }

            /// <summary>
            /// A canceled upload is reported to the task manager as completed, not as failed.
            /// </summary>
            public void OnUploadCanceled()
            {
                performer.OnTaskCompleted(uploadTask);
            }

            public void OnUploadCompleted()
            {
                performer.OnTaskCompleted(uploadTask);
            }
        }
    }
}
