/*
 * Immutable event payload holding a firmware identifier string and whether installing it
 * succeeded, both set at construction.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal sealed class FotaSessionFirmwareInstalledEventArgs : EventArgs
    {
        internal FotaSessionFirmwareInstalledEventArgs(string firmware, bool success)
        {
            Firmware = firmware;
            Success = success;
        }

        public string Firmware { get; }
        public bool Success { get; }
    }
}
