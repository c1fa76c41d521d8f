using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    /// <summary>
    /// Schedules DfuTask items and receives their progress, completion and failure. S is the
    /// settings type returned by GetSettings. State is a type parameter here, not the DFU State
    /// enum.
    /// </summary>
    public interface ITaskManager<S, State>
    {
        S GetSettings();

        /// <summary>
        ///     Method to add the task to task scheduler.
        /// </summary>
        /// <param name="task">corresponding task - Downloadtask/Uploadtask</param>
        void Enqueue(DfuTask<S,State> task);

        /// <summary>
        ///     Called when tasks progress has changed.
        /// </summary>
        /// <param name="task">corresponding task - DownloadTask/UploadTask</param>
        /// <param name="current">current represents the bytes sent or received</param>
        /// <param name="total">total represents the total bytes to be transferred</param>
        /// <param name="timestamp">time in milli seconds to indicate when the event has occurred</param>
        void OnTaskProgressChanged(DfuTask<S,State> task,int current,int total,long timestamp);

        /// <summary>
        ///     Called when task is complete.
        /// </summary>
        /// <param name="task">corresponding task - DownloadTask/UploadTask</param>
        void OnTaskCompleted(DfuTask<S,State> task);

        /// <summary>
        ///     Called in case of any errors during upload/download.
        /// </summary>
        /// <param name="task">corresponding task - DownloadTask/UploadTask</param>
        void OnTaskFailed(DfuTask<S,State> task,McuMgrException error);
    }
}
