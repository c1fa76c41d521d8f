/*
 * Adds linear lookups by device address and by serial number to an identifiable object collection;
 * each returns the first match, or null when none matches.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class RenritoObjectCollection<T> : IdentifiableObjectCollection<T>
        where T : RenritoObject, new()
    {
        internal T FindByDeviceAddress(string address)
        {
            foreach (T obj in this)
            {
                // Address matching ignores letter case by upper-casing both sides, unlike the
                // exact serial number match below.
                if (obj.DeviceAddress.ToUpper() == address.ToUpper())
                {
                    return obj;
                }
            }
            return default(T);
        }

        internal T FindBySerialNumber(string serialNumber)
        {
            foreach (T obj in this)
            {
                if (obj.SerialNumber == serialNumber)
                {
                    return obj;
                }
            }
            return default(T);
        }
    }
}
