using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Android;
using Newtonsoft.Json.Linq;
using RalteVia.Tests.SharedCore;
using SharedCore.ApplicationConfiguration;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Identification;
using SharedCore.Settings;
using TellaRen;
using TellaRen.Analytics;
using TellaRen.Configuration;
using TellaRen.Request;
using TellaRen.Response;
using Xamarin.Forms;
using Xunit;

namespace RalteVia.Tests.Backend
{
    /// <summary>
    /// The app's core (TellaRen.RenritoPhoneCoreApi) as MainActivity builds it, in a data folder of
    /// the test's own, with the app configuration naming the backend stand-in as licence server.
    /// A registered phone is one whose settings the test stored itself before the core started,
    /// as those of a phone in the stand-in's seed: no registration passes the licence check.
    /// </summary>
    internal sealed class PhoneOnBackend : IDisposable
    {
        private readonly TempDataDirectory folder = new TempDataDirectory();

        private PhoneOnBackend()
        {
        }

        public CareBackendStandIn Backend { get; } = CareBackendStandIn.Shared;

        public RenritoPhoneCoreApi Core { get; private set; }

        /// <summary>The token the app keeps from its registration and hands its requests.</summary>
        public string Token => Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken);

        /// <summary>
        /// A phone on which the app was just installed: its init, as the splash page runs it,
        /// finds the phone unregistered (and the splash page opens the registration page).
        /// </summary>
        public static Task<PhoneOnBackend> New()
        {
            return Start(async phone =>
            {
                phone.StartCore();
                SharedCoreException refused = await Assert.ThrowsAsync<SharedCoreException>(() => phone.Core.ProcessRequest<InitRequest, InitResponse>(new InitRequest()));
                Assert.Equal(SharedCoreErrorCode.DockerCoreNotActivated, refused.GetEnumErrorCode());
            });
        }

        /// <summary>
        /// The seeded phone 501, registered: its settings are stored first, then the core starts
        /// and runs its init as the splash page does.
        /// </summary>
        public static Task<PhoneOnBackend> Registered()
        {
            return Start(async phone =>
            {
                await phone.StoreRegistration("501");
                phone.StartCore();
                await phone.Core.ProcessRequest<InitRequest, InitResponse>(new InitRequest { IsIntegration = false, CoreOnlyMode = false });
            });
        }

        /// <summary>
        /// The registered phone, logged in online with the login page's request.
        /// </summary>
        public static async Task<PhoneOnBackend> LoggedIn(string loginName, string password)
        {
            PhoneOnBackend phone = await Registered();
            try
            {
                LoginResponse response = await phone.Core.ProcessRequest<BasicLoginRequest, LoginResponse>(new BasicLoginRequest { Username = loginName, Password = password, Token = phone.Token });
                Assert.True(response.IsLoggedInOnline);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        private static async Task<PhoneOnBackend> Start(Func<PhoneOnBackend, Task> setUp)
        {
            var phone = new PhoneOnBackend();
            try
            {
                await phone.Backend.Reset();
                await setUp(phone);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>
        /// What a registration stores in the app's settings (contents.db3), for a phone of the seed:
        /// stored as the host program stores it for --registered-device.
        /// </summary>
        private Task StoreRegistration(string deviceId)
        {
            return AndroidHost.RegisteredDevice.Store(folder.Path, Backend.Seed, deviceId, Backend.Url);
        }

        private void StartCore()
        {
            // What MainActivity.OnCreate does before it makes the core (the Android services of
            // RalriTra are registered by hand: the Forms stand-in may have looked for services
            // before RalriTra was loaded).
            Forms.Init(new Android.App.Activity(), null);
            BluetoothManager.Register();
            DependencyService.Register<INativeImplementations, RalriTra.Device.NativeImplementations>();
            DependencyService.Register<IUniqueDeviceIdentifier, RalriTra.Device.UniqueDeviceIdentifier>();
            DependencyService.Register<IApplicationConfiguration, RalriTra.ApplicationConfiguration.ManagedApplicationConfiguration>();
            var configuration = new ConfigurationManager<DalviDexConfiguration>(new Configuration($"{{\"LicenseServer\":{{\"Url\":\"{Backend.Url}\"}}}}"));
            Core = new RenritoPhoneCoreApi("1.0.0.1", new DalviDexAnalytics("1.0.0.1"), configuration, true);
        }

        /// <summary>
        /// Reads the stand-in's state until check finds what it looks for (work the app started
        /// without awaiting it), for up to five seconds.
        /// </summary>
        public async Task<JObject> BackendStateWhen(Func<JObject, bool> check)
        {
            JObject state = await Backend.State();
            for (int attempt = 0; attempt < 50 && !check(state); attempt++)
            {
                await Task.Delay(100);
                state = await Backend.State();
            }
            return state;
        }

        public void Dispose()
        {
            // The core's timer skips its ticks while the app sleeps: this core is done with.
            if (Core != null)
            {
                Core.IsInSleep = true;
            }
            folder.Dispose();
        }

        /// <summary>The app configuration file the phone ships with.</summary>
        private sealed class Configuration : IConfigurationStreamProviderFactory
        {
            private readonly string json;

            public Configuration(string json)
            {
                this.json = json;
            }

            public Stream OpenConfigurationStream() => new MemoryStream(Encoding.UTF8.GetBytes(json));
        }
    }
}
