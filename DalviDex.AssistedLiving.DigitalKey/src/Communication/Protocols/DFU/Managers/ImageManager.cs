using System;
using System.Linq;
using PeterO.Cbor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers
{
    /// <summary>
    /// Commands of the image group: read the image slots, upload an image, and mark an image for
    /// test or confirm it.
    /// </summary>
    public class ImageManager : McuMgrManager
    {
        private const int ID_STATE = 0;
        private const int ID_UPLOAD = 1;

        /// <summary>
        /// Largest request of an upload chunk (header included) unless SetUploadMtu says otherwise.
        /// </summary>
        private const int DEFAULT_UPLOAD_MTU = 256;

        private int uploadMtu = DEFAULT_UPLOAD_MTU;
        private TransferController uploadController;

        public ImageManager(IMcuMgrTransport transport) : base(GROUP_IMAGE, transport)
        {
        }

        /// <summary>
        /// Sets the largest request (header included) an upload chunk may use.
        /// </summary>
        public void SetUploadMtu(int mtu)
        {
            uploadMtu = mtu;
        }

        public McuMgrImageStateResponse List()
        {
            return Send<McuMgrImageStateResponse>(OP_READ, ID_STATE, null);
        }

        public void List(IMcuMgrCallback<McuMgrImageStateResponse> callback)
        {
            Send(OP_READ, ID_STATE, null, callback);
        }

        /// <summary>
        /// Marks the image with this hash to be tested (swapped in once) on the next reset.
        /// </summary>
        public McuMgrImageStateResponse Test(byte[] hash)
        {
            return Send<McuMgrImageStateResponse>(OP_WRITE, ID_STATE, StatePayload(hash, false));
        }

        public void Test(byte[] hash, IMcuMgrCallback<McuMgrImageStateResponse> callback)
        {
            Send(OP_WRITE, ID_STATE, StatePayload(hash, false), callback);
        }

        /// <summary>
        /// Confirms the image with this hash permanently; a null hash confirms the running image.
        /// </summary>
        public McuMgrImageStateResponse Confirm(byte[] hash)
        {
            return Send<McuMgrImageStateResponse>(OP_WRITE, ID_STATE, StatePayload(hash, true));
        }

        public void Confirm(byte[] hash, IMcuMgrCallback<McuMgrImageStateResponse> callback)
        {
            Send(OP_WRITE, ID_STATE, StatePayload(hash, true), callback);
        }

        public ITransferController ImageUpload(byte[] data, IUploadCallback callback)
        {
            return ImageUpload(data, 0, callback);
        }

        /// <summary>
        /// Starts uploading the image data to the given image number; progress and outcome go to
        /// the callback.
        /// </summary>
        public ITransferController ImageUpload(byte[] data, int image, IUploadCallback callback)
        {
            uploadController = new TransferController(new ImageUploadTransfer(this, data, image, callback));
            uploadController.Start();
            return uploadController;
        }

        public override void Dispose()
        {
            uploadController?.Cancel();
            uploadController = null;
        }

        private static CBORObject StatePayload(byte[] hash, bool confirm)
        {
            CBORObject payload = CBORObject.NewMap();
            if (hash != null)
            {
                payload.Add("hash", hash);
            }
            payload.Add("confirm", confirm);
            return payload;
        }

        /// <summary>
        /// Sends the chunk of data starting at offset, as large as the upload MTU allows.
        /// </summary>
        private McuMgrImageUploadResponse UploadChunk(byte[] data, int offset, int image)
        {
            int chunkLength = MaxChunkLength(data, offset, image);
            if (chunkLength <= 0)
            {
                throw new McuMgrException($"Upload MTU {uploadMtu} too small for an image chunk");
            }

            byte[] chunk = data.Skip(offset).Take(Math.Min(chunkLength, data.Length - offset)).ToArray();
            return Send<McuMgrImageUploadResponse>(OP_WRITE, ID_UPLOAD, UploadPayload(chunk, offset, data.Length, image));
        }

        /// <summary>
        /// The first chunk also tells the image length (and the image number when not 0).
        /// </summary>
        private static CBORObject UploadPayload(byte[] chunk, int offset, int length, int image)
        {
            CBORObject payload = CBORObject.NewMap();
            payload.Add("data", chunk);
            payload.Add("off", offset);
            if (offset == 0)
            {
                payload.Add("len", length);
                if (image > 0)
                {
                    payload.Add("image", image);
                }
            }
            return payload;
        }

        /// <summary>
        /// Largest chunk whose request (header, CBOR map and byte string header) fits the upload
        /// MTU. A CBOR byte string header is 1 byte below 24 bytes, 2 below 256 and 3 above.
        /// </summary>
        private int MaxChunkLength(byte[] data, int offset, int image)
        {
            int emptyRequestLength = McuMgrHeader.HEADER_LENGTH + UploadPayload(new byte[0], offset, data.Length, image).EncodeToBytes().Length;
            int room = uploadMtu - emptyRequestLength;
            int chunkLength = room;
            if (chunkLength >= 24)
            {
                chunkLength = Math.Max(23, room - 1);
            }
            if (chunkLength >= 256)
            {
                chunkLength = Math.Max(255, room - 2);
            }
            return chunkLength;
        }

        /// <summary>
        /// Upload of one image; each Send moves one chunk and takes the next offset from the
        /// device's answer.
        /// </summary>
        private sealed class ImageUploadTransfer : Transfer.Transfer
        {
            private readonly ImageManager manager;
            private readonly int image;
            private readonly IUploadCallback callback;

            public ImageUploadTransfer(ImageManager manager, byte[] data, int image, IUploadCallback callback) : base(data)
            {
                this.manager = manager;
                this.image = image;
                this.callback = callback;
            }

            public override McuMgrResponse Send(int offset)
            {
                McuMgrImageUploadResponse response = manager.UploadChunk(mData, offset, image);
                if (!response.IsSuccess())
                {
                    throw new McuMgrErrorException(response.GetReturnCode());
                }

                mOffset = response.Off;
                return response;
            }

            public override void OnProgressChanged(int current, int total, long timestamp)
            {
                callback?.OnUploadProgressChanged(current, total, timestamp);
            }

            public override void OnFailed(McuMgrException e)
            {
                callback?.OnUploadFailed(e);
            }

            public override void OnCompleted()
            {
                callback?.OnUploadCompleted();
            }

            public override void OnCanceled()
            {
                callback?.OnUploadCanceled();
            }
        }
    }
}
