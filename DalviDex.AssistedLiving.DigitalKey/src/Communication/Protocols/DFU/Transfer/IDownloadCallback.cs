/*
 * Reports download progress as current and total counts with a timestamp. It ends with a failure,
 * a cancellation, or a completion that carries the downloaded bytes.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    public interface IDownloadCallback
    {
        void OnDownloadProgressChanged(int current, int total, long timestamp);
        void OnDownloadFailed(McuMgrException error);
        void OnDownloadCanceled();
        void OnDownloadCompleted(byte[] data);
    }
}
