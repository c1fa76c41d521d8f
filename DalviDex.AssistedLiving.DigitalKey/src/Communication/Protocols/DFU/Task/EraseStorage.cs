/*
 * Sends the erase storage command through a BasicManager built on the transport from the task
 * settings, and reports the outcome to the task manager. The callback completes the task on
 * success or on NOT_SUPPORTED, and fails it on any other return code or on a transport error.
 */
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    /// <summary>
    /// Erases the settings storage of the device before the final reset. A device without the
    /// command is not an error.
    /// </summary>
    internal class EraseStorage : FirmwareUpgradeTask
    {
        private const string DEBUG_TAG = nameof(EraseStorage);

        public override DFU.State GetState()
        {
            return DFU.State.UPLOAD;
        }

        public override int GetPriority()
        {
            return PRIORITY_ERASE_SETTINGS;
        }

        public override void Start(ITaskManager<DFU.Settings, DFU.State> performer)
        {
            // A new manager is built on each start. The callback keeps this task and the performer
            // so it can report back to them.
            var manager = new BasicManager(performer.GetSettings().Transport);
            manager.EraseStorage(new EraseStorageCallback(this, performer));
        }

        private sealed class EraseStorageCallback : IMcuMgrCallback<McuMgrResponse>
        {
            private readonly EraseStorage eraseStorage;
            private readonly ITaskManager<DFU.Settings, DFU.State> performer;

            public EraseStorageCallback(EraseStorage eraseStorage, ITaskManager<DFU.Settings, DFU.State> performer)
            {
                this.eraseStorage = eraseStorage;
                this.performer = performer;
            }

            public void OnResponse(McuMgrResponse response)
            {
                // Only a return code other than OK and NOT_SUPPORTED fails the task. A response
                // without an rc field keeps Rc at 0, so it counts as success.
                if (!response.IsSuccess() && response.GetReturnCode() != McuMgrErrorCode.NOT_SUPPORTED)
                {
                    performer.OnTaskFailed(eraseStorage, new McuMgrErrorException(response.GetReturnCode()));
                    return;
                }
                // A non-success code that reaches this point can only be NOT_SUPPORTED. It is
                // logged, then completed like a success.
                if (!response.IsSuccess())
                {
                    Logger.Warn(DEBUG_TAG, "Erase storage not supported by the device");
                }
                performer.OnTaskCompleted(eraseStorage);
            }

            public void OnError(McuMgrException error)
            {
                // Errors from the manager fail the task, passing the same exception on.
                performer.OnTaskFailed(eraseStorage, error);
            }
        }
    }
}
