using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU
{
    /// <summary>
    /// Listener for one firmware upgrade. State here is the DFU State enum from this namespace,
    /// NONE to CONFIRM, not a lock protocol state. The Callback property has this same type, so an
    /// implementation can hold another listener and forward events to it. Upload progress counts
    /// bytes of the whole aggregate image, not of one chunk.
    /// </summary>
    public interface IFirmwareUpgradeCallback
    {
        /// <summary>
        ///     Whether the callbacks should be executed on the UI thread.
        /// </summary>
        /// <value>Boolean indicating if the callbacks should be executed on the UI thread.</value>
        bool UiThreadCallbacks { get; set; }

        /// <summary>
        ///     Get access to upgrade callback
        /// </summary>
        IFirmwareUpgradeCallback Callback { set; get; }

        /// <summary>
        ///     Called when upgrade has started and any potential test mode or erasure operations have been completed.
        /// </summary>
        /// <param name="controller">The controller to be used while upgrade is ongoing.</param>
        void OnUpgradeStarted(IFirmwareUpgradeController controller);

        /// <summary>
        ///     Called when the firmware upgrade state changes.
        /// </summary>
        /// <param name="prevState">The previous state of the firmware upgrade.</param>
        /// <param name="newState">The new state of the firmware upgrade.</param>
        void OnStateChanged(State prevState, State newState);

        /// <summary>
        ///     Called when the firmware upgrade is complete.
        /// </summary>
        void OnUpgradeCompleted();

        /// <summary>
        ///     Called when the firmware upgrade has failed for some reason.
        /// </summary>
        /// <param name="state">Current state of the DFU</param>
        /// <param name="error">Exception.</param>
        void OnUpgradeFailed(State state,McuMgrException error);

        /// <summary>
        ///     Called when the firmware upgrade has been canceled.
        /// </summary>
        /// <param name="state">The state during which the upgrade has been canceled.</param>
        void OnUpgradeCanceled(State state);

        /// <summary>
        ///     Called when a chunk of the file has been uploaded.
        /// </summary>
        /// <param name="bytesSent">The number of bytes of the aggregate image that have been sent so far.</param>
        /// <param name="imageSize">The total size in bytes of the aggregate image.</param>
        /// <param name="timestamp">The time when the alert is received.</param>
        void OnUploadProgressChanged(int bytesSent, int imageSize, long timestamp);
    }
}
