using System;
using SharedCore.Exceptions;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    /// <summary>
    /// Edits the lock's raw parameter block in place, byte offsets differing by protocol; setters
    /// change the caller's array.
    /// </summary>
    public class LockParametersConfiguration
    {
        public const short LOCKSMITH = 200;
        private readonly byte[] parameters;

        public Lock Lock { get; }
        public LockProperties Properties { get; }

        public LockParametersConfiguration(byte[] parameters, LockProperties properties, Lock lockObject)
        {
            this.parameters = parameters;
            Properties = properties;
            Lock = lockObject;
        }

        /// <summary>
        /// For Kiwa the checksum in byte 63 is recomputed on every call, so edits made through the
        /// setters are covered; the array needs at least 64 bytes.
        /// </summary>
        public byte[] GetParameters()
        {
            if (Lock.Protocol == LockProtocolType.Harald)
            {
                parameters[63] = (byte)CalcChecksum();
            }

            return parameters;
        }

        /// <summary>
        /// One's-complement byte sum over bytes 0..62: a sum of 300 gives 300 % 256 = 44, then 255
        /// - 44 = 211.
        /// </summary>
        private int CalcChecksum()
        {
            int byteValue;
            int checksum = 0;

            for (int i = 0; i < 63; i++)
            {
                // Bytes are never negative in C#, so this branch never adds 256.
                byteValue = parameters[i] < 0 ? parameters[i] + 256 : parameters[i];
                checksum += byteValue;
            }

            checksum %= 256;
            checksum = 255 - checksum;

            return checksum;
        }

        public short BrakePWMValue
        {
            // Setters store only the low byte, so 300 is written as 44.
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? 2 : 3]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? 2 : 3] = (byte)value; }
        }
        public short BrakeLimitPWMValue
        {
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? 3 : 4]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? 3 : 4] = (byte)value; }
        }
        public bool GetEcoMode()
        {
            return parameters[Lock.Protocol == LockProtocolType.Tyra ? 5 : 8] == 0 ? false : true;
        }
        public void SetEcoMode(bool value)
        {
            parameters[Lock.Protocol == LockProtocolType.Tyra ? 5 : 8] = System.Convert.ToByte(value);
        }
        /// <summary>
        /// Tyra byte 1 records the locksmith version (LOCKSMITH) that wrote the block; Kiwa has no
        /// such byte (its byte 1 is the knock sensitivity), so it reads 0 and is not written there.
        /// </summary>
        public short LockSmithVersion
        {
            get { return Lock.Protocol == LockProtocolType.Tyra ? parameters[TyraParameterPositions.LockSmithVersion] : (short)0; }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra)
                    parameters[TyraParameterPositions.LockSmithVersion] = (byte)value;
                // Not supported for Kiwa
            }
        }
        public short NumberOfKnocks
        {
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? 12 : 7]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? 12 : 7] = (byte)value; }
        }
        public bool EnableKnocking
        {
            // Reads true for every protocol other than Tyra, and for Tyra only when byte 13 is
            // exactly 1.
            get { return Lock.Protocol == LockProtocolType.Tyra && parameters[13] != 1 ? false : true; }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra)
                {
                    if (value)
                        parameters[13] = 1;
                    else
                        parameters[13] = 0;
                }
                // Not supported for Kiwa
            }
        }
        public short KnockSensitivity
        {
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? 11 : 1]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? 11 : 1] = (byte)value; }
        }
        /// <summary>
        /// Kiwa byte 2 is also Tyra's brake offset, hence the protocol check.
        /// </summary>
        public short MotorBacking
        {
            get { return Lock.Protocol == LockProtocolType.Harald && Properties.SupportsMotorBacking ? parameters[2] :
                throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported); }
            set
            {
                if (Lock.Protocol == LockProtocolType.Harald && Properties.SupportsMotorBacking)
                    parameters[2] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short AdjustableBLERange
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsAdjustableBLERange)
                    return parameters[16];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsAdjustableBLERange)
                    parameters[16] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short MaxReleasePWM
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsMaxReleasePWM)
                    return parameters[17];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsMaxReleasePWM)
                    parameters[17] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short ReversePulseLength
        {
            get
            {
                // Two-byte fields use the ByteHelper byte order at offsets 18 and 19; the setter
                // writes both bytes.
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsReversePulseLength)
                    return ByteHelper.ByteArrayToShort(parameters, 18);
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsReversePulseLength)
                {
                    byte[] val = ByteHelper.ShortToByteArray(value);
                    parameters[18] = val[0];
                    parameters[19] = val[1];
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public bool Assa2500
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsAssa2500)
                {
                    // Any value other than 1 reads false, while the setter writes only 0 or 1.
                    if (parameters[21] == 1)
                        return true;
                    else
                        return false;
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsAssa2500)
                {
                    if (value)
                        parameters[21] = 1;
                    else
                        parameters[21] = 0;
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public bool ReverseBeforeLocking
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsReverseBeforeLockingSupported)
                {
                    if (parameters[20] == 1)
                        return true;
                    else
                        return false;
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsReverseBeforeLockingSupported)
                {
                    if (value)
                        parameters[20] = 1;
                    else
                        parameters[20] = 0;
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short PWMValue
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsPWMValue)
                    return parameters[22];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsPWMValue)
                    parameters[22] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short BatteryPassivation
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsBatteryPassivation)
                    return parameters[23];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsBatteryPassivation)
                    parameters[23] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short EngineGearing
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsEngineGearing)
                    return ByteHelper.ByteArrayToShort(parameters, 24);
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsEngineGearing)
                {
                    byte[] val = ByteHelper.ShortToByteArray(value);
                    parameters[24] = val[0];
                    parameters[25] = val[1];
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }

        public string ToBase64String()
        {
            return System.Convert.ToBase64String(parameters);
        }
    }
}
