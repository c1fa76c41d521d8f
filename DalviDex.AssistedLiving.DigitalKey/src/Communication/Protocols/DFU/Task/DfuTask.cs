/*
 * Defines the base for DFU steps that a task manager starts and may pause or cancel, and ranks
 * them by priority. Each task reports its own state and priority, and the comparison and all four
 * operators rank tasks by the difference of those priorities.
 */
using System;
using System.Threading.Tasks;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    public abstract class DfuTask<S, State> : IComparable<DfuTask<S, State>>
    {
        public abstract int GetPriority();
        public abstract State GetState();
        public abstract void Start(ITaskManager<S, State> performer);

        protected DfuTask()
        {

        }

        public virtual void Pause()
        {
        }

        public virtual void Cancel()
        {
        }

        public int CompareTo(DfuTask<S, State> other)
        {
            // Lower priority values sort first; for example a task of priority 0 compared with one
            // of 10 yields -10.
            return GetPriority() - other.GetPriority();
        }

        public static bool operator <(DfuTask<S, State> left, DfuTask<S, State> right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(DfuTask<S, State> left, DfuTask<S, State> right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >(DfuTask<S, State> left, DfuTask<S, State> right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator >=(DfuTask<S, State> left, DfuTask<S, State> right)
        {
            return left.CompareTo(right) >= 0;
        }
    }
}
