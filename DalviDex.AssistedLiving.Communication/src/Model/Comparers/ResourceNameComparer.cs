/*
 * Orders resource online statuses by Resource.Fullname and places entries without a Resource after
 * those that have one.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.Communication.Model.Comparers
{
    public class ResourceNameComparer : IComparer<ResourceOnlineStatus>
    {
        /// <summary>
        /// Sort by resource fullname
        /// </summary>
        public int Compare(ResourceOnlineStatus x, ResourceOnlineStatus y)
        {
            if (x.Resource == null && y.Resource == null)
            {
                return 0;
            }
            else if (x.Resource == null)
            {
                // Returning 1 puts x after y, so entries with a null Resource sink to the end.
                return 1;
            }
            else if (y.Resource == null)
            {
                return -1;
            }
            // String.CompareTo uses culture-sensitive comparison. A null Fullname on x throws
            // NullReferenceException.
            return x.Resource.Fullname.CompareTo(y.Resource.Fullname);
        }
    }
}
