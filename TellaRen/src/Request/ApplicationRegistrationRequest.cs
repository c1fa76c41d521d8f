/*
 * Registers the app with its phone core, adding steps for the base registration flow to call. It
 * shows a registering status, waits while the core's timer is ticking, and then wipes the
 * database. The Bluetooth device address and system lock protocol settings survive the wipe.
 * Afterwards it reinitialises the core through a core-only init request.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.ApplicationConfiguration;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Settings;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Settings;
using Xamarin.Forms;

namespace TellaRen.Request
{

    public class ApplicationRegistrationRequest : AbstractAssistedLivingRegistrationRequest<RenritoPhoneCoreApi>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationRegistrationRequest() : base(DependencyService.Get<IApplicationConfiguration>())
        {
        }

        protected override async Task<ApplicationRegistrationResponse> ProcessRequest()
        {
            UpdateStatus(SharedResource.Registrating);
            var result = await base.ProcessRequest();
            return result;
        }

        protected override async Task WaitForTimer()
        {
            // The status message is shown once, before polling starts, and only if the timer is
            // already ticking.
            if (Core.TimerIsCurrentlyTicking)
            {
                UpdateStatus(SharedResource.TextBackgroundUpdateOngoing);
            }

            // This polls every 100 ms until the core reports that the timer has stopped.
            while (Core.TimerIsCurrentlyTicking)
            {
                // Wait for background update to finish
                await Task.Delay(100);
            }
        }

        protected override async Task ResetDatabase()
        {
            // Both settings are read before DestroyDatabase because the wipe removes stored
            // settings; they are written back right after it.
            var preservedDeviceBluetoothAddress =
                Core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress);
            var preservedSystemLockProtocol =
                Core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType);
            await Core.BaseStorage.DestroyDatabase();
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.DeviceBluetoothAddress, preservedDeviceBluetoothAddress);
            await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.SystemLockProtocolType, preservedSystemLockProtocol);
            // Core values are initialised last, once the two preserved settings are stored again.
            await Core.InitCoreValues();
        }

        protected override Task ReInitializeApp()
        {
            // The init request is bound to this same core and copies its integration mode. Its
            // Process task is returned unawaited, so the caller's await covers the whole
            // initialisation.
            var initRequest = new InitRequest();
            initRequest.SetExecutingCore(Core);
            initRequest.IsIntegration = Core.IsIntegratedMode;
            initRequest.CoreOnlyMode = true;
            return initRequest.Process();
        }

    }
}
