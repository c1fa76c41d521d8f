/*
 * Lets a caller pause, resume or cancel a running transfer.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    public interface ITransferController
    {
        void Pause();

        void Resume();

        void Cancel();
    }
}
