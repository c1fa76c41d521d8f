/*
 * Orders administration messages newest first. It negates the WrittenAt comparison, so a later
 * WrittenAt sorts earlier.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.Communication.Model.Comparers
{
    public class AdministrationMessageWrittenAtComparer : IComparer<AdministrationMessage>
    {
        public int Compare(AdministrationMessage x, AdministrationMessage y)
        {
            return -x.WrittenAt.CompareTo(y.WrittenAt);
        }

    }
}
