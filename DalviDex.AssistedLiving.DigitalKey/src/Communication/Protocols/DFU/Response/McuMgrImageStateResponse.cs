/*
 * Reads the image list of an image state response into ImageSlot objects after the base class has
 * read the common fields. Unexpected shapes are tolerated rather than rejected: a missing or
 * non-array images entry leaves Images null, non-map entries are skipped, and any key missing
 * inside a slot falls back to a default.
 */
using System.Collections.Generic;
using PeterO.Cbor;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response
{
    /// <summary>
    /// Response to an image state read, test or confirm: the images held in the device's slots.
    /// </summary>
    public class McuMgrImageStateResponse : McuMgrResponse
    {
        /// <summary>
        /// The images per slot; null when the response carries no image list.
        /// </summary>
        public ImageSlot[] Images { get; set; }

        public int SplitStatus { get; set; }

        protected override void ReadPayload(CBORObject payload)
        {
            base.ReadPayload(payload);

            CBORObject images = payload["images"];
            // An images entry that is an empty array gives an empty array rather than null, so
            // callers can tell "no list" apart from "empty list".
            if (images != null && images.Type == CBORType.Array)
            {
                var slots = new List<ImageSlot>();
                foreach (CBORObject image in images.Values)
                {
                    if (image.Type == CBORType.Map)
                    {
                        slots.Add(ImageSlot.FromCbor(image));
                    }
                }
                Images = slots.ToArray();
            }

            // When splitStatus is absent the property keeps its default of 0, which looks the same
            // as a 0 the device actually sent.
            CBORObject splitStatus = payload["splitStatus"];
            if (splitStatus != null)
            {
                SplitStatus = splitStatus.AsInt32Value();
            }
        }

        /// <summary>
        /// One image slot of the device and the state of the image in it.
        /// </summary>
        public class ImageSlot
        {
            public int Image { get; set; }
            public int Slot { get; set; }
            /// <summary>
            /// Version and Hash start out empty rather than null, and FromCbor never sets them to
            /// null.
            /// </summary>
            public string Version { get; set; } = string.Empty;
            public byte[] Hash { get; set; } = new byte[0];
            public bool Bootable { get; set; }
            public bool Pending { get; set; }
            public bool Confirmed { get; set; }
            public bool Active { get; set; }
            public bool Permanent { get; set; }

            internal static ImageSlot FromCbor(CBORObject map)
            {
                // Each missing key gives 0, false, an empty string or an empty byte array; for
                // example, a map holding only slot 1 gives Image 0, Slot 1 and every flag false.
                return new ImageSlot
                {
                    Image = map["image"]?.AsInt32Value() ?? 0,
                    Slot = map["slot"]?.AsInt32Value() ?? 0,
                    Version = map["version"]?.AsString() ?? string.Empty,
                    Hash = map["hash"]?.GetByteString() ?? new byte[0],
                    Bootable = map["bootable"]?.AsBoolean() ?? false,
                    Pending = map["pending"]?.AsBoolean() ?? false,
                    Confirmed = map["confirmed"]?.AsBoolean() ?? false,
                    Active = map["active"]?.AsBoolean() ?? false,
                    Permanent = map["permanent"]?.AsBoolean() ?? false
                };
            }
        }
    }
}
