/*
 * Lists lock model identifiers with implicit values counting up from 0, so KE300_H2 is 0 and
 * KE390_G5 is 25.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    public enum LockModelType
    {
        KE300_H2,
        KE301_H2, 
        KE330_H2,
        KE350_H2,
        KE380_H2, 
        KE380_T4, 
        KE380_T6,
        KS01_H2,
        KS01_T4,
        KS01_T6,
        KS02_T4,
        KS02_T6,
        KS03_T4, 
        KS03_T6,
        ME04_H2, 
        ME06_H2,
        ME07_H2,
        ME08_H2,
        ME08_T4, 
        ME08_T6,
        MC01_T4,
        MC01_T6,
        MC03_H2,
        MC03_T4,
        MC03_T6,
        KE390_G5,
        MC04_G5,
        ME09_G5,
        /// <summary>
        /// UNKNOWN is implicitly 28, and inserting a member anywhere above it shifts every later
        /// numeric value.
        /// </summary>
        UNKNOWN
    }
}
