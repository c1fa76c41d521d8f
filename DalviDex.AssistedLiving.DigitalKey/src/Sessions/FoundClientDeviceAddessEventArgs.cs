/*
 * Event data that carries one device address string to handlers when a peer session learns the
 * client's own address.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal class FoundClientDeviceAddessEventArgs :
        EventArgs
    {
        public FoundClientDeviceAddessEventArgs(string foundDeviceAddress)
        {
            FoundDeviceAddress = foundDeviceAddress;
        }

        internal string FoundDeviceAddress { get; }
    }
}
