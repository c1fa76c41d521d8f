using System;
using System.Collections.Generic;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    /// <summary>
    /// A device that reports an online status. Clone is used so that per-resource AppInUses lists
    /// stay separate.
    /// </summary>
    public class OnlineDevice : IdentifiableObject, ICloneable
    {        
        /// <summary>
        /// List of apps in use by device
        /// </summary>
        public List<AppType> AppInUses { get; internal set; } = new List<AppType>();
        
        /// <summary>
        /// Name of the device. Typically used by the user to read the name
        /// </summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>
        /// Phonenumber of the device. Empty string for no phonenumber registrered
        /// </summary>
        public string Phonenumber { get; internal set; } = string.Empty;
        
        
        /// <summary>
        /// Deep copy
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // AppInUses gets its own list, so changing the clone's apps does not alter the
            // original.
            var onlineDeviceClone = new OnlineDevice();
            onlineDeviceClone.ObjectId = string.Copy(ObjectId);
            onlineDeviceClone.AppInUses.AddRange(AppInUses.ToArray());
            onlineDeviceClone.Name = string.Copy(Name);
            onlineDeviceClone.Phonenumber = string.Copy(Phonenumber);
            return onlineDeviceClone;
        }
    }
}
