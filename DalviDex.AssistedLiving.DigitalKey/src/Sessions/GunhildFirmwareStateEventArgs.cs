/*
 * Event payload wrapping one SmpFirmwareState, set once in the constructor and read-only
 * afterwards.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal class GunhildFirmwareStateEventArgs : EventArgs
    {
        public SmpFirmwareState State { get; }

        public GunhildFirmwareStateEventArgs(SmpFirmwareState state)
        {
            State = state;
        }
    }
}
