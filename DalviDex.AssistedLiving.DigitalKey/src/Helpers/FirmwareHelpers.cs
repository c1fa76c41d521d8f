using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SharedCore.Logging;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Helpers {
    /// <summary>
    /// Filename rules, firmware selection and upgrade eligibility for locks; every regex here
    /// matches case-insensitively.
    /// </summary>
    public static class FirmwareHelpers {

        private const string DEBUG_TAG = nameof(FirmwareHelpers);

        #region RegexPatterns

        private const string ContentTypeRegex = "(APP|BOOT)";
        private const string FirmwareVersionRegex = @"([Vv](\d)+\.(\d)+\.(\d)+)";
        private const string BootloaderVersionRegex = @"[Vv](\d)+\.(\d)+\.(\d)+\.";
        /// <summary>
        /// The empty alternative makes the bundled bootloader suffix optional, so
        /// "APP_X_V1.2.3.hex" and "APP_X_V1.2.3_BOOT_V1.0.0.hex" both match.
        /// </summary>
        private const string BundledBootloaderVersionRegex = @"(_BOOT_[Vv](\d)+\.(\d)+\.(\d)+|)";
        /// <summary>
        /// The dot is unescaped, so it matches any character before "hex" or "bin".
        /// </summary>
        private const string FileEndingRegex = "(.hex|.bin)";

        #endregion

        public enum FirmwareVersionCategory {
            Application,
            Bootloader
        }

        /// <summary>Extracts the firmware content type encoded in the given filename.</summary>
        /// <param name="filename">The firmware file name.</param>
        /// <returns>Firmware content type.</returns>
        public static FirmwareContentType ExtractFirmwareContentType(string filename) {
            // The bundled check must run before the plain "APP_" check, which would otherwise also
            // catch bundled files.
            if (filename.StartsWith("APP_", StringComparison.OrdinalIgnoreCase)
                && filename.Contains("BOOT_", StringComparison.OrdinalIgnoreCase))
                return FirmwareContentType.BootloaderBundledFirmware;

            if (filename.StartsWith("APP_", StringComparison.OrdinalIgnoreCase))
                return FirmwareContentType.Firmware;

            if (filename.StartsWith("BOOT_", StringComparison.OrdinalIgnoreCase))
                return FirmwareContentType.BootloaderOnly;

            // Backward compatibility
            return FirmwareContentType.Unknown;
        }

        /// <summary>Checks if the given firmware filename is compliant with the standard firmware filename.</summary>
        /// <param name="filename">The firmware filename to check.</param>
        /// <returns>True if given firmware is compliant.</returns>
        public static bool IsCompliantFirmware(string filename) {
            // The model alternatives are built from every LockModelType name, so a new enum member
            // becomes a valid filename model without further changes.
            var fileEndings = new StringBuilder().AppendJoin("|", Enum.GetNames(typeof(LockModelType)));
            var fileNameRegex = new Regex($"^{ContentTypeRegex}_({fileEndings})_{FirmwareVersionRegex}{BundledBootloaderVersionRegex}{FileEndingRegex}$", RegexOptions.IgnoreCase);

            return fileNameRegex.IsMatch(filename);
        }

        /// <summary>Filters out firmwares in list that not comply with the lock model or major software version.</summary>
        /// <param name="firmwares">Firmware list to filter.</param>
        /// <param name="lockObject">The lock object.</param>
        /// <returns>Firmware list of firmwares that comply with lock model or software version.</returns>
        public static List<FirmwareFile> FilterLockCompliantFirmwares(List<FirmwareFile> firmwares, Lock lockObject) {
            var result = new List<FirmwareFile>();
            var lockModel = lockObject.GetLockModel(null);
            var lockMajorVersion = lockObject.SoftwareVersion.Major;

            Logger.Info(DEBUG_TAG, $"Extracted filtering params: lock model: {lockModel.ToString()}, version major: {lockMajorVersion.ToString()}");

            // An unknown model never yields firmware, so the list comes back empty.
            if (lockModel == LockModelType.UNKNOWN) return result;

            Logger.Info(DEBUG_TAG, $"Filtering {firmwares.Count.ToString()} firmwares for compliance with lockObject {lockObject}");

            foreach (var firmware in firmwares) {
                if (InnerFilterLockCompliantFirmware(firmware, lockObject, lockModel, lockMajorVersion))
                    result.Add(firmware);
            }

            return result;
        }

        /// <summary>Filters out firmware in list that not comply with the lock model or major software version.</summary>
        /// <param name="firmware">Firmware to filter.</param>
        /// <param name="lockObject">The lock object.</param>
        /// <returns>True if the given firmware complies with lock model or software version.</returns>
        public static bool FilterLockCompliantFirmware(FirmwareFile firmware, Lock lockObject) {

            var lockModel = lockObject.GetLockModel(null);
            var lockMajorVersion = lockObject.SoftwareVersion.Major;

            if (lockModel == LockModelType.UNKNOWN) return false;

            return InnerFilterLockCompliantFirmware(firmware, lockObject, lockModel, lockMajorVersion);
        }

        /// <summary>Returns true if the lock can be upgraded with provided firmware.</summary>
        /// <param name="lockObject">The lock object.</param>
        /// <param name="bluetoothManager">The bluetooth manager.</param>
        /// <param name="version">The current version, use only for edge cases when H4 versions dictate a temporary and local change of the firmware version.</param>
        public static bool SupportsFirmwareUpgrade(Lock lockObject, IBluetoothManager bluetoothManager, SoftwareVersion version = null) {

            if (lockObject == null) return false;

            if (lockObject.ExtractDefaultLockTransport(bluetoothManager) == LockTransportType.Unknown) return false;

            LockModelType lockModel = lockObject.GetLockModel(version);
            var softwareVersion = lockObject.SoftwareVersion;

            // by default current firmware version is the version inside lockObject
            // but in case we have a H4 lock, we may need to update the version in case the try device firmware flash has failed and we need
            // to fake that we are still on old version to force a correct firmware upgrade
            if (version != null) softwareVersion = version;

            // A guarded case that returns false only blocks the upgrade when its condition holds;
            // otherwise the model falls through to default and is allowed.
            switch (lockModel) {
                // Upgrading H4 via Bootloader only is unstable and therefore disabled due to the long range of possible H3 lock firmware versions.
                case LockModelType.KE380_T4 when !(softwareVersion.Major > 13 || softwareVersion.Minor >= 48):
                case LockModelType.ME08_T4 when !(softwareVersion.Major > 1 || softwareVersion.Minor >= 52):
                    return false;
                // T6 models are blocked only when the upgrade transport is BLE; other transports
                // fall to default.
                case LockModelType.KE380_T6 when lockObject.ExtractUpgradeLockTransport(bluetoothManager) == LockTransportType.BLE:
                case LockModelType.ME08_T6 when lockObject.ExtractUpgradeLockTransport(bluetoothManager) == LockTransportType.BLE:
                case LockModelType.KE330_H2 when !(softwareVersion.Major > 5 || softwareVersion.Minor >= 47):
                // These H2 models can never be upgraded.
                case LockModelType.KE300_H2:
                case LockModelType.KE301_H2:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>Extracts the Lock model from the Firmware filename.</summary>
        /// <param name="firmwareFile">The firmware file.</param>
        /// <returns></returns>
        public static string ExtractModel(FirmwareFile firmwareFile) {
            var fileEndings = new StringBuilder().AppendJoin("|", Enum.GetNames(typeof(LockModelType)));
            // The pattern is an unanchored alternation in enum order, so when one model name is
            // contained in another, the first listed alternative found at the earliest position
            // wins.
            var fileNameRegex = new Regex(fileEndings.ToString(), RegexOptions.IgnoreCase);
            var extractedGroup = fileNameRegex.Match(firmwareFile.Name);
            if (extractedGroup.Success)
                return extractedGroup.Value;
            return string.Empty;
        }


        /// <summary>Gets the version out of the firmware filename.</summary>
        /// <param name="firmwareFile">The firmware file.</param>
        /// <returns></returns>
        public static SoftwareVersion ExtractFirmwareVersion(FirmwareFile firmwareFile) {
            var regex = new Regex(FirmwareVersionRegex, RegexOptions.IgnoreCase);
            var extractedGroup = regex.Match(firmwareFile.Name);
            if (extractedGroup.Success) {
                var versionString = extractedGroup.Value;
                // The slice drops the leading V or v, so "V13.48.2" is built from "13.48.2".
                return SoftwareVersion.Build(versionString[1..]);
            }

            // With no version in the name, a default SoftwareVersion is returned rather than null.
            return new SoftwareVersion();
        }


        /// <summary>Gets the version out of the firmware filename.</summary>
        /// <param name="firmwareFileName">The firmware filename</param>
        /// <param name="category">The firmware category</param>
        /// <returns></returns>
        public static SoftwareVersion ExtractFirmwareVersion(string firmwareFileName, FirmwareVersionCategory category) {
            if (category == FirmwareVersionCategory.Application) {
                // This tests only for "APP" anywhere in the name, not a prefix.
                var isApplication = new Regex(@"(APP)", RegexOptions.IgnoreCase);
                if (isApplication.Match(firmwareFileName).Success) {
                    var regex = new Regex(FirmwareVersionRegex, RegexOptions.IgnoreCase);
                    var extractedGroup = regex.Match(firmwareFileName);
                    if (extractedGroup.Success) {
                        var versionString = extractedGroup.Value;
                        return SoftwareVersion.Build(versionString[1..]);
                    }
                }
            } else {
                var isBootloader = new Regex(@"(BOOT)", RegexOptions.IgnoreCase);
                if (isBootloader.Match(firmwareFileName).Success) {
                    // This pattern requires a trailing dot after the third number, so
                    // "BOOT_V1.2.3.bin" yields "1.2.3." before Build.
                    var regex = new Regex(BootloaderVersionRegex, RegexOptions.IgnoreCase);
                    var extractedGroup = regex.Match(firmwareFileName);
                    if (extractedGroup.Success) {
                        var versionString = extractedGroup.Value;
                        return SoftwareVersion.Build(versionString[1..]);
                    }
                }
            }

            return new SoftwareVersion();
        }

        /// <summary>Checks if the firmware is in the list of preferred and supported firmwares for critical firmware upgrade</summary>
        /// <returns>Indicated if firmware is critical and can be skipped</returns>
        public static bool SupportsCriticalFirmwareUpgrade(Lock lockObject, SoftwareVersion currentLockFirmwareVersion, IBluetoothManager bluetoothManager) {
            // The supplied version overrides the lock's stored version for the eligibility check.
            if (!SupportsFirmwareUpgrade(lockObject, bluetoothManager, currentLockFirmwareVersion)) {
                Logger.Info(DEBUG_TAG, $"Lock: {lockObject.SerialNumber} dosnt support firmware upgrade, hase FW-Version: {currentLockFirmwareVersion}.");
                return false;
            }

            // Only majors 9, 5 and 13 at their minimum minors qualify; every other major returns
            // false.
            if (currentLockFirmwareVersion.Major == 9 && currentLockFirmwareVersion.Minor >= 41)
                return true;

            if (currentLockFirmwareVersion.Major == 5 && currentLockFirmwareVersion.Minor >= 47)
                return true;

            if (currentLockFirmwareVersion.Major == 13 && currentLockFirmwareVersion.Minor >= 48)
                return true;

            return false;
        }

        private static bool InnerFilterLockCompliantFirmware(FirmwareFile firmware, Lock lockObject, LockModelType lockModel, int lockMajorVersion) {

            // Unlike IsCompliantFirmware, only the lock's own model is accepted here.
            var fileNameRegex = new Regex($"^{ContentTypeRegex}_({lockModel})_{FirmwareVersionRegex}{BundledBootloaderVersionRegex}{FileEndingRegex}$", RegexOptions.IgnoreCase);

            if (!fileNameRegex.IsMatch(firmware.Name))
                return false;

            // Bootloader-only files are allowed only on locks with B3FotaSupported set.
            if (firmware.ContentType == FirmwareContentType.BootloaderOnly && !lockObject.B3FotaSupported)
                return false;

            if (firmware.ContentType == FirmwareContentType.Firmware ||
                firmware.ContentType == FirmwareContentType.BootloaderBundledFirmware) {
                var firmwareVersion = ExtractFirmwareVersion(firmware);
                if (!firmwareVersion.IsValid)
                    return false;

                // Application firmware must share the lock's major version; bootloader-only files
                // skip this check.
                if (firmwareVersion.Major != lockMajorVersion)
                    return false;

            }

            return true;
        }

    }
}
