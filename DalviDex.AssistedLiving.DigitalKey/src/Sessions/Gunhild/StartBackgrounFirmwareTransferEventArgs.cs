/*
 * Read-only event payload carrying the firmware file for a background transfer, set once in its
 * constructor.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Gunhild
{
    internal class StartBackgrounFirmwareTransferEventArgs
    {
        public StartBackgrounFirmwareTransferEventArgs(
            Model.FirmwareFile firmwareFile)
        {
            this.FirmwareFile = firmwareFile;
        }

        public Model.FirmwareFile FirmwareFile { get; }
    }
}
