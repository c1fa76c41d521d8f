/*
 * Turns a raw EE data byte array into smaller byte sequences and a firmware version, and merges a
 * parameter file into a parameter block whose byte 0 holds its version and byte 63 its checksum.
 * GetCounters and GetLockData copy fixed offsets in a fixed order. ShouldUpdateParameters and
 * CreateParameterArea both treat a stored version of 200 as a force flag, and CreateParameterArea
 * changes the passed array in place and returns that same array.
 */
using SharedCore.Helpers;
using SharedCore.Model;
using System;
using System.Collections.Generic;
using System.IO;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Helpers {
    /// <summary>
    ///     Helpers and converters for the BLOB to structured data and back.
    /// </summary>
    internal static class HaraldBlobHelpers {

        /// <summary>
        /// Output is 15 bytes: the byte at offset 1, then seven 2-byte pairs taken out of address
        /// order (6, 10, 8, 12, 19, 21, 14). This order defines the output layout, so moving one
        /// write shifts every later field. eeData needs at least 23 bytes, or Write throws.
        /// </summary>
        internal static byte[] GetCounters(byte[] eeData) {
            var result = new MemoryStream();

            byte closedCounterPosition = 1;

            result.Write(eeData, closedCounterPosition, 1);

            result.Write(eeData, 6, 2);
            result.Write(eeData, 10, 2);
            result.Write(eeData, 8, 2);
            result.Write(eeData, 12, 2);
            result.Write(eeData, 19, 2);
            result.Write(eeData, 21, 2);
            result.Write(eeData, 14, 2);

            return result.ToArray();
        }

        /// <summary>
        /// Produces 6 single bytes from offsets 0, 1, 2, 16, 17 and 18, so eeData needs at least 19
        /// bytes.
        /// </summary>
        internal static byte[] GetLockData(byte[] eeData) {
            var result = new MemoryStream();

            const int CLOCK = 0;
            const int LOWER_AND_HIGH_POWER = 1;
            const int MIDDLE_POWER_BYTE = 2;
            const int LAST_BUTTON_ACTION = 16;
            const int LAST_KEY_USED = 17;
            const int ADMIN_CODE = 18;

            result.Write(eeData, CLOCK, 1);
            result.Write(eeData, LOWER_AND_HIGH_POWER, 1);
            result.Write(eeData, MIDDLE_POWER_BYTE, 1);
            result.Write(eeData, LAST_BUTTON_ACTION, 1);
            result.Write(eeData, LAST_KEY_USED, 1);
            result.Write(eeData, ADMIN_CODE, 1);

            return result.ToArray();
        }

        /// <summary>
        ///     Gets the lock version out of the given Harald-EEData blob.
        /// </summary>
        /// <param name="eeData">The Harald EE data blob.</param>
        /// <returns>Lock firmware version</returns>
        internal static SoftwareVersion ExtractLockVersionFromEEData(byte[] eeData) {
            var lockFirmwareVersion = new SoftwareVersion();

            // For null input or input shorter than 5 bytes, the default-constructed version is
            // returned unchanged.
            if (eeData != null && eeData.Length >= 5) {
                var major = Convert.ToInt32(eeData[HaraldEEDataPositions.SWMajor]);
                var minor = Convert.ToInt32(eeData[HaraldEEDataPositions.SWMinor]);
                const int revision = 0;

                lockFirmwareVersion.Major = major;
                lockFirmwareVersion.Minor = minor;
                lockFirmwareVersion.Revision = revision;
            }

            return lockFirmwareVersion;
        }

        internal static bool ShouldUpdateParameters(byte[] inParameters, ParameterFile parameterFile) {
            var inParameterVersion = ByteHelper.ByteToInt(inParameters[0]);
            // A stored version of 200 forces the update whatever the file version is. Otherwise
            // stored 3 with file 4 returns true, and stored 4 with file 4 returns false.
            var force = ((inParameterVersion == 200) ? true : false);

            if (parameterFile.Version > inParameterVersion || force) {
                return true;
            }
            return false;
        }


        internal static byte[] CreateParameterArea(byte[] inParameters, ParameterFile parameterFile) {

            List<LockParameter> parameterList = parameterFile.Parameters;
            var inParameterVersion = ByteHelper.ByteToInt(inParameters[0]);
            var force = ((inParameterVersion == 200) ? true : false);

            foreach (LockParameter parameter in parameterList) { 
                // Parameters with Options 2 are always written, and those with Options 1 only when
                // not forced. Any other Options value is ignored.
                if (parameter.Options == 2) {
                    inParameters[parameter.Position] = (byte)parameter.Value;
                } else if (parameter.Options == 1 && force == false) {
                    inParameters[parameter.Position] = (byte)parameter.Value;
                }
            }

            // A stored 255 wraps to 0. When forced, byte 0 keeps 200, so the force marker stays in
            // place.
            if (inParameterVersion >= 255) {
                inParameters[0] = (byte)0x00;
            } else{
                if (force == false) {
                    inParameters[0] = (byte)parameterFile.Version;
                }  
            }

            // Sums bytes 0–62 modulo 256 and stores 255 minus that sum. A sum of 300 gives 44, so
            // byte 63 becomes 211, and all 64 bytes then add up to 255 modulo 256.
            var checksum = 0;
            int value;
            for (int i=0; i < 63; i++) {
                value = ByteHelper.ByteToInt(inParameters[i]);
                checksum += value;
            }
            checksum = checksum % 256;
            inParameters[63] = (byte)(255 - checksum);

            return inParameters;
        }
    }
}
