using PeterO.Cbor;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response
{
    /// <summary>
    /// Response to one download chunk: the data at Off, and on the first chunk the total length.
    /// </summary>
    public class DownloadResponse : McuMgrResponse
    {
        public int Off { get; set; }

        public int Len { get; set; }

        public byte[] Data { get; set; }

        protected override void ReadPayload(CBORObject payload)
        {
            base.ReadPayload(payload);

            CBORObject off = payload["off"];
            if (off != null)
            {
                Off = off.AsInt32Value();
            }
            CBORObject len = payload["len"];
            if (len != null)
            {
                Len = len.AsInt32Value();
            }
            CBORObject data = payload["data"];
            if (data != null)
            {
                Data = data.GetByteString();
            }
        }
    }
}
