/*
 * Runs the shared login sequence. It checks which software versions are allowed, hands the
 * credential check to a subclass through PerformAuthentication, then refreshes caches and sets up
 * communication, push notifications, time and attendance, client messages and digital key data
 * before marking the login complete. Protected flags let subclasses choose whether online steps
 * run, whether the data cache may or must be synced, and whether an analytics event is sent.
 * VerifyPreconditions logs out any user who is still authorized. Several optional steps log their
 * own failures and carry on, but any exception that reaches ProcessRequest aborts the login and
 * unauthorizes the resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Authorization;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Time;
using SharedResources.Resources;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Communication;
using DalviDex.AssistedLiving.Communication.Request;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance;
using TellaRen.Exceptions;
using TellaRen.Response;

namespace TellaRen.Request
{

	/// <summary>
	/// Base for concrete login requests; it produces a LoginResponse and drives the managers
	/// reachable from Core in a fixed order.
	/// </summary>
	public abstract class AbstractLoginRequest : AbstractActivatedLicenseRequest<LoginResponse, IModuleSupportedCore>
	{
		/// <summary>
		/// Handlers are awaited, so a subscriber finishes before the login continues past the
		/// version check.
		/// </summary>
		public delegate Task AsyncDeprecatedVersionEventHandler(object sender);
		public event AsyncDeprecatedVersionEventHandler DeprecatedVersionWarning;
		/// <summary>
		/// Raised by CheckAndHandleOldCache when the last data sync, or the lock access sync with
		/// digital key enabled, is more than 48 hours old.
		/// </summary>
		public event AsyncEventHandlerHelper.SingleAsyncEventHandler CacheIsOldWarning;

		private readonly string DEBUG_TAG = "AbstractLoginRequest";

		/// <summary>
		/// When false, login skips server work: the firmware download, lock battery status, access
		/// schedules, locksmith firmware metadata, client messages, planned workshifts and push
		/// registration. Conversation and administration message refreshes then use local data
		/// only.
		/// </summary>
		protected bool EnableOnlineFunctionallityDuringLogin { get; set; } = true;
		/// <summary>
		/// Makes RefreshBasicCache sync even when the existing cache reports itself valid.
		/// </summary>
		protected bool ForceRefreshDataCache { get; set; }
		/// <summary>
		/// When false, a cache that is invalid or forced to refresh throws NotAllowed instead of
		/// syncing, and the old-cache warning is skipped.
		/// </summary>
		protected bool RefreshDataCache { get; set; } = true;
		/// <summary>
		/// When true, a successful login sends a "Login" analytics event with the login method and
		/// role flags.
		/// </summary>
		protected bool TrackLogin { get; set; }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Event handlers are released only on explicit disposal; on the finalizer path only
			// the base cleanup runs.
			if (disposing == false)
				return;

			// Clearing the events drops references to subscribers, so a disposed request does not
			// keep them alive.
			DeprecatedVersionWarning = null;
			CacheIsOldWarning = null;
		}

		protected override async Task VerifyPreconditions()
		{
			await base.VerifyPreconditions();

			// A session left authorized by an earlier user is closed through a normal
			// LogoutRequest before the new login proceeds.
			if (Core.AssistedLivingManager.Authorization.IsAuthorized)
			{
				Logger.Debug(DEBUG_TAG, $"Another user ({Core.AssistedLivingManager.Authorization.CurrentUserId}) is attempting to login, logging out current user.");
				var logoutRequest = new LogoutRequest
				{
					LogoutReason = "Another user is attempting to login, logging out current user.",
					Token = Core.Settings.GetCoreSetting<string>(SharedSettingTypes.CoreToken)
				};
				logoutRequest.SetExecutingCore(Core);
				await logoutRequest.Process();
				await Task.Delay(TimeSpan.FromSeconds(1));
			}

			// Device time is validated here, outside ProcessRequest, so an exception from this
			// check is not wrapped and does not trigger UnauthorizeResource there.
			await TimeManager.ValidateDeviceTime<ServerConnection>(Core.ConnectionStatus, Core.Analytics);
		}


		/// <summary>
		/// The implementation must authorize the resource on
		/// Core.AssistedLivingManager.Authorization, or ProcessRequest throws LoginFailed. Only the
		/// subclass can set IsLoggedInOnline to true, and that value decides whether the old-cache
		/// check and app settings download run.
		/// </summary>
		protected internal abstract Task PerformAuthentication(LoginResponse loginResponse);

		/// <summary>
		/// Every failure inside the try is caught and stored, and the user is unauthorized before
		/// it is rethrown, so a half-finished login never leaves an authorized session behind.
		/// Exceptions not derived from the three known types are wrapped as
		/// TellaRenErrorCode.Unknown with the original as inner exception.
		/// </summary>
		protected override async Task<LoginResponse> ProcessRequest()
		{
			Exception loginException = null;
			var response = new LoginResponse();

			// Both flags start false; IsLockSmith is set from permissions only after every
			// configuration step has succeeded.
			response.IsLockSmith = false;
			response.IsLoggedInOnline = false;

			try
			{
				var loginStart = TimeManager.GetTimeUTC();

				Logger.Info(DEBUG_TAG, "Login started");

				{
					var checkAllowedSoftwareVersionsRequest = new CheckAllowedSoftwareVersionsRequest();
					checkAllowedSoftwareVersionsRequest.SetExecutingCore(Core);
					var result = await checkAllowedSoftwareVersionsRequest.Process();
					// An obsolete version stops the login before authentication, while a
					// deprecated one only raises the warning event.
					if (result.HasObsoleteVersion)
						throw new SharedCoreException(SharedCoreErrorCode.SoftwareVersionIsObsolete); // No more operation allowed

					if (result.HasDeprecatedVersion && DeprecatedVersionWarning != null)
						await DeprecatedVersionWarning.Invoke(this);
				}

				await PerformAuthentication(response);

				if (!Core.AssistedLivingManager.Authorization.IsAuthorized)
					throw new TellaRenException(TellaRenErrorCode.LoginFailed);

				// The return value is ignored. A sync that fails on a still-valid cache lets login
				// continue with old data, but the exceptions it throws abort the login.
				await RefreshBasicCache();

				// The staleness warning only applies after an online login with cache refresh
				// allowed.
				if (response.IsLoggedInOnline && RefreshDataCache)
					await CheckAndHandleOldCache();

				await ConfigureCommunication();

				await ConfigurePushNotifications();

				await ConfigureTimeAndAttendance();

				await ConfigureClientMessages();

				await ConfigureDigitalKey();

				// Runs only after every configuration step has completed, so a failed step never
				// leaves the subscription in place.
				Core.SubscribeToSessionInvalid();

				// Forced-logout markers from a previous session are reset so they cannot
				// immediately end the new one.
				Core.ForcedLogoutSignaled = false;
				Core.ForceResourceLogout = false;
				Core.ForceResourceLogoutReson = string.Empty;

				// The screen lock is cleared and its deactivation time stamped with local time,
				// which starts a fresh lock interval.
				Core.ScreenLockActive = false;
				Core.LastScreenLockDeactivationTime = TimeManager.GetTimeLocal();

				if (response.IsLoggedInOnline)
					await DownloadAppSettingsAsync();

				// Resource settings are loaded for the user id set during authentication.
				await Core.Settings.LoadResourceSettings(Core.AssistedLivingManager.Authorization.CurrentUserId);

				response.IsLockSmith = Core.DigitalKeyManager.Authorization.Permissions.IsLocksmithEnabled;

				UpdateStatus(string.Empty);
				// Marked complete only after every required step has succeeded.
				Core.LoginCompleted = true;

				Logger.Info(DEBUG_TAG, $"Login finished for resource {Core.AssistedLivingManager.Authorization.CurrentUserId}");

				// Without tracking, the response is returned here; otherwise the analytics event
				// is sent before the return at the end.
				if (TrackLogin == false)
					return response;

				// Joins the login method entry with the six role entries from FetchRoleTypeDict.
				// Because the seven keys are distinct, ToDictionary cannot hit a duplicate key.
				var dict = new Dictionary<string, string> { { "Login Type", Core.AssistedLivingManager.Settings.GetCoreSetting<LoginMethod>(AssistedLivingSettingTypes.LoginMethodType).ToString() } }.Concat(FetchRoleTypeDict());
				Core.Analytics.TrackEvent("Login", dict.ToDictionary(e => e.Key, e => e.Value));
			}
			catch (AssistedLivingException ex)
			{
				Logger.Info(DEBUG_TAG, $"LoginRequest failed with AssistedLivingException: {ex}");
				loginException = ex;
			}
			catch (TellaRenException ex)
			{
				Logger.Info(DEBUG_TAG, $"LoginRequest failed with TellaRenException: {ex}");
				loginException = ex;
			}
			catch (SharedCoreException ex)
			{
				Logger.Info(DEBUG_TAG, $"LoginRequest failed with SharedCoreException: {ex}");
				loginException = ex;
			}
			catch (Exception ex)
			{
				Logger.Info(DEBUG_TAG, $"LoginRequest failed with Exception: {ex}");
				loginException = new TellaRenException(TellaRenErrorCode.Unknown, ex);
			}
			// Unauthorizing happens outside the catch blocks, after every kind of failure, and
			// then the stored or wrapped exception is thrown.
			if (loginException != null)
			{
				await Core.AssistedLivingManager.Authorization.UnauthorizeResource();
				throw loginException;
			}
			return response;
		}

		/// <summary>
		/// Values are bool.ToString results, "True" or "False". PersonalAssistance is "True" when
		/// either personal assistance or its timesheets is enabled.
		/// </summary>
		private Dictionary<string, string> FetchRoleTypeDict()
		{
			var roleTypeDict = new Dictionary<string, string>
			{
				{"LockSmith", Core.DigitalKeyManager.Authorization.Permissions.IsLocksmithEnabled.ToString()},
				{"PersonalAssistance", (Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceEnabled || Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled)
					.ToString() },
				{"Time&Attendance", Core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled.ToString() },
				{"DigitalKey", Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled.ToString() },
				{"Conversations", Core.CommunicationManager.Authorization.Permissions.EnableConversations.ToString() },
				{"AdminMessages", Core.CommunicationManager.Authorization.Permissions.EnableAdministrationMessages.ToString() }
			};
			return roleTypeDict;
		}

		/// <summary>
		/// Does nothing unless digital key management is enabled. Firmware setup always runs, and
		/// DownloadFirmwares follows the online flag. A failure in setup, battery status or
		/// schedule sync aborts the login, while firmware metadata errors are only logged.
		/// </summary>
		private async Task ConfigureDigitalKey()
		{
			if (Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled == false)
				return;

			await Core.AssistedLivingManager.CurrentWorkspace.Initialize();

			var setupFirmwaresRequest = new SetupFirmwaresRequest
			{
				Token = Token,
				DownloadFirmwares = EnableOnlineFunctionallityDuringLogin
			};

			setupFirmwaresRequest.SetExecutingCore(Core);
			await setupFirmwaresRequest.Process();

			if (EnableOnlineFunctionallityDuringLogin)
			{
				UpdateStatus(SharedResource.TextDownloadingLockStatus);
				// Only locks whose battery status is Critical are checked.
				var updateLockBatteryStatusRequest = new UpdateLockBatteryStatusRequest { BatteryStatusToCheckFor = BatteryStatus.Critical };
				updateLockBatteryStatusRequest.SetExecutingCore(Core);
				await updateLockBatteryStatusRequest.Process();

				UpdateStatus(SharedResource.TextDownloadingLockAccessSchedules);
				await Core.DigitalKeyManager.Cache.SyncLockAccessSchedules();

				// Firmware metadata is fetched only for locksmiths. Losing the server connection
				// logs a warning and any other exception is logged as an error; neither stops the
				// login.
				try
				{
					if (Core.DigitalKeyManager.Authorization.Permissions.IsLocksmithEnabled)
					{
						UpdateStatus(SharedResource.TextDownloadingLockUpgrades);
						var downloadFirmwareMetaDataRequest = new DownloadFirmwaresMetaDataRequest { Token = Token };
						downloadFirmwareMetaDataRequest.SetExecutingCore(Core);
						await downloadFirmwareMetaDataRequest.Process();
					}
				}
				catch (SharedCoreException ex) when (ex.GetEnumErrorCode() == SharedCoreErrorCode.NoActiveServerConnection)
				{
					Logger.Warn(DEBUG_TAG, "Failed to download firmwares due to no server contact");
				}
				catch (Exception ex)
				{
					Logger.Error(DEBUG_TAG, $"Unhandled exception when downloading firmware meta data. Ex: {ex}", ex);
				}
			}
			else
				Logger.Info(DEBUG_TAG, $"Wont update lock BatteryStatus and Firmware meta data since EnableOnlineFunctionallityDuringLogin = {EnableOnlineFunctionallityDuringLogin}");

			// The access schedule is loaded into the workspace in both online and offline logins.
			await Core.DigitalKeyManager.CurrentWorkspace.LoadLockAccessSchedule();
		}

		private async Task ConfigureClientMessages()
		{
			// Client message download errors of type TellaRenException are logged and do not stop
			// the login; other exception types still abort it.
			if (EnableOnlineFunctionallityDuringLogin && Core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages)
			{
				// The status text is shown before the connection check, so it appears even when
				// the server cannot be reached.
				UpdateStatus(SharedResource.TextDownloadingClientMessages);
				try
				{
					var connectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
					if (connectionState == ServerConnectionState.Connected)
					{
						await Core.AssistedLivingManager.Cache.SynchronizeClientMessages();
					}
					else
						Logger.Info(DEBUG_TAG, $"Unable to contact server, unable download Client Message");
				}
				catch (TellaRenException ex)
				{
					Logger.Error(DEBUG_TAG, $"Execption while downloading Client Messages: {ex}", ex);
				}
			}
			else
				Logger.Info(DEBUG_TAG, $"Wont load Planned Workshift since EnableOnlineFunctionallityDuringLogin = {EnableOnlineFunctionallityDuringLogin}");
		}

		/// <summary>
		/// Runs if the resource has time and attendance, planned time and attendance, or personal
		/// assistance. Planned workshifts are fetched only when the online flag is set and planned
		/// time and attendance is enabled. The ongoing workshift is loaded either way, so an
		/// offline login still restores it.
		/// </summary>
		private async Task ConfigureTimeAndAttendance()
		{


			// To check that the resource has a role that can use Time and Attendance
			if ((Core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled) ||
				(Core.TimeAndAttendance.Authorization.Permissions.IsPlannedTimeAndAttendanceEnabled) ||
				(Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceEnabled))
			{
				await Core.TimeAndAttendance.CurrentWorkspace.Initialize();
				if ((EnableOnlineFunctionallityDuringLogin) && Core.TimeAndAttendance.Authorization.Permissions.IsPlannedTimeAndAttendanceEnabled)
				{
					UpdateStatus(SharedResource.TextGettingPlanningFromServer);

					try
					{
						var connectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
						if (connectionState == ServerConnectionState.Connected)
						{
							await Core.TimeAndAttendance.Cache.SyncPlannedWorkshifts();
						}
						else
							Logger.Info(DEBUG_TAG, $"Unable to contact server, unable Download Planned workshifts");
					}
					catch (TellaRenException ex)
					{
						Logger.Error(DEBUG_TAG, $"Execption while downloading planned workshifts: {ex}", ex);
					}
				}
				else
					Logger.Info(DEBUG_TAG, $"Wont load Planned Workshift since EnableOnlineFunctionallityDuringLogin = {EnableOnlineFunctionallityDuringLogin}");

				UpdateStatus(SharedResource.TextLoadingCurrentWorkshift);
				await Core.TimeAndAttendance.CurrentWorkspace.LoadOngoingWorkshift();

			}
		}

		/// <summary>
		/// Registration requires the online flag, either push permission and a connected server.
		/// Exceptions are not caught here, so a registration failure aborts the login.
		/// </summary>
		private async Task ConfigurePushNotifications()
		{
			if (EnableOnlineFunctionallityDuringLogin && (Core.AssistedLivingManager.Authorization.Permissions.EnablePushNotifications || Core.TimeAndAttendance.Authorization.Permissions.EnablePushNotifications))
			{
				var connectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
				if (connectionState == ServerConnectionState.Connected)
				{
					await Core.AssistedLivingManager.NotificationManager.RegisterForNotification();
				}
				else
					Logger.Info(DEBUG_TAG, $"Unable to contact server, unable to register for Push Notifications");
			}
			else
				Logger.Info(DEBUG_TAG, $"Wont load enable push since EnableOnlineFunctionallityDuringLogin = {EnableOnlineFunctionallityDuringLogin}");
		}

		/// <summary>
		/// Both refreshes catch every exception, so neither one can stop the login. With the online
		/// flag off or the server unreachable, RefreshFromBackend is set to false before
		/// processing.
		/// </summary>
		private async Task ConfigureCommunication()
		{
			if (Core.CommunicationManager.Authorization.Permissions.EnableConversations)
			{
				try
				{
					var refreshOnlineResourcesRequest = new RefreshOnlineResourcesRequest { Token = Token, MinTimeSinceLastRefreshRequest = TimeSpan.Zero };
					refreshOnlineResourcesRequest.SetExecutingCore(Core);
					if ((EnableOnlineFunctionallityDuringLogin == false) ||
						(await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true) != ServerConnectionState.Connected))
					{
						refreshOnlineResourcesRequest.RefreshFromBackend = false;
					}

					await refreshOnlineResourcesRequest.Process();
				}
				catch (Exception ex)
				{
					Logger.Error(DEBUG_TAG, $"Execption while refreshing OnlineResources: {ex}", ex);
				}
			}

			if (Core.CommunicationManager.Authorization.Permissions.EnableAdministrationMessages)
			{
				try
				{
					var refreshAdministrationMessagesRequest = new RefreshAdministrationMessagesRequest
					{
						Token = Token,
						RefreshAll = true,
						MinTimeSinceLastRefreshRequest = TimeSpan.Zero
					};
					refreshAdministrationMessagesRequest.SetExecutingCore(Core);
					if ((EnableOnlineFunctionallityDuringLogin == false) ||
						(await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true) != ServerConnectionState.Connected))
					{
						refreshAdministrationMessagesRequest.RefreshFromBackend = false;
					}

					await refreshAdministrationMessagesRequest.Process();
				}
				catch (Exception ex)
				{
					Logger.Error(DEBUG_TAG, $"Execption while refreshing AdministrationMessages: {ex}", ex);
				}
			}
		}


		/// <summary>
		/// Returns true when the cache is valid and not forced, or after a successful sync. It
		/// returns false when it continues on an existing valid cache, and throws when no usable
		/// cache is left. For example, a forced refresh on a valid cache while offline returns
		/// false, but the same case with an invalid cache throws NoActiveServerConnection.
		/// </summary>
		private async Task<bool> RefreshBasicCache()
		{
			var validCache = Core.AssistedLivingManager.Cache.IsCacheValid();
			if (validCache && (ForceRefreshDataCache == false))
			{
				// Cache is valid
				return true;
			}

			// Refresh is not allowed, and the cache is either invalid or forced to refresh, so
			// login cannot go on.
			if (RefreshDataCache == false)
				throw new SharedCoreException(SharedCoreErrorCode.NotAllowed);

			var connectionState = await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
			if (connectionState == ServerConnectionState.Connected)
			{
				try
				{
					UpdateStatus(SharedResource.CoreStatusSynchronizing);
					if (await Core.AssistedLivingManager.Cache.SynchronizeCache() == false)
					{
						// Not authorized to update
						throw new SharedCoreException(SharedCoreErrorCode.NotAllowed);
					}

					return true;
				}
				catch (SharedCoreException ex) when (ex.GetEnumErrorCode() == SharedCoreErrorCode.NotAllowed)
				{
					Logger.Error(DEBUG_TAG, $"Not authorized to update cache. Aborting login.", ex);
					throw;
				}
				catch (Exception ex)
				{
					Logger.Error(DEBUG_TAG, $"Exception during Syncronization of BasicData. Exception {ex}", ex);
					// Other sync errors fall back to a valid existing cache; without one the error
					// aborts the login.
					if (validCache)
						return false;

					throw;
				}
				finally
				{
					// Clears the synchronizing status on every exit from the sync branch,
					// including rethrows.
					UpdateStatus(string.Empty);
				}
			}


			Logger.Debug(DEBUG_TAG, "Unable to contact server, unable to update DataCache");
			if (validCache == false)
				throw new SharedCoreException(SharedCoreErrorCode.NoActiveServerConnection);

			return false; // continue with old cache
		}

		/// <summary>
		/// Returns the handler's task without awaiting it, so ProcessRequest waits for the
		/// subscriber. For example, a data sync stored 50 hours before the current local time gives
		/// 50 &gt; 48 and raises the warning. The lock sync time counts only when digital key
		/// management is enabled.
		/// </summary>
		private Task CheckAndHandleOldCache()
		{
			if (CacheIsOldWarning == null)
				return Task.CompletedTask;

			// Stored sync times go through ToLocalTime so they are compared with the local clock.
			TimeSpan syncTimeDiff = TimeManager.GetTimeLocal() - Core.Settings.GetCoreSetting<DateTime>(AssistedLivingSettingTypes.DataSyncedTime).ToLocalTime();
			TimeSpan lockSyncTimeDiff = TimeManager.GetTimeLocal() - Core.Settings.GetCoreSetting<DateTime>(DigitalKeySettingTypes.AccessesSyncedTime).ToLocalTime();

			// If the time since the last cache Sync is more than 48 hour, or digitalKey is enabled and the last digitalKey sync was more than 48 hour ago
			if (syncTimeDiff.TotalHours > 48 || (Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled && lockSyncTimeDiff.TotalHours > 48))
				return CacheIsOldWarning.Invoke();

			return Task.CompletedTask;
		}

		/// <summary>
		/// Called only after an online login.
		/// </summary>
		private async Task DownloadAppSettingsAsync()
		{
			await Core.AssistedLivingManager.Cache.DownloadAndStoreSettings();
		}
	}
}
