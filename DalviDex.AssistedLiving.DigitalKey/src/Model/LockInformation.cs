/*
 * Decodes a lock's raw information bytes on demand, gating each optional field on the lock
 * protocol or on a LockProperties feature flag.
 */
using System;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockInformation
    {
        private readonly byte[] lockInformationRaw;
        private readonly LockProperties lockProperties;

        public LockInformation(byte[] lockInformation, LockProperties lockProperties, Lock lockObject)
        {
            lockInformationRaw = lockInformation;
            this.lockProperties = lockProperties;
            Lock = lockObject;
        }

        public Lock Lock { get; }

        /// <summary>
        /// Non-Tyra locks report version 0; temperature needs a Tyra lock whose version byte is 2
        /// or higher.
        /// </summary>
        public int Version => Lock.Protocol == LockProtocolType.Tyra ? lockInformationRaw[TyraLockInformationPosition.Version] : 0;
        public bool SupportsTemperatureValue => Lock.Protocol == LockProtocolType.Tyra && lockInformationRaw[TyraLockInformationPosition.Version] >= 2 ? true : false;
        /// <summary>
        /// Throws NotSupportedException when temperature is unsupported, and
        /// TemperatureValueCelsius inherits that; a reading of 295 K gives 22 °C.
        /// </summary>
        public int TemperatureValueKelvin => SupportsTemperatureValue ? ByteHelper.ByteArrayToShort(lockInformationRaw, TyraLockInformationPosition.Temperature) : throw new NotSupportedException("TemperatureValue not supporter for this device.");
        public int TemperatureValueCelsius => TemperatureValueKelvin - 273;
        public int B3FotaSyncId => lockProperties.SupportsB3fota ? ByteHelper.ByteArrayToInt(lockInformationRaw, TyraLockInformationPosition.B3FotaSyncId) : throw new NotSupportedException("B3FotaSyncId not supporter for this device.");
        /// <summary>
        /// Battery readings are single unsigned bytes, so they range from 0 to 255.
        /// </summary>
        internal int BatteryValueBefore => lockInformationRaw[TyraLockInformationPosition.BatteryBefore];
        internal int BatteryValueAfter => lockInformationRaw[TyraLockInformationPosition.BatteryAfter];
        /// <summary>
        /// Returns null instead of throwing when the lock lacks the feature, unlike the temperature
        /// and B3Fota getters.
        /// </summary>
        internal int? BatteryResistorValueAfter => lockProperties.SupportsBatteryResistance ? ByteHelper.ByteArrayToShort(lockInformationRaw, TyraLockInformationPosition.BattResistance) : default(int?);
        internal int? MotorEffect => lockProperties.SupportsMotorEffect ? ByteHelper.ByteArrayToInt(lockInformationRaw, TyraLockInformationPosition.MtrEffect) : default(int?);

        public string ToBase64String()
        {
            return Convert.ToBase64String(lockInformationRaw);
        }
    }
}
