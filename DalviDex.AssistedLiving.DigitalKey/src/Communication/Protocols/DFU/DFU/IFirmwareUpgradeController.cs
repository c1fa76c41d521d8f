/*
 * Handed to OnUpgradeStarted so the caller can pause, resume or cancel an upgrade and query its
 * state.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU
{
    public interface IFirmwareUpgradeController
    {
        void Pause();

        void Resume();

        void Cancel();

        bool IsPaused();

        bool IsInProgress();
    }
}
