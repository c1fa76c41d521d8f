/*
 * Orders objects by their serial number strings, ascending by default or descending when
 * constructed with true.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Comparers
{
    public class RenritoObjectSerialNumberComparer : IComparer<RenritoObject>
    {
        private readonly bool isSortingDescending;

        public RenritoObjectSerialNumberComparer(bool descending = false)
        {
            isSortingDescending = descending;
        }

        public int Compare(RenritoObject x, RenritoObject y)
        {
            if (!isSortingDescending)
            {
                return x.SerialNumber.CompareTo(y.SerialNumber);
            }
            // Negating the ascending result reverses the order, and a zero stays zero, so equal
            // serial numbers still compare as equal.
            return -x.SerialNumber.CompareTo(y.SerialNumber);
        }
    }
}
