using System.IO;
using SharedCore.Helpers;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    /// <summary>
    /// Loads Intel Hex records into a 64 KiB flash image and emits them as 64-byte records for a
    /// bootloader.
    /// </summary>
    public class PicIntelHexFile : AbstractIntelHexFile
    {
        private const string DEBUG_TAG = nameof(PicIntelHexFile);

        /// <summary>
        /// The loader was successfully updated
        /// </summary>
        public const int ERROR_NO_ERROR = 0;

        /// <summary>
        /// The Intel Hex file contained an addressing conflict which would overwrite itself.
        /// </summary>
        public const int ERROR_OVER_WRITE = -1;

        /// <summary>
        /// No goto instruction was found in the hex file, which means it wont ever run. The system wouldn't run. 
        /// </summary>
        public const int ERROR_NO_GOTO_IN_HEX_FILE = -2;

        /// <summary>
        /// Invalid hex file, certain lines in the file is missing in order to make it a real hex file.
        /// </summary>
        public const int ERROR_NOT_A_VALID_HEX_FILE = -3;

        /// <summary>
        /// Communication with the lock timed out.
        /// </summary>
        public const int ERROR_TIMEOUT = -4;

        /// <summary>
        /// Checksum check failed
        /// </summary>
        public const int ERROR_CHECKSUM = -5;

        /// <summary>
        /// The response from the lock was wrong
        /// </summary>
        public const int ERROR_WRONG_RESPONSE = -6;

        /// <summary>
        /// Image covers addresses 0 to 65535; record addresses beyond this range throw in AddLine.
        /// </summary>
        private readonly int flashSize = 65536;
        private int appStartAddr;
        /// <summary>
        /// Default loader size; the application start is placed this many bytes below the end of
        /// flash.
        /// </summary>
        private int bootLoaderSize = 584;
        private readonly byte[] flashImage;
        /// <summary>
        /// Marks which image bytes came from the hex file; pages without a marked byte are skipped
        /// on output.
        /// </summary>
        private readonly bool[] flashMask;
        private readonly int prevBootLoaderSize = -1;
        private bool isPatched;
        private int currentAddr;

        public PicIntelHexFile(string fileAsBase64)
            : base(fileAsBase64)
        {
            // With the default size, 65536 - 584 = 64952.
            appStartAddr = flashSize - bootLoaderSize;
            flashImage = new byte[flashSize];
            flashMask = new bool[flashSize];
        }

        /// <summary>
        /// The first record is different from Get by variable number
        /// </summary>
        public override byte[] GetFirstRecord()
        {
            // Record layout: zero byte, address high, address low, data length, data, checksum.
            MemoryStream mSLine = new MemoryStream();
            MemoryStream mSBytes = new MemoryStream();
            int address = 0;

            try
            {
                // The first page, addresses 0 to 63, is always sent, whatever its mask says.
                for (int i = address; i < 64; i++)
                {
                    mSBytes.WriteByte(flashImage[i]);
                }
                mSLine.WriteByte((byte)(0));		// Zero Filling
                mSLine.WriteByte((byte)(address / 256));
                mSLine.WriteByte((byte)(address % 256));
                mSLine.WriteByte((byte)(mSBytes.Length));

                mSLine.Write(mSBytes.ToArray(), 0, (int)mSBytes.Length);

                byte[] b = mSLine.ToArray();
                byte checksum = CalcCheckSum(b);

                mSLine.WriteByte(checksum);
            }
            catch (System.Exception e)
            {
                // On failure the partly built record is still returned.
                Logger.Error(DEBUG_TAG, $"Error while trying to get first record. Exception: {e.Message}", e);
            }

            // Next record starts at the second page.
            currentAddr = 64;

            return mSLine.ToArray();
        }

        public override byte[] GetNextRecord()
        {
            MemoryStream mSLine = new MemoryStream();
            MemoryStream mSBytes = new MemoryStream();

            // Skips pages with no loaded bytes.
            while (currentAddr < flashSize && !LoadThisPage(currentAddr))
            {
                currentAddr += 64;
            }

            // Returns an empty array once the end of flash is reached.
            if (currentAddr < flashSize)
            {
                for (int i = 0; i < 64; i++)
                {
                    mSBytes.WriteByte(flashImage[currentAddr + i]);
                }

                try
                {
                    // Same layout as the first record, using the current page address.
                    mSLine.WriteByte((byte)(0));		    // Zero Filling
                    mSLine.WriteByte((byte)(currentAddr / 256));
                    mSLine.WriteByte((byte)(currentAddr % 256));
                    mSLine.WriteByte((byte)(mSBytes.Length));

                    mSLine.Write(mSBytes.ToArray(), 0, (int)mSBytes.Length);

                    byte[] b = mSLine.ToArray();
                    byte checksum = CalcCheckSum(b);

                    mSLine.WriteByte(checksum);
                    // Advances only after a record is fully built.
                    currentAddr += 64;
                }
                catch (System.Exception e)
                {
                    Logger.Error(DEBUG_TAG, $"Error while trying to get next record. Exception: {e.Message}", e);
                }
            }

            return mSLine.ToArray();
        }

        /// <summary>
        /// Counts pages holding at least one loaded byte, matching what GetNextRecord emits after
        /// the first record.
        /// </summary>
        public override int GetNbrOfRecords()
        {
            int nbrOfRecords = 0;

            for (int i = 0; i < flashSize; i += 64)
            {
                if (LoadThisPage(i))
                {
                    nbrOfRecords++;
                }
            }

            return nbrOfRecords;
        }

        public override bool CheckValidFile()
        {
            // The base result is ignored; validity comes only from VerifyData.
            base.CheckValidFile();

            return VerifyData();
        }

        /// <summary>
        /// Moves the first 8 bytes into the loader area and writes a jump to them at address 0.
        /// </summary>
        public override bool PatchFile(int bLoaderSize)
        {
            // Check if already patched to avoid double patching
            if (isPatched)
                return true;

            // Reloads the image from the records so patching starts from the file data.
            if (prevBootLoaderSize != 0)
                VerifyData();

            bootLoaderSize = bLoaderSize;
            // Example with 584: 65536 - 584 = 64952.
            appStartAddr = flashSize - bootLoaderSize;

            // copy the first 8 bytes from the hex flash image to end of flash
            // i.e. after loader
            for (int i = 0; i < 8; i++)
            {
                flashImage[appStartAddr + i] = flashImage[i];
                flashMask[appStartAddr + i] = true;
                // The original start bytes are no longer marked as file data.
                flashMask[i] = false;
            }

            // Example with 584: 64952 / 2 + 4 = 32480.
            int start = appStartAddr / 2 + 4;

            // insert a goto instruction on address 0x0000..0x0005
            flashImage[0] = 0x00;
            flashImage[1] = 0x00;
            flashImage[2] = (byte)(start % 256);
            flashImage[3] = 0xEF;
            flashImage[4] = (byte)(start / 256);
            flashImage[5] = 0xF0;

            // check if boot loader size is as should be
            if (bootLoaderSize == 584)
            {
                for (int i = 0; i < bootLoaderSize - 8; i++)
                {
                    if (flashMask[appStartAddr + 8 + i])
                    {
                        return false;
                    }
                }
            }
            else
            {
                // clear mask in boot loader area since it could just contain 0xff
                for (int i = 0; i < bootLoaderSize - 8; i++)
                {
                    flashMask[appStartAddr + 8 + i] = false;
                }
            }

            // Set only on success, so a failed patch can be tried again.
            isPatched = true;
            return true;

        }

        // Verify loaded data
        private bool VerifyData()
        {
            ClearFlash();

            for (int i = 0; i < Records.Count; i++)
            {
                string line = Records[i];
                if (ValidLine(line))
                {
                    AddLine(line);
                }
                else
                {
                    return false;
                }
            }

            return (PrepareFile());
        }

        private void ClearFlash()
        {
            // Unloaded bytes read back as 0xFF.
            for (int i = 0; i < flashSize; i++)
            {
                flashImage[i] = 0xFF;
                flashMask[i] = false;
            }
        }

        private void AddLine(string s)
        {
            // do not add the ':'
            byte[] b = ByteHelper.HexStringToByteArray(s.Substring(1));
            // Byte values are never negative in C#, so these branches never run.
            int length = ((b[0] < 0) ? (b[0] + 256) : b[0]);
            int high = ((b[1] < 0) ? (b[1] + 256) : b[1]);
            int low = ((b[2] < 0) ? (b[2] + 256) : b[2]);
            // Example: high 0x12, low 0x34 gives 256 * 0x12 + 0x34 = 0x1234.
            int address = (256 * high) + low;

            // Only data records (type 0x00) carry program bytes.
            if (b[3] != 0)
                return;

            for (int i = 0; i < length; i++)
            {
                // Data starts after length, two address bytes and the record type byte.
                flashImage[address + i] = b[4 + i];
                flashMask[address + i] = true;
            }
        }

        // Valid line defined as
        // 1. Starts with a ':'
        // 2. length == stringLength
        // 3. total sum is 0x---00
        private bool ValidLine(string l)
        {
            // Throws on an empty line.
            if (l[0] != ':')
                return (false);

            // do not add the ':'
            string s = l.Substring(1);
            byte[] b = ByteHelper.HexStringToByteArray(s);

            // Length byte plus 5 covers length, address, type, data and checksum bytes.
            int length = b[0] + 5;
            if (length != b.Length)
                return (false);

            int sum = 0;
            for (int i = 0; i < b.Length; ++i)
            {
                int addN = ((b[i] < 0) ? (b[i] + 256) : b[i]);
                sum += addN;
            }
            // All bytes including the checksum must add to a multiple of 256.
            if ((sum % 256) != 0)
                return (false);

            return (true);
        }

        // Check for the 'goto' instruction
        private bool PrepareFile()
        {
            int ll;
            bool found = false;

            // look in the first 8 bytes for a goto to new pic app
            for (int i = 0; i < 8; i++)
            {
                ll = ((flashImage[i] < 0) ? flashImage[i] + 256 : flashImage[i]);

                if (ll == 0xEF)
                {
                    found = true;
                    break;
                }
            }

            // Did not find a goto.. the IC would stall, so..
            if (found == false)
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Two's-complement checksum, so the record and checksum together sum to 0 mod 256.
        /// </summary>
        private byte CalcCheckSum(byte[] b)
        {
            int ll;
            int check_sum = 0;
            for (int i = 0; i < b.Length; i++)
            {
                ll = ((b[i] < 0) ? b[i] + 256 : b[i]);
                check_sum += ll;
            }
            check_sum %= 256;
            // For a sum of 0 this gives 256, which casts to 0.
            check_sum = 256 - check_sum;

            return ((byte)check_sum);
        }

        /// <summary>
        /// True when any of the 64 bytes from addr was loaded; addr must leave 64 bytes before the
        /// end.
        /// </summary>
        private bool LoadThisPage(int addr)
        {
            for (int i = 0; i < 64; i++)
            {
                if (flashMask[addr + i] == true)
                    return (true);
            }

            return (false);
        }
    }
}
