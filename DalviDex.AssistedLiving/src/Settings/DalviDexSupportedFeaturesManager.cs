using SharedCore.Helpers;
using SharedCore.Settings;

namespace DalviDex.AssistedLiving.Settings
{
    /// <summary>
    /// Class handling supported features for this core.
    /// </summary>
    public class DalviDexSupportedFeaturesManager
    {
   
#region Constructors
        public DalviDexSupportedFeaturesManager() { }
#endregion

#region Properties
        /// <summary>
        /// The setter is internal, so only this assembly can change the flag. It stays false until
        /// something sets it.
        /// </summary>
        public bool IsCriticalBatteryStatusSupported { get; internal set; }
#endregion
    }
}
