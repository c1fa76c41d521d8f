/*
 * Holds the app's core object, which wires the assisted-living, digital-key, communication,
 * time-and-attendance and personal-assistance managers to one periodic timer and two pieces of
 * shared state: a forced-logout request and the screen lock. A forced logout can be requested in
 * two ways: a session-invalid event from any subscribed server sets ForceResourceLogout and its
 * reason, and each timer tick can also set it once the auto-logout delay since authorization has
 * passed. The same tick then raises ResourceHasBeenLoggedOut through LogoutResource. The screen
 * lock is only decided here, by ShouldApplicationLockBeActive, while listeners of the two
 * screen-lock events do the actual locking and report whether it took effect. The manager
 * properties must all be assigned before SubscribeToSessionInvalid or the first tick, since
 * neither checks them for null except CommunicationManager in the tick.
 */
using SharedCore.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.AssistedLiving.Server;
using TellaRen.Device;
using DalviDex.AssistedLiving.Communication;
using DalviDex.AssistedLiving.Workspace;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Storage;
using TellaRen.Storage;
using System.Security.AccessControl;
using DalviDex.AssistedLiving.Communication.Server;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Storage;
using System.Threading;
using TellaRen.Storage;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.TimeAndAttendance.Server;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.Communication.Model;
using TellaRen.Settings;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Settings;
using TimeManager = SharedCore.Time.TimeManager;
using static SharedCore.Settings.SharedSettingTypes;
using SharedCore.ApplicationConfiguration;
using SharedCore.ResourcePermissions;
using SharedCore.Settings;
using static DalviDex.AssistedLiving.Settings.AssistedLivingSettingTypes;
using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.PersonalAssistance.Server;
using Xamarin.Forms;
using SharedCore.Settings.Model;
using TellaRen.Configuration;

namespace TellaRen
{
    public class RenritoPhoneCoreApi : SharedCore.Core, IModuleSupportedCore, IAssistedLivingSupportedCore, ITimeAndAttendanceSupportedCore, IDigitalKeySupportedCore, IAssistedLivingCommunicationSupportedCore, IPersonalAssistanceSupportedCore
    {
        private const string DEBUG_TAG = nameof(RenritoPhoneCoreApi);

        public CoreInformation CoreInfo { get; internal set; }

        public delegate Task ResourceHasBeenLoggedOutDelegate(string reason);

        /// <summary>
        /// Raised by LogoutResource with ForceResourceLogoutReson; awaiting it lets the UI finish
        /// its logout before the tick goes on to the managers.
        /// </summary>
        public event ResourceHasBeenLoggedOutDelegate ResourceHasBeenLoggedOut;

    /// <summary>
    /// Reads through AssistedLivingManager, so it throws until that manager is assigned.
    /// </summary>
    public WorkspaceManager ActiveWorkspace => AssistedLivingManager.CurrentWorkspace;

#region PROPERTIES

        public IBluetoothManager BluetoothManager { get; internal set; }
        public CommunicationManager CommunicationManager { get; internal set; } = null;
        public AssistedLivingManager AssistedLivingManager { get; internal set; } = null;
        public TimeAndAttendanceManager TimeAndAttendance { get; internal set; } = null;
        public PersonalAssistanceManager PersonalAssistanceManager { get; internal set; } = null;

        public DigitalKeyManager DigitalKeyManager {get; internal set;}

        /// <summary>
        /// Set only when LogoutResource actually reaches a listener; TimerTicked checks it so a
        /// pending forced logout is signalled once rather than on every tick.
        /// </summary>
        public bool ForcedLogoutSignaled { get; set; }

        public string ForceResourceLogoutReson { get; set; } = string.Empty;

		/// <summary>
		/// Only acted on in TimerTicked, and only while LoginCompleted is true and IsIntegratedMode
		/// is false.
		/// </summary>
		public bool ForceResourceLogout { get; set; }
		public bool LoginCompleted { get; set; }
		public bool ScreenLockActive { get; set; }
		/// <summary>
		/// Start point for the lock delay; set to DateTime.MinValue while the lock is active, which
		/// makes the elapsed time huge so the lock check stays true.
		/// </summary>
		public DateTime LastScreenLockDeactivationTime { get; set; }
		public bool IsIntegratedMode { get; internal set; } = false;
		/// <summary>
		/// The listener's bool result becomes ScreenLockActive, so a listener that declines to lock
		/// leaves the lock inactive.
		/// </summary>
		public event AssistedLivingManager.AsyncEventHandler<bool> ActivateScreenLock;
		public event AssistedLivingManager.AsyncEventHandler InactivateScreenLock;
		internal IPermissionManager Permissions { get; set; }
		public DalviDexSupportedFeaturesManager SupportedFeaturesManager { get; internal set; } = null;
        /// <summary>
        /// A list, not a set: pausing twice with the same object needs two resumes, since Remove
        /// takes out one occurrence; any entry at all suppresses the lock.
        /// </summary>
        internal List<Object> ScreenLockPausedObjects = new List<Object>();
		/// <summary>
		/// Explicit cast, so it throws InvalidCastException if the base configuration is of another
		/// type.
		/// </summary>
		public new DalviDexConfiguration Configuration => (DalviDexConfiguration) base.Configuration;
		#endregion
		public RenritoPhoneCoreApi(string appVersion, IAnalytics analytics, IConfigurationManager<DalviDexConfiguration> configurationManager, bool registerDependencies = true) : base(analytics, configurationManager, appVersion, registerDependencies)
		{
			// Registration with Xamarin's DependencyService happens only when the caller asks the
			// base to register dependencies too.
			if (registerDependencies)
			{
				DependencyService.Register<ZXing.Mobile.IMobileBarcodeScanner, ZXing.Mobile.MobileBarcodeScanner>();
			}
		}
		#region FUNCTIONS

        #region AL ADD FUNCTIONS HERE
        public override void ResetCore()
        {
	        AssistedLivingManager.Reset();
        }

        /// <summary>
        /// Routes every server's session-invalid event to one handler; a second call without an
        /// unsubscribe attaches it twice, which only repeats the same flag writes.
        /// </summary>
        public void SubscribeToSessionInvalid()
        {
			AssistedLivingManager.Server.OnSessionInvalid += Server_OnSessionInvalid;
			DigitalKeyManager.Server.OnSessionInvalid += Server_OnSessionInvalid;
			CommunicationManager.CommunicationServerConnector.OnSessionInvalid += Server_OnSessionInvalid;
			TimeAndAttendance.Server.OnSessionInvalid += Server_OnSessionInvalid;
			PersonalAssistanceManager.Server.OnSessionInvalid += Server_OnSessionInvalid;
		}
        public void UnsubscribeToSessionInvalid()
        {
			AssistedLivingManager.Server.OnSessionInvalid -= Server_OnSessionInvalid;
			DigitalKeyManager.Server.OnSessionInvalid -= Server_OnSessionInvalid;
			CommunicationManager.CommunicationServerConnector.OnSessionInvalid -= Server_OnSessionInvalid;
			TimeAndAttendance.Server.OnSessionInvalid -= Server_OnSessionInvalid;
			PersonalAssistanceManager.Server.OnSessionInvalid -= Server_OnSessionInvalid;
		}


		internal Task<bool> InitCoreValues()
        {
            try
            {

                return Task.FromResult(true);
            }
            catch(Exception e)
            {
				Logger.Debug(DEBUG_TAG, "Exception during InitCoreValues(). Exception-Message: " + e.Message);

				return Task.FromResult(false);
            }
        }

		/// <summary>
		/// Only records the request; the logout itself happens on the next TimerTicked, which
		/// applies the login and integrated-mode checks.
		/// </summary>
		private void Server_OnSessionInvalid(object sender, string reason)
        {
            if (ScreenLockActive)//Ignore if screenlock is active. This likely means we are receiving requests before the alert is shown
            {
	            return;
            }
			ForceResourceLogout = true;
			this.ForceResourceLogoutReson = reason;
		}
        #endregion

		#region MODAL STACK

		/// <summary>
		/// Clears the lock and restarts the delay clock, so a lock can't be due before a full delay
		/// has passed since the timer started.
		/// </summary>
		public override void StartTimer()
		{
			base.StartTimer();
			ScreenLockActive = false;
			LastScreenLockDeactivationTime = TimeManager.GetTimeLocal();
		}

		public void RequestScreenLockPause(Object objectRequestingPaused)
		{
			ScreenLockPausedObjects.Add(objectRequestingPaused);
		}
		
		public void RequestScreenLockResume(Object objectRequestingResume)
		{
			ScreenLockPausedObjects.Remove(objectRequestingResume);
		}

		#endregion
		/// <summary>
		/// Listeners run before the flag is cleared, so ScreenLockActive stays true while they tear
		/// down the lock UI and session-invalid events are still ignored.
		/// </summary>
		public async Task InactivateScreenLockInternal()
		{
			//If something is registered to the Inactivate event, trigger it
			if (InactivateScreenLock != null)
			{
				await InactivateScreenLock();
			}
			ScreenLockActive = false;
			LastScreenLockDeactivationTime = TimeManager.GetTimeLocal();
		}
		
		/// <summary>
		/// With no listener, ScreenLockActive and the deactivation time are left unchanged.
		/// </summary>
		public async Task ActivateScreenLockInternal()
		{
			//If something is registered to the activate event, trigger it
			if (ActivateScreenLock != null)
			{
				ScreenLockActive = await ActivateScreenLock();

				if (ScreenLockActive)
				{
					LastScreenLockDeactivationTime = DateTime.MinValue;
					Logger.Debug(DEBUG_TAG, "Screenlock activated");
				}
			}
		}

		/// <summary>
		/// Example: delay 5, last deactivation 10:00, now 10:05 gives 5 minutes, 5 &gt;= 5, true;
		/// at 10:04:59 it gives false. A delay of 0 disables the lock.
		/// </summary>
		public bool ShouldApplicationLockBeActive()
		{
			var screenLockDelay = Settings.GetCoreSetting<int>(AssistedLivingSettingTypes.LockScreenDelay);
			var loginMethod = Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType);
			// These login methods never get the app lock, whatever the delay.
			if (loginMethod == LoginMethod.Siths || loginMethod == LoginMethod.SoftSiths || loginMethod == LoginMethod.Saml)
			{
				return false;
			}

			if (ScreenLockPausedObjects.Count > 0 || IsIntegratedMode || screenLockDelay == 0)
			{
				return false;
			}

			if ((TimeManager.GetTimeLocal() - LastScreenLockDeactivationTime).TotalMinutes >= screenLockDelay)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Order per tick: base work, auto-logout check, forced logout, then each manager's own
		/// tick.
		/// </summary>
		protected override async Task TimerTicked(object args)
        {
            await base.TimerTicked(args);
            
			var autologoutDelay = Settings.GetCoreSetting<TimeSpan>(SharedSettingTypes.AutoLogoutDelay);
            // Example: delay 8 hours, authorized at 08:00 UTC; at 16:00:01 UTC the difference
            // exceeds the delay and a logout is requested. A zero delay disables this.
            if (LoginCompleted
                && !IsIntegratedMode
                && autologoutDelay != TimeSpan.Zero
                && TimeManager.GetTimeUTC() - AssistedLivingManager.Authorization.AuthorizedAt > autologoutDelay)
			{
				ForceResourceLogout = true;
				ForceResourceLogoutReson = SharedResource.TextLoggedInTooLong;
			}

			if (LoginCompleted
				&& !IsIntegratedMode
				&& ForceResourceLogout
				&& !ForcedLogoutSignaled)
			{
				Logger.Info($"RenritoPhoneSharedCore.Timer", $"Resource is being forcefully logged out because: {ForceResourceLogoutReson}");
				await LogoutResource();
				Logger.Info($"RenritoPhoneSharedCore.Timer", "Forced logout completed");
            }

            // The managers still tick on the same pass as a forced logout.
            await AssistedLivingManager.TimerTicked();
            await DigitalKeyManager.TimerTicked();
            await TimeAndAttendance.TimerTicked();
			if (CommunicationManager != null)
			{
				await CommunicationManager.TimerTicked();
			}
		}

        /// <summary>
        /// Without a listener ForcedLogoutSignaled stays false, so every later tick tries again
        /// while ForceResourceLogout is set.
        /// </summary>
        public async Task LogoutResource()
        {
            if (ResourceHasBeenLoggedOut != null)
            {
	            ForcedLogoutSignaled = true;
	            Logger.Info("RenritoPhoneSharedCore.LogoutResource", "Session is invalid, signal to UI to logout");
				await ResourceHasBeenLoggedOut(this.ForceResourceLogoutReson);
			}
            else
			{
				Logger.Info("RenritoPhoneSharedCore.LogoutResource", "Session is invalid, nothing happened since nobody is listening");
            }
		}

        public override bool IsCoreRegistered()
        {
            return SettingsHelpers.IsCoreRegistered(Settings);
        }
	#endregion
	}
}
