/*
 * Builds a DigitalKeyManager over a registered assisted-living core and hands both to a test. Run
 * registers the core and constructs the manager from the core's storage, settings, connection
 * status, authorization, notifications, cache and analytics. It then initialises the manager and
 * awaits the test. The core reports no Bluetooth manager.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Configuration;
using DalviDex.Bluetooth.Interfaces;
using RalteVia.Tests.AssistedLiving;
using RalteVia.Tests.SharedCore;
using SharedCore.ResourcePermissions;

namespace RalteVia.Tests.DigitalKey
{
    /// <summary>
    /// The digital key module as the app's InitRequest builds it, over a registered
    /// assisted-living core, in a data folder of the test's own.
    /// </summary>
    internal sealed class DigitalKeyTestCore : AssistedLivingTestCore, IDigitalKeySupportedCore
    {
        public IBluetoothManager BluetoothManager => null;

        public DigitalKeyManager DigitalKeyManager { get; private set; }

        public static async Task Run(Func<DigitalKeyTestCore, DigitalKeyManager, Task> test)
        {
            // Disposed when Run returns, which is after the awaited test, so the folder exists for
            // the whole test.
            using var dataDirectory = new TempDataDirectory();
            var core = new DigitalKeyTestCore();
            await core.Register("http://127.0.0.1:9");
            var digitalKey = core.DigitalKeyManager = new DigitalKeyManager(core.AssistedLivingManager.Authorization, new DigitalKeyConfiguration(),
                core.BaseStorage, core.Settings, core.ConnectionStatus, core.AssistedLivingManager.NotificationManager,
                new PermissionManager(core.BaseStorage), core.AssistedLivingManager.Cache, null, core.Analytics);
            await digitalKey.Initialize();
            await test(core, digitalKey);
        }
    }
}
