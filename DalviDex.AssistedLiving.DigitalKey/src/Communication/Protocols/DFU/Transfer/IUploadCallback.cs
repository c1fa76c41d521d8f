/*
 * Reports upload progress as current and total counts with a timestamp, followed by an upload
 * failure, cancellation or completion.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    public interface IUploadCallback
    {
        void OnUploadProgressChanged(int current, int total, long timestamp);
        void OnUploadFailed(McuMgrException error);
        void OnUploadCanceled();
        void OnUploadCompleted();
    }
}
