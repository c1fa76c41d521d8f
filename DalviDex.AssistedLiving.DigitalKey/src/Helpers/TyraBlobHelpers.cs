using System;
using System.Linq;
using SharedCore.Helpers;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Helpers
{
    /// <summary>
    /// Reads version fields from Tyra properties data and merges a parameter file into the lock's
    /// parameter area, where byte 0 is the parameter version and byte 1 the force-update flag.
    /// </summary>
    internal static class TyraBlobHelpers
    {
        /// <summary>
        /// The index of the STM32 lock software version in the data of a Tyra properties read command.
        /// </summary>
        private const int STM32_LOCK_VERSION_INDEX = 3;

        /// <summary>
        /// The index of the LPC bootloader software version in the data of a Tyra properties read command.
        /// </summary>
        private const int LPC_BOOTLOADER_VERSION_INDEX = 13;

        /// <summary>
        /// The index of the update flag in the parameter area
        /// </summary>
        private const int FORCE_UPDATE_FLAG_INDEX = 1;

        /// <summary>
        /// Decodes the lock version from data, beginning at index 3.
        /// </summary>
        internal static SharedCore.Model.SoftwareVersion ExtractLockVersionFromPropertiesData(byte[] propertiesData)
        {
            return SharedCore.Model.SoftwareVersion.Build(propertiesData, STM32_LOCK_VERSION_INDEX, true);
        }

        /// <summary>
        /// Decodes the LPC bootloader version from data, beginning at index 13.
        /// </summary>
        internal static SharedCore.Model.SoftwareVersion ExtractBootloaderVersionFromPropertiesData(byte[] propertiesData)
        {
            return SharedCore.Model.SoftwareVersion.Build(propertiesData, LPC_BOOTLOADER_VERSION_INDEX, false);
        }

        /// <summary>
        /// Determine if the parameters need to be updated
        /// </summary>
        /// <returns>True, if need to be updated</returns>
        /// <param name="inParameters">The input parameters form the lock.</param>
        /// <param name="parameterFile">The <see cref="ParameterFile"/> with the updated paramters</param>
        internal static bool ShouldUpdateParameters(byte[] inParameters, ParameterFile parameterFile)
        {
            // inParameters must hold at least two bytes.
            int localParamVersion = ByteHelper.ByteToInt(inParameters[0]);
            int updateFlagValue = ByteHelper.ByteToInt(inParameters[FORCE_UPDATE_FLAG_INDEX]);
            // Any non-zero flag byte forces an update, even when the file version is not newer.
            bool updateForced = updateFlagValue > 0;
            if (parameterFile.Version > localParamVersion || updateForced)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the parameter area based on the input parameter and a new parameter file
        /// </summary>
        /// <returns>The new paramter area as a byte array.</returns>
        /// <param name="inParameters">In parameters.</param>
        /// <param name="parameterFile">Parameter file.</param>
        internal static byte[] CreateParameterArea(byte[] inParameters, ParameterFile parameterFile)
        {
            var parameters = parameterFile.Parameters;
            int localParamVersion =  ByteHelper.ByteToInt(inParameters[0]);
            int updateFlagValue = ByteHelper.ByteToInt(inParameters[FORCE_UPDATE_FLAG_INDEX]);
            bool updateForced = updateFlagValue > 0;
            foreach (LockParameter parameter in parameters)
            {
                // Parameters whose position lies beyond the lock's area are skipped.
                if (parameter.Position < inParameters.Length)
                {
                    // Options 2 is always written; options 1 only when no update is forced; other
                    // values are never written.
                    if (parameter.Options == 2 || parameter.Options == 1 && !updateForced)
                    {
                        // Positions 9 and 18 hold two-byte values, so position + 1 must also lie
                        // inside the array.
                        if (parameter.Position == 9 || parameter.Position == 18)
                        {
                            byte[] shortArray = ByteHelper.ShortToByteArray(parameter.Value);
                            inParameters[parameter.Position] = shortArray[0];
                            inParameters[parameter.Position + 1] = shortArray[1];
                        }
                        else
                        {
                            inParameters[parameter.Position] = (byte)parameter.Value;
                        }
                    }
                }
            }

            // A stored version of 255 resets to 0 rather than taking the file version.
            if (localParamVersion >= 255)
            {
                inParameters[0] = 0;
            }
            else
            {
                // During a forced update the version byte is left unchanged.
                if (!updateForced)
                {
                    inParameters[0] = (byte) parameterFile.Version;
                }
            }

            // The input array is changed in place and the same array is returned.
            return inParameters;
        }
    }
}
