/*
 * Defines the exception for digital-key failures. It carries a DigitalKeyErrorCode, a minor code
 * and a message, and turns them into user-facing text. Every constructor feeds the four-argument
 * public constructor, which stores the enum as an int in the shared error-code base class.
 * ResolveErrorMessage first looks the code up in a fixed table of resource strings. If the code is
 * not in the table, it uses a switch that adds the major and minor codes. Serialization adds no
 * fields of its own, because the lookup table is marked NonSerialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;
using SharedCore.Exceptions;
using SharedResources.Resources;

namespace DalviDex.AssistedLiving.DigitalKey.Exceptions
{
    /// <summary>
    /// The base class holds ErrorCode and MinorErrorCode as plain values, so this type casts the
    /// enum in and out at its edges.
    /// </summary>
    [Serializable]
    public sealed class DigitalKeyException : AbstractEnumErrorCodeException<DigitalKeyErrorCode>
    {
        /// <summary>
        /// A message alone gets the Unknown code and minor code 0, so ResolveErrorMessage falls to
        /// its default branch for this case.
        /// </summary>
        public DigitalKeyException(string message)
            : this(DigitalKeyErrorCode.Unknown, 0, message)
        {
        }

        /// <summary>
        /// When no message is given, the enum name from ToString() becomes the message, and the
        /// minor code defaults to 0.
        /// </summary>
        public DigitalKeyException(DigitalKeyErrorCode errorCode)
            : this(errorCode, 0, errorCode.ToString())
        {
        }

        /// <summary>
        /// Passes a null inner exception explicitly, so this overload differs from the two-argument
        /// form only in the minor code.
        /// </summary>
        public DigitalKeyException(DigitalKeyErrorCode errorCode, int minorErrorCode)
            : this(errorCode, minorErrorCode, errorCode.ToString(), null)
        {
        }

        public DigitalKeyException(DigitalKeyErrorCode errorCode, string message)
            : this(errorCode, 0, message, null)
        {
        }

        public DigitalKeyException(DigitalKeyErrorCode errorCode, string message, Exception innerException)
            : this(errorCode, 0, message, innerException)
        {
        }

        public DigitalKeyException(DigitalKeyErrorCode errorCode, int minorErrorCode, string message)
            : this(errorCode, minorErrorCode, message, null)
        {
        }

        /// <summary>
        /// The message is again the enum name, so the default branch of ResolveErrorMessage would
        /// show that name followed by the codes.
        /// </summary>
        public DigitalKeyException(DigitalKeyErrorCode errorCode, int minorErrorCode, Exception innerException)
            : this(errorCode, minorErrorCode, errorCode.ToString(), innerException)
        {
        }

        public DigitalKeyException(DigitalKeyErrorCode errorCode, Exception innerException)
            : this(errorCode, 0, errorCode.ToString(), innerException)
        {
        }

        /// <summary>
        /// The field initializer runs in every constructor that calls base, including the
        /// deserialization one, so the table exists again after a round trip even though it is not
        /// serialized. Several codes share one resource string. For example,
        /// IncompatibleLockTransport reuses the text for DeviceDontSupportLockTransport.
        /// LegacyFirmwareUpgradeFailed joins two strings with a line break.
        /// </summary>
        [NonSerialized]
        private readonly Dictionary<DigitalKeyErrorCode, string> DigitalKeyExceptionErrorCodeMappings =
            new Dictionary<DigitalKeyErrorCode, string>
            {
                { DigitalKeyErrorCode.BluetoothConnectionFailed, SharedResource.ExceptionBluetoothConnectionFailed },
                { DigitalKeyErrorCode.BluetoothConnectionLost, SharedResource.ExceptionBluetoothConnectionLost },
                { DigitalKeyErrorCode.MissingAccess, SharedResource.ExceptionMissingAccess },
                { DigitalKeyErrorCode.DeviceDontSupportLockTransport, SharedResource.ExceptionDeviceDontSupportLockTransport },
                { DigitalKeyErrorCode.DeviceDontSupportLockProtocol, SharedResource.ExceptionDeviceDontSupportLockProtocol },
                { DigitalKeyErrorCode.IncompatibleLockTransport, SharedResource.ExceptionDeviceDontSupportLockTransport },
                { DigitalKeyErrorCode.LockOperationPermissionMissing, SharedResource.ExceptionLockOperationPermissionMissing },
                { DigitalKeyErrorCode.MissingAccessByLockAccessSchedule, SharedResource.TextLockAccessDeniedBySchedule },
                { DigitalKeyErrorCode.MissingAccessByLockAccessScheduleTimeValidationFailed, SharedResource.TextLockAccessDeniedByNoTimeCheck },
                { DigitalKeyErrorCode.FirmwareFileNotSupported, SharedResource.ExceptionFirmwareFileIsNotSupported },
                { DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed, $"{SharedResource.ExceptionFirmwareUpgradeFailed}{Environment.NewLine}{SharedResource.TextFirmwareUpgradeRebootLockWhenInTroubleHeader}" },
                { DigitalKeyErrorCode.B3FotaFirmwareUpgradeFailed, SharedResource.ExceptionFirmwareUpgradeFailed },
                { DigitalKeyErrorCode.FailedSettingBootMode, SharedResource.ExceptionFailedSettingBootMode },
                { DigitalKeyErrorCode.MissingLock, SharedResource.ExceptionLockIsMissing },
                { DigitalKeyErrorCode.FirmwareUpgradeFailed, SharedResource.ExceptionFirmwareUpgradeFailed },
                { DigitalKeyErrorCode.BluetoothLockControlUnlockFailed, SharedResource.ExceptionBluetoothLockControlUnlockFailed },
                { DigitalKeyErrorCode.BluetoothLockControlLockFailed, SharedResource.ExceptionBluetoothLockControlLockFailed },
                { DigitalKeyErrorCode.BluetoothLockControlFailed, SharedResource.ExceptionBluetoothLockControlFailed }
            };

        // This constructor must be public
        public DigitalKeyException(DigitalKeyErrorCode errorCode, int minorErrorCode, string message, Exception innerException) : base((int)errorCode, minorErrorCode, message, innerException)
        {
            // Empty
        }

        /// <summary>
        /// Rebuilds only what the base stores, because this type adds no serialized state.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private DigitalKeyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Empty
        }

        /// <summary>
        /// Only forwards to the base, matching the deserialization constructor above.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Reverses the cast made in the public constructor, so a code stored as an int comes back
        /// as the same enum member.
        /// </summary>
        public override DigitalKeyErrorCode GetEnumErrorCode()
        {
            return (DigitalKeyErrorCode)ErrorCode;
        }

        /// <summary>
        /// Codes in the table return their resource text unchanged, with no codes appended. All
        /// other codes get the major and minor numbers added.
        /// </summary>
        [SuppressMessage("ReSharper", "SwitchStatementHandlesSomeKnownEnumValuesWithDefault")]
        public override string ResolveErrorMessage()
        {
            // Dictionary first
            if (DigitalKeyExceptionErrorCodeMappings.ContainsKey(GetEnumErrorCode()))
            {
                return DigitalKeyExceptionErrorCodeMappings[GetEnumErrorCode()];
            }

            // Now switch statement
            switch (GetEnumErrorCode())
            {
                // For BluetoothWriteFailed with minor code 3, the result is the resource text
                // followed by "(N.3)", where N is the stored ErrorCode value.
                case DigitalKeyErrorCode.BluetoothWriteFailed:
                    return $"{SharedResource.ExceptionBluetoothWriteFailed} ({ErrorCode}.{MinorErrorCode})";
                case DigitalKeyErrorCode.BluetoothReadFailed:
                    return $"{SharedResource.ExceptionBluetoothReadFailed} ({ErrorCode}.{MinorErrorCode})";
                case DigitalKeyErrorCode.BluetoothDeviceNotFound:
                    return $"{SharedResource.ExceptionFirmwareUpgradeFailed} ({ErrorCode}.{MinorErrorCode})";
                case DigitalKeyErrorCode.InstallBlacklistFailed:
                    return $"{SharedResource.ExceptionInstallBlacklistFailed} ({ErrorCode}.{MinorErrorCode})";
                case DigitalKeyErrorCode.BluetoothCommandTimeout:
                    return $"{SharedResource.ExceptionBluetoothCommandTimeout} ({ErrorCode}.{MinorErrorCode})";
                case DigitalKeyErrorCode.BluetoothLockControlEventFailed:
                    return $"{SharedResource.ExceptionBluetoothLockControlEventFailed} ({ErrorCode}.{MinorErrorCode})";
                // Here the codes follow the text after a space, with no parentheses around them.
                case DigitalKeyErrorCode.LockBatteryCriticalForTooLong:
                    return $"{SharedResource.ExceptionBatteryCriticalForTooLong} {ErrorCode}.{MinorErrorCode}";
                // Any code not handled above, including Unknown, falls back to the exception's own
                // Message with the codes appended in parentheses.
                default:
                    return $"{this.Message} ({ErrorCode}.{MinorErrorCode})";
            }
        }
    }
}
