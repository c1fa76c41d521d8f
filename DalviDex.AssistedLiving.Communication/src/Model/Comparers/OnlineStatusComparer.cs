/*
 * Lets a list order OnlineStatus items by delegating to each item's own CompareTo and SortOrder.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.Communication.Model.Comparers
{
    internal class OnlineStatusComparer : IComparer<OnlineStatus>
    {
        public int Compare(OnlineStatus x, OnlineStatus y)
        {
            return x.CompareTo(y);
        }
    }
}
