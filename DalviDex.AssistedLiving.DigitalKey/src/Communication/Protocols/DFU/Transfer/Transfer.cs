using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    /// <summary>
    /// A chunked transfer of mData. Each Send moves one chunk and advances mOffset; the transfer is
    /// finished once mOffset reaches the end of the data.
    /// </summary>
    public abstract class Transfer : ITransferCallback
    {
        protected byte[] mData;
        protected int mOffset;

        protected Transfer()
        {
        }

        protected Transfer(byte[] data)
        {
            mData = data;
        }

        public byte[] GetData()
        {
            return mData;
        }

        public int GetOffset()
        {
            return mOffset;
        }

        public bool IsFinished()
        {
            return mData != null && mOffset >= mData.Length;
        }

        /// <summary>
        /// Moves the chunk at offset and advances mOffset past it.
        /// </summary>
        /// <exception cref="McuMgrException">when the chunk could not be moved.</exception>
        public abstract McuMgrResponse Send(int offset);

        public virtual void Reset()
        {
            mOffset = 0;
        }

        public abstract void OnProgressChanged(int current, int total, long timestamp);
        public abstract void OnFailed(McuMgrException e);
        public abstract void OnCompleted();
        public abstract void OnCanceled();
    }
}
