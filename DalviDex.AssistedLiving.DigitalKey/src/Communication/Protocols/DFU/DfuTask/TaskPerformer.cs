using System.Collections.Generic;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DfuTask
{
    /// <summary>
    /// Runs DFU tasks one at a time. Enqueued tasks are kept in priority order (equal priorities in
    /// the order queued); when the running task completes the next one is started. A failure or a
    /// cancel drops the rest of the queue.
    /// </summary>
    public abstract class TaskPerformer<S, State> : ITaskManager<S, State>
    {
        private readonly object queueLock = new object();
        private readonly List<DfuTask<S, State>> taskQueue = new List<DfuTask<S, State>>();
        private S settings;
        private DfuTask<S, State> currentTask;
        private bool paused;

        public S GetSettings()
        {
            return settings;
        }

        /// <summary>
        /// The running task; null when nothing runs.
        /// </summary>
        public DfuTask<S, State> GetCurrentTask()
        {
            lock (queueLock)
            {
                return currentTask;
            }
        }

        public bool IsBusy()
        {
            return GetCurrentTask() != null;
        }

        public bool IsPaused()
        {
            return paused;
        }

        /// <summary>
        /// Starts with the given task; tasks it enqueues follow in priority order.
        /// </summary>
        public void Start(S settings, DfuTask<S, State> task)
        {
            lock (queueLock)
            {
                this.settings = settings;
                taskQueue.Clear();
                paused = false;
                currentTask = task;
            }
            OnTaskStarted(null, task);
            task.Start(this);
        }

        public void Enqueue(DfuTask<S, State> task)
        {
            lock (queueLock)
            {
                int index = taskQueue.FindIndex(queued => queued.GetPriority() > task.GetPriority());
                if (index < 0)
                {
                    taskQueue.Add(task);
                }
                else
                {
                    taskQueue.Insert(index, task);
                }
            }
        }

        public void Pause()
        {
            paused = true;
            GetCurrentTask()?.Pause();
        }

        /// <summary>
        /// Starts the running task again; a task that was paused continues where it stopped.
        /// </summary>
        public void Resume()
        {
            if (!paused)
            {
                return;
            }
            paused = false;
            GetCurrentTask()?.Start(this);
        }

        public void Cancel()
        {
            DfuTask<S, State> task;
            lock (queueLock)
            {
                task = currentTask;
                currentTask = null;
                taskQueue.Clear();
            }
            if (task != null)
            {
                task.Cancel();
                OnCancelled(task);
            }
        }

        public void OnTaskCompleted(DfuTask<S, State> task)
        {
            DfuTask<S, State> nextTask = null;
            lock (queueLock)
            {
                // A task that is no longer the running one (cancelled meanwhile) is ignored.
                if (task != currentTask)
                {
                    return;
                }
                if (taskQueue.Count > 0)
                {
                    nextTask = taskQueue[0];
                    taskQueue.RemoveAt(0);
                }
                currentTask = nextTask;
            }

            if (nextTask == null)
            {
                OnCompleted(task);
                return;
            }

            OnTaskStarted(task, nextTask);
            if (!paused)
            {
                nextTask.Start(this);
            }
        }

        void ITaskManager<S, State>.OnTaskFailed(DfuTask<S, State> task, McuMgrException error)
        {
            lock (queueLock)
            {
                if (task != currentTask)
                {
                    return;
                }
                currentTask = null;
                taskQueue.Clear();
            }
            OnTaskFailed(task, error);
        }

        void ITaskManager<S, State>.OnTaskProgressChanged(DfuTask<S, State> task, int current, int total, long timestamp)
        {
            OnTaskProgressChanged(task, current, total, timestamp);
        }

        /// <summary>
        /// Called when a task starts; previousTask is null for the first task.
        /// </summary>
        public virtual void OnTaskStarted(DfuTask<S, State> previousTask, DfuTask<S, State> newTask)
        {
        }

        /// <summary>
        /// Called when the last task has completed.
        /// </summary>
        public abstract void OnCompleted(DfuTask<S, State> task);

        public abstract void OnTaskProgressChanged(DfuTask<S, State> task, int current, int total, long timestamp);

        public abstract void OnCancelled(DfuTask<S, State> task);

        public abstract void OnTaskFailed(DfuTask<S, State> task, McuMgrException error);
    }
}
