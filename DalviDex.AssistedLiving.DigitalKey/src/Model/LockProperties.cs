/*
 * Turns a raw properties byte blob read from a lock, together with its Lock object, into version
 * information and a set of capability flags. The constructor stores the blob and takes the
 * protocol from the lock. It then parses the lock version, and for Tyra also the bootloader
 * version, and derives the lock model from the lock and that version. Every capability property is
 * recomputed on each read. Tyra-only flags check byte 0 as a layout revision and then read a
 * feature byte at a fixed offset; the other flags depend on the derived model or the lock's
 * category.
 */
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public class LockProperties
    {
        /// <summary>
        /// Keeps a reference to the caller's array, not a copy, so later changes to that array show
        /// up in every byte-based flag and in ToBase64String.
        /// </summary>
        private readonly byte[] propertiesRaw;

        public Lock LockObject { get; }

        public LockModelType LockModel { get; }

        public LockProtocolType ProtocolType { get; }

        /// <summary>
        /// Stays as this default instance when the protocol is neither Harald nor Tyra.
        /// </summary>
        public SharedCore.Model.SoftwareVersion LockVersion { get; set; } = new SharedCore.Model.SoftwareVersion();

        /// <summary>
        /// Only the Tyra branch replaces this, so Harald and other protocols keep the default
        /// instance.
        /// </summary>
        public SharedCore.Model.SoftwareVersion BootloaderVersion { get; set; } = new SharedCore.Model.SoftwareVersion();
                
        public LockProperties(byte[] bytes, Lock lockObject)
        {
            propertiesRaw = bytes;
            LockObject = lockObject;
            // The lock must not be null here, because its protocol is read before anything else is
            // set.
            ProtocolType = LockObject.Protocol;

            // Protocols without a case leave both versions at their defaults and still reach the
            // model lookup below.
            switch (ProtocolType)
            {
                case LockProtocolType.Harald:
                    // Harald blobs carry the lock version starting at offset 0 and have no
                    // bootloader version.
                    LockVersion = SharedCore.Model.SoftwareVersion.Build(propertiesRaw, 0, false);
                    break;
                case LockProtocolType.Tyra:
                    LockVersion = TyraBlobHelpers.ExtractLockVersionFromPropertiesData(propertiesRaw);
                    BootloaderVersion = TyraBlobHelpers.ExtractBootloaderVersionFromPropertiesData(propertiesRaw);
                    break;
            }

            // This must run after the switch so the model lookup gets the version parsed above
            // rather than the default.
            LockModel = LockHelpers.GetLockModel(lockObject, LockVersion);
        }

        
        public bool SupportsAdjustableBLERange
        {
            get
            {
                // Byte 0 acts as a layout revision, and a feature byte is only read once the
                // revision is high enough to contain it. Here revision 2 or more unlocks byte 7: a
                // blob starting 2 with byte 7 equal to 1 gives true, while revision 1 gives false
                // whatever byte 7 holds. Because of short-circuiting, non-Tyra locks never index
                // the array.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 2 && propertiesRaw[7] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsMaxReleasePWM
        {
            get
            {
                // The extra length check makes a revision-3 blob shorter than 9 bytes return false
                // instead of reading past the end.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 3 && propertiesRaw.Length > 8 && propertiesRaw[8] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        
        public bool SupportsReversePulseLength
        {
            get
            {
                // Uses exactly the same test as SupportsMaxReleasePWM, so the two flags always
                // agree.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 3 && propertiesRaw.Length > 8 && propertiesRaw[8] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        
        public bool SupportsAssa2500
        {
            get
            {
                // Revision 5 or more unlocks byte 10.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 5 && propertiesRaw[10] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        
        public bool SupportsReverseBeforeLockingSupported
        {
            get
            {
                // Revision 4 or more unlocks byte 9. Across the Tyra flags the offsets grow with
                // the revision: 7 at 2, 8 at 3, 9 at 4, 10 at 5, 11 at 6, 12 at 8, 16 to 18 at 10,
                // and 19 to 21 at 11.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 4 && propertiesRaw[9] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsPWMValue
        {
            get
            {
                // Revision 6 or more unlocks byte 11.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 6 && propertiesRaw[11] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsB3fota
        {
            get
            {
                // Revision 8 or more unlocks byte 12; no flag here reads anything that appears at
                // revision 7.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 8 && propertiesRaw[12] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsLiftDoorHandleBeforeLocking
        {
            get
            {
                // Depends only on the lock category, not on the blob or protocol; a null
                // LockObject makes the comparison false.
                if (LockObject?.Category == LockCategoryType.ClientLock)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsSluggishDoor
        {
            get
            {
                // Same category test as SupportsLiftDoorHandleBeforeLocking.
                return LockObject?.Category == LockCategoryType.ClientLock;
            }
        }

        public bool SupportsLatchbolt
        {
            get
            {
                return LockObject?.Category == LockCategoryType.ClientLock;
            }
        }

        public bool SupportsNumberOfKnocks
        {
            get
            {
                // Flags like this one are fixed per model, using the model derived in the
                // constructor; every model not listed gives false.
                switch (LockModel)
                {
                    case LockModelType.KS02_T4:
                    case LockModelType.KS03_T4:
                    case LockModelType.KE380_T6:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool SupportsWritingSettings
        {
            get
            {
                // Lists every model whose settings may be written; every other model gives false.
                switch (LockModel)
                {
                    case LockModelType.KE300_H2:
                    case LockModelType.KE301_H2:
                    case LockModelType.KE330_H2:
                    case LockModelType.KE350_H2:
                    case LockModelType.KE380_H2:
                    case LockModelType.KE380_T4:
                    case LockModelType.KE380_T6:
                    case LockModelType.KS01_H2:
                    case LockModelType.KS02_T4:
                    case LockModelType.KS02_T6:
                    case LockModelType.KS03_T4:
                    case LockModelType.KS03_T6:
                    case LockModelType.ME08_T4:
                    case LockModelType.MC03_T4:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool SupportsBrakePWMValue
        {
            get
            {
                // The same model list as SupportsBreakPWMLimitValue, so the two flags always
                // agree.
                switch (LockModel) 
                {
                    case LockModelType.KE380_T6:
                    case LockModelType.KE380_H2:
                    case LockModelType.KS02_T6:
                    case LockModelType.KS02_T4:
                    case LockModelType.KS03_T4:
                    case LockModelType.KE380_T4:
                    case LockModelType.ME08_T4:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool SupportsBreakPWMLimitValue
        {
            get
            {
                // The same model list as SupportsBrakePWMValue.
                switch (LockModel)
                {
                    case LockModelType.KE380_T6:
                    case LockModelType.KE380_H2:
                    case LockModelType.KS02_T6:
                    case LockModelType.KS02_T4:
                    case LockModelType.KS03_T4:
                    case LockModelType.KE380_T4:
                    case LockModelType.ME08_T4:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool SupportsEcoMode
        {
            get
            {
                // Whether eco mode exists depends on the model, but its maximum comes from the
                // blob through SupportedEcoModeMax, so each can be true or set without the other.
                switch (LockModel) 
                {
                    case LockModelType.KE380_T4:
                    case LockModelType.KS02_T4:
                    case LockModelType.KS03_T4:
                    case LockModelType.ME08_T4:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public int? SupportedEcoModeMax
        {
            get
            {
                // Returns null, not 0, when the blob predates revision 11, so callers can tell
                // "not reported" apart from a real value. The value is one byte, 0 to 255; for
                // example, byte 19 equal to 80 returns 80.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 11)
                {
                    return propertiesRaw[19]; // eco mode max%
                }
                else
                {
                    return null;
                }
            }
        }

        public bool SupportsBatteryPassivation
        {
            get
            {
                // Revision 10 or more unlocks byte 16.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 10 && propertiesRaw[16] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsEngineGearing
        {
            get
            {
                // Revision 10 or more unlocks byte 17.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 10 && propertiesRaw[17] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsParamControlBytes
        {
            get
            {
                // Revision 10 or more unlocks byte 18.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 10 && propertiesRaw[18] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsBatteryResistance
        {
            get
            {
                // Revision 11 or more unlocks byte 20.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 11 && propertiesRaw[20] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsMotorEffect
        {
            get
            {
                // Revision 11 or more unlocks byte 21.
                if (ProtocolType == LockProtocolType.Tyra && propertiesRaw[0] >= 11 && propertiesRaw[21] >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SupportsEnableKnocking
        {
            get
            {
                // Only KE380_T6 reports this, unlike the wider model list used for knock
                // sensitivity.
                switch (LockModel)
                {
                    case LockModelType.KE380_T6:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool SupportsKnockSensitivity
        {
            get
            {
                switch (LockModel)
                {
                    case LockModelType.KS02_T6:
                    case LockModelType.KS02_T4:
                    case LockModelType.KS03_T4:
                    case LockModelType.KE380_T6:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool SupportsMotorBacking
        {
            get
            {
                // Only KE350_H2 reports this.
                switch (LockModel)
                {
                    case LockModelType.KE350_H2:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public override string ToString()
        {
            // Each flag listed here is evaluated at call time from the current blob and model;
            // LockObject must be non-null for the header.
            return "LockProperties for lock (" + LockObject.ObjectId + ") " + Environment.NewLine +
                "SupportsAdjustableBLERange: " + SupportsAdjustableBLERange + Environment.NewLine +
                "SupportsMaxReleasePWM: " + SupportsMaxReleasePWM + Environment.NewLine +
                "SupportsReversePulseLength: " + SupportsReversePulseLength + Environment.NewLine +
                "SupportsAssa2500: " + SupportsAssa2500 + Environment.NewLine +
                "SupportsReverseBeforeLockingSupported: " + SupportsReverseBeforeLockingSupported + Environment.NewLine +
                "SupportsPWMValue: " + SupportsPWMValue + Environment.NewLine +
                "SupportsB3fota: " + SupportsB3fota + Environment.NewLine +
                "SupportsLiftDoorHandleBeforeLocking: " + SupportsLiftDoorHandleBeforeLocking + Environment.NewLine +
                "SupportsNumberOfKnocks: " + SupportsNumberOfKnocks + Environment.NewLine +
                "SupportsWritingSettings: " + SupportsWritingSettings + Environment.NewLine +
                "SupportsBrakePWMValue: " + SupportsBrakePWMValue + Environment.NewLine +
                "SupportsBreakPWMLimitValue: " + SupportsBreakPWMLimitValue + Environment.NewLine +
                "SupportsEcoMode: " + SupportsEcoMode + Environment.NewLine +
                "SupportsEnableKnocking: " + SupportsEnableKnocking + Environment.NewLine +
                "SupportsKnockSensitivity: " + SupportsKnockSensitivity + Environment.NewLine +
                "SupportsMotorBacking: " + SupportsMotorBacking;
        }

        public string ToBase64String()
        {
            // Encodes the stored blob as it is now, with no parsing applied.
            return Convert.ToBase64String(propertiesRaw);
        }
    }
}
