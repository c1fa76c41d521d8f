using PeterO.Cbor;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response
{
    /// <summary>
    /// Response to one image upload chunk: the offset the device expects next.
    /// </summary>
    public class McuMgrImageUploadResponse : McuMgrResponse
    {
        public int Off { get; set; }

        protected override void ReadPayload(CBORObject payload)
        {
            base.ReadPayload(payload);

            CBORObject off = payload["off"];
            if (off != null)
            {
                Off = off.AsInt32Value();
            }
        }
    }
}
