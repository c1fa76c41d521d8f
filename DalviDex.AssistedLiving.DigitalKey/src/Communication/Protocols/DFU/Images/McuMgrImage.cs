using System.Linq;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Utils;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images
{
    /// <summary>
    /// An MCUboot image as sent to the device: the header, the image body and the trailing TLVs,
    /// of which the SHA-256 hash identifies the image in the device's slots.
    /// </summary>
    public class McuMgrImage
    {
        public const int IMG_HASH_LEN = 32;

        /// <summary>
        /// TLV info magic of the (unprotected) TLV area and of the protected TLV area.
        /// </summary>
        private const int IMAGE_TLV_INFO_MAGIC = 0x6907;
        private const int IMAGE_TLV_PROT_INFO_MAGIC = 0x6908;
        private const int IMAGE_TLV_SHA256 = 0x10;
        private const int TLV_INFO_LENGTH = 4;
        private const int TLV_ENTRY_HEADER_LENGTH = 4;

        private readonly byte[] mData;
        private readonly McuMgrImageHeader mHeader;
        private readonly byte[] mHash;

        public McuMgrImage(byte[] data)
        {
            mData = data;
            mHeader = McuMgrImageHeader.FromBytes(data);
            mHash = ReadHash(data, mHeader);
        }

        /// <exception cref="McuMgrException">when the bytes are not an MCUboot image with a hash.</exception>
        public static McuMgrImage FromBytes(byte[] data)
        {
            return new McuMgrImage(data);
        }

        public byte[] GetData()
        {
            return mData;
        }

        public McuMgrImageHeader GetHeader()
        {
            return mHeader;
        }

        public byte[] GetHash()
        {
            return mHash;
        }

        /// <summary>
        /// The TLV area starts right after the image body; a protected TLV area, when present,
        /// comes first and is skipped.
        /// </summary>
        private static byte[] ReadHash(byte[] data, McuMgrImageHeader header)
        {
            int offset = header.GetHdrSize() + header.GetImgSize();

            if (offset + TLV_INFO_LENGTH <= data.Length
                && ByteUtil.ByteArrayToUnsignedInt(data, offset, Endian.LITTLE, 2) == IMAGE_TLV_PROT_INFO_MAGIC)
            {
                offset += ByteUtil.ByteArrayToUnsignedInt(data, offset + 2, Endian.LITTLE, 2);
            }

            if (offset + TLV_INFO_LENGTH > data.Length
                || ByteUtil.ByteArrayToUnsignedInt(data, offset, Endian.LITTLE, 2) != IMAGE_TLV_INFO_MAGIC)
            {
                throw new McuMgrException("Image TLV info not found");
            }

            int end = offset + ByteUtil.ByteArrayToUnsignedInt(data, offset + 2, Endian.LITTLE, 2);
            offset += TLV_INFO_LENGTH;

            while (offset + TLV_ENTRY_HEADER_LENGTH <= end && offset + TLV_ENTRY_HEADER_LENGTH <= data.Length)
            {
                int type = ByteUtil.ByteToUnsignedInt(data[offset]);
                int length = ByteUtil.ByteArrayToUnsignedInt(data, offset + 2, Endian.LITTLE, 2);
                int valueOffset = offset + TLV_ENTRY_HEADER_LENGTH;

                if (type == IMAGE_TLV_SHA256 && length == IMG_HASH_LEN && valueOffset + length <= data.Length)
                {
                    return data.Skip(valueOffset).Take(length).ToArray();
                }

                offset = valueOffset + length;
            }

            throw new McuMgrException("Image hash (SHA-256 TLV) not found");
        }
    }
}
