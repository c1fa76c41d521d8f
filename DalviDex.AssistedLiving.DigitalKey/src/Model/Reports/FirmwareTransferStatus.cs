/*
 * Lists the stages of firmware transfer and installation, with implicit values 0 to 3.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    enum FirmwareTransferStatus
    {
        TransferOngoing,
        TransferComplete,
        InstallationStarted,
        InstallationCompleted
    }
}
