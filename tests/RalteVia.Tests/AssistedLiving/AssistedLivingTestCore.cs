using System.Threading.Tasks;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Settings;
using SharedCore;
using SharedCore.ResourcePermissions;
using SharedCore.Settings;

namespace RalteVia.Tests.AssistedLiving
{
    /// <summary>
    /// A core with the assisted-living module on the database of the data folder
    /// (RALTEVIA_DATA_DIR), as the app's InitRequest builds it, after Forms is set up as
    /// MainActivity does. Registered is what the app checks:
    /// an app token, a device id and a backend URL stored in the settings.
    /// </summary>
    internal sealed class AssistedLivingTestCore : Core, IAssistedLivingSupportedCore
    {
        static AssistedLivingTestCore()
        {
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        }

        private AssistedLivingTestCore() : base(null, null, "1.0.0", false)
        {
            AssistedLivingManager = new AssistedLivingManager(BaseStorage, Settings, ConnectionStatus, Analytics, NativeImplementations, new PermissionManager(BaseStorage));
            InitCompleted = true;
        }

        public AssistedLivingManager AssistedLivingManager { get; }

        /// <summary>
        /// A device registered with a backend that does not answer (the device is offline).
        /// </summary>
        public static async Task<AssistedLivingTestCore> CreateRegistered()
        {
            var core = new AssistedLivingTestCore();
            await core.AssistedLivingManager.Initialize();
            await core.Settings.UpdateCoreSetting(SharedSettingTypes.AppToken, "app-token");
            await core.Settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, "17");
            await core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.WebServiceURL, "http://127.0.0.1:9");
            core.AssistedLivingManager.Server.Setup();
            return core;
        }

        public override bool IsCoreRegistered() =>
            !string.IsNullOrEmpty(Settings.GetCoreSetting<string>(SharedSettingTypes.AppToken)) &&
            !string.IsNullOrEmpty(Settings.GetCoreSetting<string>(SharedSettingTypes.DeviceId)) &&
            !string.IsNullOrEmpty(Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.WebServiceURL));

        public Task ActivateScreenLockInternal() => Task.CompletedTask;

        public Task InactivateScreenLockInternal() => Task.CompletedTask;

        public bool ShouldApplicationLockBeActive() => false;
    }
}
