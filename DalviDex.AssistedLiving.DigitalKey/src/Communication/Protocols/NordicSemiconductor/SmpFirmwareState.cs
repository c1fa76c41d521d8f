/*
 * Stages of an SMP firmware update: idle, then upload, test, reset and confirm, ending at
 * installed.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor
{
    public enum SmpFirmwareState
    {
        Idle = 0,
        Upload = 1,
        Test = 2,
        Reset = 3,
        Confirm = 4,
        Installed = 5
    }
}
