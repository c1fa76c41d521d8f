using System;
using DalviDex.AssistedLiving.Communication.Model.Comparers;
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    /// <summary>
    /// Its sort values 1 and 3 place resources after plain statuses of the same online state.
    /// Two resources of the same online state compare by their names.
    /// </summary>
    public sealed class ResourceOnlineStatus : OnlineStatus
    {
        public Resource Resource { get; internal set; }

        public OnlineDeviceCollection OnlineDevice { get; internal set; } = new OnlineDeviceCollection();

        /// <summary>
        /// Used to sort resource based on online status
        /// </summary>
        public override int SortOrder => IsOnline ? 1 : 3;

        /// <summary>
        /// Compares based on online status and remander on fullname
        /// </summary>
        public override int CompareTo(object obj)
        {
            var other = obj as ResourceOnlineStatus;
            if (other != null && other.SortOrder == SortOrder)
            {
                var comparer = new ResourceNameComparer();
                return comparer.Compare(this, other);
            }
            return base.CompareTo(obj);
        }
    }
}
