using System.Threading.Tasks;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Settings;
using SharedCore;
using SharedCore.Analytics;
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
    internal class AssistedLivingTestCore : Core, IAssistedLivingSupportedCore
    {
        static AssistedLivingTestCore()
        {
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        }

        protected AssistedLivingTestCore(IAnalytics analytics = null) : base(analytics, null, "1.0.0", false)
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
            await core.Register("http://127.0.0.1:9");
            return core;
        }

        /// <summary>
        /// Stores a registered device's settings, with the backend at webServiceUrl.
        /// </summary>
        protected async Task Register(string webServiceUrl)
        {
            await AssistedLivingManager.Initialize();
            await Settings.UpdateCoreSetting(SharedSettingTypes.AppToken, "app-token");
            await Settings.UpdateCoreSetting(SharedSettingTypes.DeviceId, "17");
            await Settings.UpdateCoreSetting(AssistedLivingSettingTypes.WebServiceURL, webServiceUrl);
            AssistedLivingManager.Server.Setup();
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
