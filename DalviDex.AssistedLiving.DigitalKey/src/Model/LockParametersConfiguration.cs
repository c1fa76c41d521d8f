/*
 * Wraps a lock's raw parameter block and exposes each parameter as a property that reads or writes
 * one byte, or a two-byte pair, at a position chosen by the lock's protocol. Shared properties
 * pick the Tyra or Harald offset. Two Tyra-only settings quietly ignore writes on other protocols.
 * The remaining protocol-specific ones check both the protocol and a LockProperties flag and throw
 * PropertyNotSupported when either check fails. All edits go into one buffer, and GetParameters
 * stamps a Harald checksum over it before handing it out, so it should be called after the last
 * change.
 */
using System;
using SharedCore.Exceptions;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockParametersConfiguration
    {
        public const short LOCKSMITH = 200;
        /// <summary>
        /// This is the caller's array itself; every setter writes straight into it, and
        /// GetParameters and ToBase64String return or encode that same buffer.
        /// </summary>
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
        /// For Harald, the checksum byte is recomputed on each call so that edits made through
        /// setters are covered; Tyra blocks are returned untouched.
        /// </summary>
        public byte[] GetParameters()
        {
            if (Lock.Protocol == LockProtocolType.Harald)
            {
                parameters[HaraldParameterPositions.CRC] = (byte)CalcChecksum();
            }

            return parameters;
        }

        /// <summary>
        /// Sums every byte before the CRC position, keeps the remainder modulo 256 and subtracts it
        /// from 255; bytes summing to 300 give 300 % 256 = 44 and a checksum of 211.
        /// </summary>
        private int CalcChecksum()
        {
            int byteValue;
            int checksum = 0;

            for (int i = 0; i < HaraldParameterPositions.CRC; i++)
            {
                byteValue = parameters[i] < 0 ? parameters[i] + 256 : parameters[i];
                checksum += byteValue;
            }

            checksum %= 256;
            checksum = 255 - checksum;

            return checksum;
        }

        public short BrakePWMValue
        {
            // Tyra keeps this value in byte 2 and other protocols in byte 3. In the default
            // unchecked context the setter keeps only the low 8 bits, so 300 is stored as 44, and
            // the same truncation applies to every (byte) setter below.
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? 2 : 3]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? 2 : 3] = (byte)value; }
        }
        public short BrakeLimitPWMValue
        {
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.BrakePWMLimit : HaraldParameterPositions.BrakeLimit]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.BrakePWMLimit : HaraldParameterPositions.BrakeLimit] = (byte)value; }
        }
        public bool GetEcoMode()
        {
            // Any nonzero byte reads as on; SetEcoMode writes exactly 1 or 0.
            return parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.EcoMode : HaraldParameterPositions.EcoMode] == 0 ? false : true;
        }
        public void SetEcoMode(bool value)
        {
            parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.EcoMode : HaraldParameterPositions.EcoMode] = System.Convert.ToByte(value);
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
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.NumberOfKnocks : HaraldParameterPositions.NumberOfKnocks]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.NumberOfKnocks : HaraldParameterPositions.NumberOfKnocks] = (byte)value; }
        }
        public bool EnableKnocking
        {
            // For non-Tyra protocols this always reads true and writes are ignored; for Tyra, only
            // a byte of exactly 1 means enabled.
            get { return Lock.Protocol == LockProtocolType.Tyra && parameters[TyraParameterPositions.KnockOnOff] != 1 ? false : true; }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra)
                {
                    if (value)
                        parameters[TyraParameterPositions.KnockOnOff] = 1;
                    else
                        parameters[TyraParameterPositions.KnockOnOff] = 0;
                }
                // Not supported for Kiwa
            }
        }
        public short KnockSensitivity
        {
            get { return parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.MicSensitivity : HaraldParameterPositions.MicSensitivity]; }
            set { parameters[Lock.Protocol == LockProtocolType.Tyra ? TyraParameterPositions.MicSensitivity : HaraldParameterPositions.MicSensitivity] = (byte)value; }
        }
        /// <summary>
        /// Harald-only, and it also needs SupportsMotorBacking; in any other case both get and set
        /// throw PropertyNotSupported.
        /// </summary>
        public short MotorBacking
        {
            get { return Lock.Protocol == LockProtocolType.Harald && Properties.SupportsMotorBacking ? parameters[HaraldParameterPositions.MotorBacking] :
                throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported); }
            set
            {
                if (Lock.Protocol == LockProtocolType.Harald && Properties.SupportsMotorBacking)
                    parameters[HaraldParameterPositions.MotorBacking] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        /// <summary>
        /// The Tyra-only accessors from here on also require their LockProperties flag; otherwise
        /// reading or writing throws PropertyNotSupported and leaves the buffer unchanged.
        /// </summary>
        public short AdjustableBLERange
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsAdjustableBLERange)
                    return parameters[TyraParameterPositions.BLERange];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsAdjustableBLERange)
                    parameters[TyraParameterPositions.BLERange] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short MaxReleasePWM
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsMaxReleasePWM)
                    return parameters[TyraParameterPositions.MaxReleasePWM];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsMaxReleasePWM)
                    parameters[TyraParameterPositions.MaxReleasePWM] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        /// <summary>
        /// Stored as two bytes, at the position and the one after it; both getter and setter go
        /// through ByteHelper, so its byte order decides which byte is which.
        /// </summary>
        public short ReversePulseLength
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsReversePulseLength)
                    return ByteHelper.ByteArrayToShort(parameters, TyraParameterPositions.ReversePulseLength);
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsReversePulseLength)
                {
                    byte[] val = ByteHelper.ShortToByteArray(value);
                    parameters[TyraParameterPositions.ReversePulseLength] = val[0];
                    parameters[TyraParameterPositions.ReversePulseLength + 1] = val[1];
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public bool Assa2500
        {
            get
            {
                // Only a stored 1 reads true and any other byte, such as 2, reads false; the
                // setter writes 1 or 0.
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsAssa2500)
                {
                    if (parameters[TyraParameterPositions.Assa2500] == 1)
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
                        parameters[TyraParameterPositions.Assa2500] = 1;
                    else
                        parameters[TyraParameterPositions.Assa2500] = 0;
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
                    if (parameters[TyraParameterPositions.ReverseBeforeLocking] == 1)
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
                        parameters[TyraParameterPositions.ReverseBeforeLocking] = 1;
                    else
                        parameters[TyraParameterPositions.ReverseBeforeLocking] = 0;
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
                    return parameters[TyraParameterPositions.PWMValue];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsPWMValue)
                    parameters[TyraParameterPositions.PWMValue] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        public short BatteryPassivation
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsBatteryPassivation)
                    return parameters[TyraParameterPositions.BatteryPassivation];
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsBatteryPassivation)
                    parameters[TyraParameterPositions.BatteryPassivation] = (byte)value;
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }
        /// <summary>
        /// Uses the same two-byte layout as ReversePulseLength.
        /// </summary>
        public short EngineGearing
        {
            get
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsEngineGearing)
                    return ByteHelper.ByteArrayToShort(parameters, TyraParameterPositions.EngineGearing);
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
            set
            {
                if (Lock.Protocol == LockProtocolType.Tyra && Properties.SupportsEngineGearing)
                {
                    byte[] val = ByteHelper.ShortToByteArray(value);
                    parameters[TyraParameterPositions.EngineGearing] = val[0];
                    parameters[TyraParameterPositions.EngineGearing + 1] = val[1];
                }
                else
                    throw new SharedCoreException(SharedCoreErrorCode.PropertyNotSupported);
            }
        }

        /// <summary>
        /// Encodes the buffer as it stands; for Harald, the CRC byte reflects the last
        /// GetParameters call, or the received value if there was none, not edits made afterwards.
        /// </summary>
        public string ToBase64String()
        {
            return System.Convert.ToBase64String(parameters);
        }
    }
}
