using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    /// <summary>
    /// The base ordering value: online items sort with 0 and offline ones with 2.
    /// </summary>
    public class OnlineStatus : BaseObject, IComparable
    {
        public bool IsOnline { get; set; }

        /// <summary>
        /// Used to sort resource based on online status
        /// </summary>
        public virtual int SortOrder => IsOnline ? 0 : 2;

        /// <summary>
        /// Compares based on online status
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            var other = obj as OnlineStatus;
            if (other != null)
            {
                return SortOrder.CompareTo(other.SortOrder);
            }

            // A value that is not an OnlineStatus compares as equal.
            return 0;
        }        
    }
}
