/*
 * Base for transfers that pull data from the device in chunks: a subclass supplies Read for one
 * offset, and Send assembles the returned chunks into a single buffer. The first chunk, at offset
 * zero, sizes that buffer from the total length the response reports. Later chunks are copied in
 * at their own offsets, and the offset for the next call is advanced past each one. Progress,
 * failure, completion and cancellation are passed on to the optional callback, and the finished
 * buffer is handed over on completion.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    /**
 * Abstract class for download transfers.
 */
    public abstract class Download : Transfer
    {
        private readonly IDownloadCallback? mCallback;

        protected Download() { }

        protected Download(IDownloadCallback? callback)
        {
            mCallback = callback;
        }

        public override McuMgrResponse? Send(int offset)
        {
            var response = Read(offset);

            if (response.Rc != 0)
            {
                throw new McuMgrErrorException((McuMgrErrorCode)response.Rc);
            }

            // Only a chunk at offset 0 allocates the buffer; if the first chunk received starts
            // elsewhere, the null check below throws. Example: Len 1000 with 200 bytes at offset 0
            // allocates 1000 bytes and moves the next offset to 200.
            if (response.Off == 0)
            {
                mData = new byte[response.Len];
            }


            if(response.Data == null)
            {
                throw new McuMgrException("Download response data is null.");
            }

            if (mData == null)
            {
                throw new McuMgrException("Download data is null.");
            }

            System.Array.Copy(response.Data, 0, mData, response.Off, response.Data.Length);

            mOffset = response.Off + response.Data.Length;

            return response;
        }

        public abstract DownloadResponse Read(int offset);

        public override void Reset()
        {
            mOffset = 0;
            mData = null;
        }

        public override void OnProgressChanged(int current, int total, long timestamp)
        {
            mCallback?.OnDownloadProgressChanged(current, total, timestamp);
        }

        public override void OnFailed(McuMgrException e)
        {
            mCallback?.OnDownloadFailed(e);
        }

        public override void OnCompleted()
        {
            if (mCallback != null)
            {
                // Missing data is only an error when there is a callback to receive it.
                if (mData == null)
                {
                    throw new System.NullReferenceException("Transfer data cannot be null.");
                }

                mCallback.OnDownloadCompleted(mData);
            }
        }

        public override void OnCanceled()
        {
            mCallback?.OnDownloadCanceled();
        }
    }
}
