/*
 * Generic transfer listener: progress as current and total counts with a timestamp, then failure,
 * completion or cancellation.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    public interface ITransferCallback
    {
        void OnProgressChanged(int current, int total, long timestamp);
        void OnFailed(McuMgrException e);
        void OnCompleted();
        void OnCanceled();
    }
}
