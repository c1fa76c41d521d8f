/*
 * Keeps the local cache of organizations, clients, resources, permissions, groups and client
 * messages in step with the server, inside one database transaction per sync. SynchronizeCache is
 * the main path: it clears the cache, stores settings and organizations, then downloads the
 * organization-dependent data. It commits on success or rolls back and restores the previous
 * organization list on any failure. The in-memory organizationsSynced collection is shared state:
 * every per-organization download reads its ObjectIds, so it must be filled by Initialize or a
 * sync first. Async events let other components react to settings, groups, clearing, completion
 * and rollback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Analytics;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Logging.Lighthouse;
using SharedCore.Model;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Server;
using DalviDex.AssistedLiving.Server.Objects;
using DalviDex.AssistedLiving.Server.Response;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.Model.Cache
{
	/// <summary>
	/// Coordinates server downloads, database storage through ModelManager, settings updates and
	/// event notification for a full or partial cache sync.
	/// </summary>
	internal class AssistedLivingSyncManager : IAssistedLivingSyncManager
	{
		private const string DEBUG_TAG = nameof(AssistedLivingSyncManager);
		private static readonly string PROFILE_TAG = "PROFILING";
		
		private readonly ModelManager modelManager;
		private readonly ISettingsManager settingsManager;
		private readonly IPermissionManager permissionManager;
		private readonly ServerConnection serverConnection;
		private readonly IConnectionStatusManager connectionStatusManager;
		private readonly IAnalytics analyticsManager;
		private readonly INativeImplementations nativeImplementations;
		private readonly IAssistedLivingAuthorization authurization;

		/// <summary>
		/// In-memory copy of the organizations last stored. Clients, resources, restricted
		/// resources, groups and client messages are all requested with these ObjectIds, and each
		/// of those downloads throws WrongResponseFromServer when it is empty.
		/// </summary>
		protected readonly OrganizationCollection organizationsSynced;

		/// <summary>
		/// Raised synchronously with a progress text; the other events are awaited through
		/// AsyncEventHandlerHelper.InvokeAllAsync.
		/// </summary>
		public event EventHandler<CoreStatusUpdateEventArgs> CacheStatusUpdate;
		public event AsyncEventHandlerHelper.MultiAsyncEventHandler<JsonSettings> OnSettingsSynced;
		public event AsyncEventHandlerHelper.MultiAsyncEventHandler<List<JsonGroup>> OnGroupsSynced;
		public event AsyncEventHandlerHelper.MultiAsyncEventHandler<OrganizationCollection> OnCacheSynchronizing;
		public event AsyncEventHandlerHelper.MultiAsyncEventHandler OnCacheSynchronizeCompleted;
		public event AsyncEventHandlerHelper.MultiAsyncEventHandler OnCacheClear;
		public event AsyncEventHandlerHelper.MultiAsyncEventHandler OnFullCacheClear;
		public event AsyncEventHandlerHelper.MultiAsyncEventHandler OnRollback;

		/// <summary>
		/// True only while DoBackgroundSync runs; the finally block clears it even when the sync
		/// throws.
		/// </summary>
		public bool BackgroundSyncInProgress { get; private set; }
		
		internal AssistedLivingSyncManager(IAssistedLivingAuthorization userIdentification,
			ModelManager model,
			ISettingsManager settings,
			IPermissionManager permission,
			ServerConnection server,
			IConnectionStatusManager connectionStatus,
			IAnalytics analytics,
			INativeImplementations native)
		{
			modelManager = model;
			settingsManager = settings;
			permissionManager = permission;
			serverConnection = server;
			connectionStatusManager = connectionStatus;
			analyticsManager = analytics;
			nativeImplementations = native;
			authurization = userIdentification;
			
			organizationsSynced = new OrganizationCollection();
			
			// The report handler is built here from the same model, server and connection status
			// objects, so it shares them with this manager.
			ReportHandler = new AssistedLivingReportHandler(model, server, connectionStatusManager);
		}

		internal IReportHandler ReportHandler { get; }
		
		/// <summary>
		/// Reads organizations from the local model, not the server, so SynchronizeClientMessages
		/// can work before any full sync in this session.
		/// </summary>
		public async Task Initialize()
		{
			var organizations = await modelManager.GetAllOrganizations();
			
			// Clear before AddRange replaces the list instead of appending, so repeated calls
			// never duplicate organizations.
			organizationsSynced.Clear();
			organizationsSynced.AddRange(organizations);
			
			Logger.Info(DEBUG_TAG, $"Populated OrganizationsSynced with {organizationsSynced.Count}");
		}
		
		/// <summary>
		/// Returns true only when a sync time has been stored, a non-zero cache duration is set,
		/// and that duration has not yet run out.
		/// </summary>
		public bool IsCacheValid()
		{
			Logger.Info(DEBUG_TAG, "Checking if cache is valid:");

			var dataSyncedTimeUtc = settingsManager.GetCoreSetting<DateTime>(AssistedLivingSettingTypes.DataSyncedTime);
			Logger.Debug(DEBUG_TAG, $"Latest data Utc sync time {dataSyncedTimeUtc}");

			// A DataSyncedTime still equal to its declared default means no sync has ever
			// succeeded. ChangeType converts the stored default to the setting's value type so
			// that Equals compares like with like.
			if (dataSyncedTimeUtc.Equals(Convert.ChangeType(AssistedLivingSettingTypes.DataSyncedTime.DefaultValue, AssistedLivingSettingTypes.DataSyncedTime.ValueType)))
			{
				return false;
			}

			var cacheDurationMinutes = settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.CacheDuration);
			Logger.Debug(DEBUG_TAG, $"Cache valid duration {cacheDurationMinutes}");
			// A duration of zero falls through to the final return false, so zero means the cache
			// is never treated as valid.
			if (cacheDurationMinutes != 0)
			{
				// Example: synced at 10:00 UTC with a 60-minute duration gives 11:00. At 11:01 the
				// check below fails. At exactly 11:00 the cache is still valid, because the test
				// uses a strict greater-than.
				var cacheValidToDateTimeUtc = dataSyncedTimeUtc.AddMinutes(cacheDurationMinutes);

				Logger.Debug(DEBUG_TAG, $"CacheValidTo Utc:{cacheValidToDateTimeUtc} current time Utc :{TimeManager.GetTimeUTC()}");

				if (TimeManager.GetTimeUTC() > cacheValidToDateTimeUtc)
				{
					Logger.Info(DEBUG_TAG, $"Cache NOT valid du to: {TimeManager.GetTimeUTC()} > {cacheValidToDateTimeUtc}");
					return false;
				}
				
				Logger.Info(DEBUG_TAG, "Cache IS valid.");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Entry point for an unattended sync. It returns false instead of throwing for every
		/// failure, including being offline, so callers only see a success flag.
		/// </summary>
		public async Task<bool> DoBackgroundSync()
		{
			try
			{
				analyticsManager.TrackEvent("Background sync invoked");
				
				BackgroundSyncInProgress = true;

				Logger.Debug("CacheManager", "BackgroundUpdate started...");

				var serverConnectionState = await connectionStatusManager.GetConnectionStatus<ServerConnection>();

				// The connection is checked before SynchronizeCache starts its transaction, so an
				// offline device never clears its cache.
				if (serverConnectionState != ServerConnectionState.Connected)
				{
					throw new SharedCoreException(SharedCoreErrorCode.SyncCacheCalledWhileOffline);
				}
				
				return await SynchronizeCache();
			}
			catch (Exception e)
			{
				Logger.Error("CacheManager", $"BackgroundUpdate exception: {e}", e);
				return false;
			}
			finally
			{
				BackgroundSyncInProgress = false;
			}
		}

		/// <summary>
		/// Runs the full sync in one model transaction. It returns true after commit, or rolls back
		/// and rethrows the caught exception.
		/// </summary>
		public async Task<bool> SynchronizeCache()
		{
			Logger.Info(DEBUG_TAG, "Starting to Sync All");

			// A stored SyncAllTimeTaken above zero means an earlier sync finished, so its average
			// duration is shown as an estimate. Example: 125 seconds is formatted as "2m 5s".
			if (settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.SyncAllTimeTaken) > 0)
			{
				CacheStatusUpdate?.Invoke(this, new CoreStatusUpdateEventArgs($"{SharedResource.SyncingWithServer} {Environment.NewLine} " +
				                                                              $"{SharedResource.SyncingWithServerTimeLeft} " + TimeSpan.FromSeconds(settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.SyncAllTimeTaken)).ToString(@"m'm 's's'")));
			}

			var stopwatch = new Stopwatch();
			
			stopwatch.Start();
			// Holds any failure so that rollback, state restore and the rethrow happen in one
			// place after both catch blocks.
			Exception caughtSyncException = null;

			// The transaction starts before ClearCacheData, so the wipe is undone too if any later
			// step fails.
			await modelManager.BeginTransaction();
			
			// Snapshot copied by ToList, so restoring it after a failure is not affected by the
			// Clear below.
			var oldOrganizations = organizationsSynced.ToList();

			try
			{
				await ClearCacheData();

				Logger.Debug(DEBUG_TAG, "Starting cache update");

				// Load settings
				await DownloadAndStoreSettings();

				// Load organizations without clients, resources, and groups
				var organizations = await DownloadAndStoreOrganizations();
				// organizationsSynced must be replaced before the parallel tasks start, because
				// each of them reads its ObjectIds.
				organizationsSynced.Clear();
				organizationsSynced.AddRange(organizations);

				// Load organization internals without each other
				var operationsAfterOrganizationsToPerformTasks = new List<Task>
				{
					DownloadAndStoreClients(),
					DownloadAndStoreResources(),
					DownloadAndStoreRestrictedResources(),
					DownloadAndStorePermissionsAndRoleTypes(),
				};
				// Clients, resources, restricted resources and permissions do not depend on each
				// other, so they run concurrently. If any of them faults, WhenAll throws and the
				// whole sync rolls back.
				await Task.WhenAll(operationsAfterOrganizationsToPerformTasks);

                // Groups must run after the restricted-resources download, because that step sets
                // RestrictedResourcesSupported, which decides whether groups are fetched at all.
                await DownloadAndStoreGroups();
                // Client messages are fetched only when the user's permissions enable them. A
                // failure there also rolls back the whole sync, because SynchronizeClientMessages
                // rethrows.
                await CheckAndSyncClientMessages();

				// Handlers run inside the open transaction and before the sync time is saved, so
				// an exception from a handler also triggers the rollback.
				await AsyncEventHandlerHelper.InvokeAllAsync(OnCacheSynchronizing, organizationsSynced);

				// The sync time is written only after every download succeeded. It is the value
				// IsCacheValid measures from.
				await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DataSyncedTime, TimeManager.GetTimeUTC());

				Logger.Debug(DEBUG_TAG, "Starting sanitize of client convenience mappings");
				// Runs after the new clients are stored, so last-visited client entries can be
				// checked against the refreshed data. It returns the number of entries removed.
				int sanitizedClientConvenienceMappings = await modelManager.SanitizeClientConvenienceList(ClientConvenienceListType.LastVisited);
				Logger.Debug(DEBUG_TAG, $"{sanitizedClientConvenienceMappings} client convenience mappings removed");
			}
			catch (AssistedLivingException ee)
			{
				Logger.Error(DEBUG_TAG, $"AssistedLivingExceptionException while syncing BasicData: {ee}", ee);
				caughtSyncException = ee;
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, $"Exception while syncing BasicData; {ex}", ex);
				caughtSyncException = ex;
			}

			if (caughtSyncException != null)
			{
				Logger.Warn(DEBUG_TAG, "Rollback on transaction and relay exception!");
				// Rolls back the database changes. The settings manager keeps a cached copy of
				// DataSyncedTime, so it is reloaded next to drop the value written inside the
				// failed try block.
				await modelManager.RollbackTransaction();
				await settingsManager.ReloadCachedCoreSetting(AssistedLivingSettingTypes.DataSyncedTime);

				// Puts back the organization list that was current before the sync, so later
				// per-organization calls use the ids that match the restored database.
				organizationsSynced.Clear();
				organizationsSynced.AddRange(oldOrganizations);

				await AsyncEventHandlerHelper.InvokeAllAsync(OnRollback);
				
				// Rollback listeners have already run, so callers receive the original exception
				// after local state is consistent again.
				throw caughtSyncException;
			}

			Logger.Info(DEBUG_TAG, "Database transaction commit started");
			// Commit happens before timing and completion events, so OnCacheSynchronizeCompleted
			// handlers see committed data.
			await modelManager.CommitTransaction();
			Logger.Info(DEBUG_TAG, "Database transaction commit completed");

			stopwatch.Stop();

			// Weighted date 70% history 30% current
			var historyWeight = 0.7;
			var newWeight = 0.3;
			// Blends the stored duration with this run's. Example: stored 100 s, this run 50 s
			// gives 100*0.7 + 50*0.3 = 85. With no stored value (0), the raw elapsed seconds are
			// used.
			var timeTaken = settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.SyncAllTimeTaken) > 0 ? (settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.SyncAllTimeTaken) * historyWeight) + (stopwatch.Elapsed.TotalSeconds * newWeight) : stopwatch.Elapsed.TotalSeconds;
			
			// The int cast truncates, so 85.9 would be stored as 85.
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.SyncAllTimeTaken, (int) timeTaken);

			if (OnCacheSynchronizeCompleted != null)
			{
				await AsyncEventHandlerHelper.InvokeAllAsync(OnCacheSynchronizeCompleted);
			}

			Logger.Info(DEBUG_TAG, "Sync all Completed");
			analyticsManager.TrackEvent("Cache Sync All Completed", new Dictionary<string, string> {{"TimeTaken", $"{(int)stopwatch.Elapsed.TotalSeconds}"}});
			
			return true;
		}

		// Syncs only resources and the organizations required to get the resources for the currently logged in user
		public async Task<bool> SynchronizeResources()
		{
			Logger.Info(nameof(ServerConnection) + "." + "SyncResources", "Starting to Sync Resources");
			
			Exception caughtSyncException = null;
			await modelManager.BeginTransaction();

			try
			{
				// Load organizations without clients, resources, and groups
				var organizations = await DownloadAndStoreOrganizations();
				// organizationsSynced is replaced before the resource download reads it. On
				// failure only the database transaction is rolled back; this collection keeps the
				// newly downloaded organizations.
				organizationsSynced.Clear();
				organizationsSynced.AddRange(organizations);

				// Load resources
				await DownloadAndStoreResources();
			}
			catch (Exception ex)
			{
				Logger.Error(nameof(ServerConnection) + "." + "SyncResources", $"Exception while sync resources; {ex}", ex);
				caughtSyncException = ex;
			}

			if (caughtSyncException != null)
			{
				Logger.Warn(nameof(ServerConnection) + "." + "SyncResources", "Rollback on transaction and relay exception!");
				await modelManager.RollbackTransaction();
				throw caughtSyncException;
			}

			await modelManager.CommitTransaction();

			Logger.Info(nameof(ServerConnection) + "." + "SyncResources", "Sync all Completed");
			return true;
		}

		/// <summary>
		/// Can run on its own or from within SynchronizeCache. It needs a connection and a
		/// non-empty organizationsSynced, and it rethrows every failure after logging it.
		/// </summary>
		public async Task<bool> SynchronizeClientMessages()
		{

            Logger.Info(DEBUG_TAG, "Starting to Sync Client Messages");
			
			try
			{
				var serverConnectionState = await connectionStatusManager.GetConnectionStatus<ServerConnection>();

				if (serverConnectionState != ServerConnectionState.Connected)
				{
					throw new SharedCoreException(SharedCoreErrorCode.SyncCacheCalledWhileOffline);
				}

				Logger.Debug(DEBUG_TAG, "Starting update Client Messages");

				// we use current copy of organizations, which is populated at Initialize or SyncCache.
				await DownloadAndStoreClientMessages(organizationsSynced);
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, $"Exception while syncing Client Messages; {ex}", ex);
				throw;
			}

			Logger.Info(DEBUG_TAG, "Sync Client Messages Completed");
			return true;
		}

		/// <summary>
		/// Only the cache data is cleared here, and OnCacheClear fires afterwards. ClearAllData
		/// below is the wider variant with its own OnFullCacheClear event.
		/// </summary>
		public async Task ClearCacheData()
		{
			Logger.Debug(DEBUG_TAG, "Removing old cache");

			await modelManager.ClearCacheData();

			await AsyncEventHandlerHelper.InvokeAllAsync(OnCacheClear);
		}

		public async Task ClearAllData()
		{
			Logger.Debug(DEBUG_TAG, "Removing old cache");

			await modelManager.ClearAllData();

			await AsyncEventHandlerHelper.InvokeAllAsync(OnFullCacheClear);
		}

		public async Task DownloadAndStoreSettings()
		{
			var appSettingsResponse = await DownloadSettings();
			await StoreSettings(appSettingsResponse);
		}

		/// <summary>
		/// Throws SyncCacheCalledWhileOffline when not connected and WrongResponseFromServer for a
		/// null response. Inside SynchronizeCache either one leads to rollback.
		/// </summary>
		internal async Task<JsonSettingsResponse> DownloadSettings()
		{
			Logger.Info(DEBUG_TAG, "Downloading settings from server.");

			var serverConnectionState = await connectionStatusManager.GetConnectionStatus<ServerConnection>();

			if (serverConnectionState != ServerConnectionState.Connected)
			{
				throw new SharedCoreException(SharedCoreErrorCode.SyncCacheCalledWhileOffline);
			}

			var appSettingsResponse = await serverConnection.GetAppSettings();

			if (appSettingsResponse == null)
			{
				throw new SharedCoreException(SharedCoreErrorCode.WrongResponseFromServer);
			}

			return appSettingsResponse;
		}

		/// <summary>
		/// Copies each server setting into the settings manager, then configures remote logging
		/// from the stored values and notifies OnSettingsSynced.
		/// </summary>
		internal async Task StoreSettings(JsonSettingsResponse appSettingsResponse)
		{
			Logger.Info(PROFILE_TAG, "Storing App Settings");

			// Every setting below dereferences Settings, so a null here fails before anything is
			// written.
			if (appSettingsResponse.Settings == null)
			{
				throw new InvalidOperationException("AppSettingsResponse.Settings is null");
			}
			
			await settingsManager.UpdateCoreSetting(SharedSettingTypes.InitiateSamlSsoUrl, appSettingsResponse.Settings.InitiateSamlSsoUrl);

			// Maps the server's integer to a tab: 0 Clients, 1 SearchLock, 2 VisitedClients. Any
			// other value falls back to Clients.
			switch (appSettingsResponse.Settings.DefaultTab)
			{
				case 0:
					await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DefaultTab, DefaultClientsTab.Clients);
					break;
				case 1:
					await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DefaultTab, DefaultClientsTab.SearchLock);
					break;
				case 2:
					await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DefaultTab, DefaultClientsTab.VisitedClients);
					break;
				default:
					await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DefaultTab, DefaultClientsTab.Clients);
					break;
			}

			// Each ParseEnum call passes the enum value to use as the fallback for that setting.
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.LoginMethodType, appSettingsResponse.Settings.LoginMethod.ToString().ParseEnum(LoginMethod.Basic));
			await settingsManager.UpdateCoreSetting(SharedSettingTypes.LoginNameCharactersType, appSettingsResponse.Settings.LoginNameCharacters.ParseEnum(LoginNameCharacters.Alphanumeric));
			await settingsManager.UpdateCoreSetting(SharedSettingTypes.PasswordCharactersType, appSettingsResponse.Settings.PasswordCharacters.ParseEnum(PasswordCharacters.Alphanumeric));
			// The server sends the delay as a number of hours, which is stored as a TimeSpan.
			await settingsManager.UpdateCoreSetting(SharedSettingTypes.AutoLogoutDelay, TimeSpan.FromHours(appSettingsResponse.Settings.AutoLogoutDelay));	
			// A server value of 0 is replaced by 10080 before storing. Because IsCacheValid reads
			// this setting as minutes, a zero from the server does not turn off caching.
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.CacheDuration, appSettingsResponse.Settings.CacheDuration == 0 ? 10080 : appSettingsResponse.Settings.CacheDuration );
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.LockScreenDelay, appSettingsResponse.Settings.LockScreenDelay);
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.UpdateHourStart, appSettingsResponse.Settings.RefreshDataFromHour);
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.UpdateHourRandomDelay, appSettingsResponse.Settings.RefreshDataRandomDelay);
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.RequireAutomaticTimeAndTimeZone, appSettingsResponse.Settings.RequireAutomaticTimeAndTimeZone);
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.ServerTimeZoneInfoId, appSettingsResponse.Settings.ServerTimeZoneInfoId);
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseServerUrl, appSettingsResponse.Settings.UrlToLogServer);
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseLogLevel, appSettingsResponse.Settings.LogLevel);
			// A log level above zero turns logging on; zero or less turns it off.
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseEnabled, appSettingsResponse.Settings.LogLevel > 0);
			
			Logger.Info(PROFILE_TAG, "Storing App Settings Complete");

			var os = nativeImplementations.GetOperatingSystem();
			// Several fields are read back from settings just written above, so this block must
			// stay after those updates.
			var sharedLighthouseConfig = new LighthouseTargetConfig
			{
				IsEnabled = appSettingsResponse.Settings.LogLevel > 0,
				SystemIdentifier = settingsManager.GetCoreSetting<string>(SharedSettingTypes.LicenseKey),
				DeviceIdentifier = settingsManager.GetCoreSetting<string>(SharedSettingTypes.Identifier),
				ServerUrl = settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.LighthouseServerUrl),
				LogLevel = settingsManager.GetCoreSetting<int>(AssistedLivingSettingTypes.LighthouseLogLevel),
				DeviceModel = SharedEssentials.GetDeviceInfo.Model,
				DeviceOSVersion = $"{os.ReleaseVer} {os.Id} {os.Incremental}",
				SoftwareVersion = settingsManager.GetCoreSetting<string>(SharedSettingTypes.AppVersion)
			};

			Logger.ConfigureLighthouse(sharedLighthouseConfig);

			// Handlers receive the raw server settings object, not the values as converted for
			// storage.
			await AsyncEventHandlerHelper.InvokeAllAsync(OnSettingsSynced, appSettingsResponse.Settings);
		}
		
		private async Task<List<Organization>> DownloadAndStoreOrganizations()
		{
			Logger.Info(PROFILE_TAG, "Downloading Organizations");
			var response = await serverConnection.GetOrganizations();
			Logger.Info(PROFILE_TAG, "Organizations downloaded");

			// An empty list is reported as PhoneNotInOrganisation. In SynchronizeCache this is
			// caught by the AssistedLivingException branch and rolled back.
			if (response.Organizations.Count == 0)
			{
				throw new AssistedLivingException(AssistedLivingErrorCode.PhoneNotInOrganisation);
			}

			Logger.Info(PROFILE_TAG, $"Storing {response.Organizations.Count} organizations to DB");
			var organizations = new List<Organization>();

			foreach (var organization in response.Organizations)
			{
				organizations.Add(serverConnection.Mapper.MapToModel<JsonOrganization, Organization>(organization));
			}

			await modelManager.StoreOrganizations(organizations);
			Logger.Info(PROFILE_TAG, "Storing organizations completed");

			// The mapped list is returned so the caller can replace organizationsSynced with
			// exactly what was stored.
			return organizations;
		}
		
		private async Task DownloadAndStoreClients()
		{
			if (organizationsSynced.Count == 0)
			{
				throw new SharedCoreException(SharedCoreErrorCode.WrongResponseFromServer);
			}
			
			Logger.Info(PROFILE_TAG, "Downloading Clients");
			// One request covers all synced organizations, passed as their ObjectIds.
			var response = await serverConnection.GetClients(organizationsSynced.Select(o => o.ObjectId).ToList());
			Logger.Info(PROFILE_TAG, "Clients downloaded");
			
			Logger.Info(PROFILE_TAG, $"Storing {response.Clients.Count} clients to DB");
			var clients = new ClientCollection();

			var clientAddresses = new ClientAddressCollection();
			var clientPhonenumbers = new ClientPhoneNumberCollection();
			var clientComments = new ClientCommentCollection();

			// Addresses, comments and phone numbers are flattened into their own collections. Each
			// one is linked back through the JSON client's Id, since the mapped child records do
			// not carry it.
			foreach (var client in response.Clients)
			{
				clients.Add(serverConnection.Mapper.MapToModel<JsonClient, Client>(client));

				foreach (var jsonClientAddress in client.Addresses)
				{
					var address = serverConnection.Mapper.MapToModel<JsonClientAddress, ClientAddress>(jsonClientAddress);
					address.ClientId = client.Id;
					clientAddresses.Add(address);
				}

				foreach (var jsonClientComment in client.Comments)
				{
					var comment = serverConnection.Mapper.MapToModel<JsonClientComment, ClientComment>(jsonClientComment);
					comment.ClientId = client.Id;
					clientComments.Add(comment);
				}

				foreach (var jsonClientPhoneNumber in client.PhoneNumbers)
				{
					var number = serverConnection.Mapper.MapToModel<JsonClientPhoneNumber, ClientPhoneNumber>(jsonClientPhoneNumber);
					number.ClientId = client.Id;
					clientPhonenumbers.Add(number);
				}
			}

			// Clients are stored before their child records, which reference them by ClientId.
			await modelManager.StoreClients(clients);
			await modelManager.StoreClientAddresses(clientAddresses);
			await modelManager.StoreClientPhoneNumbers(clientPhonenumbers);
			await modelManager.StoreClientComments(clientComments);
			
			Logger.Info(PROFILE_TAG, "Storing clients completed");
		}
		
		private async Task DownloadAndStoreResources()
		{
			if (organizationsSynced.Count == 0)
			{
				throw new SharedCoreException(SharedCoreErrorCode.WrongResponseFromServer);
			}
			
			Logger.Info(PROFILE_TAG, "Downloading Resources");
			var response = await serverConnection.GetResources(organizationsSynced.Select(o => o.ObjectId).ToList());
			Logger.Info(PROFILE_TAG, "Resources downloaded");

			Logger.Info(PROFILE_TAG, $"Storing {response.Resources.Count} resources to DB");
			var resources = new List<Resource>();

			var resourceOrganizationRoleTypeMappings = new ResourceOrganizationRoleTypeMappingCollection();
			var resourceOrganizationMapping = new ResourceOrganizationMappingCollection();

			// Each OrganizationRoles entry adds one resource-organization mapping and one
			// role-type mapping. Example: a resource with two entries yields two of each.
			foreach (var resource in response.Resources)
			{
				resources.Add(serverConnection.Mapper.MapToModel<JsonResource, Resource>(resource));

				foreach (var jsonClientOrganizationRolesKeyValuePair in resource.OrganizationRoles)
				{
					resourceOrganizationMapping.Add(new ResourceOrganizationMapping
					{
						ResourceId = resource.Id,
						OrganizationId = jsonClientOrganizationRolesKeyValuePair.OrganizationId
					});

					resourceOrganizationRoleTypeMappings.Add(new ResourceOrganizationRoleTypeMapping
					{
						ResourceId = resource.Id,
						OrganizationId = jsonClientOrganizationRolesKeyValuePair.OrganizationId,
						RoleTypeId = jsonClientOrganizationRolesKeyValuePair.RoleTypeId
					});
				}
			}

			await modelManager.StoreResources(resources);
			await modelManager.StoreResourceOrganizationMappings(resourceOrganizationMapping);
			// Role-type mappings go to the permission manager, not the model manager, unlike the
			// resources and organization mappings above.
			await permissionManager.SetResourceRoleTypeMappings(resourceOrganizationRoleTypeMappings);
			
			Logger.Info(PROFILE_TAG, "Storing resources completed");
		}
		
		private async Task DownloadAndStoreRestrictedResources()
		{
			if (organizationsSynced.Count == 0)
			{
				throw new SharedCoreException(SharedCoreErrorCode.WrongResponseFromServer);
			}
			
			Logger.Info(PROFILE_TAG, "Downloading Restricted Resources");
			var restrictedResourcesResponse = await serverConnection.GetRestrictedResources(organizationsSynced.Select(o => o.ObjectId).ToList());
			Logger.Info(PROFILE_TAG, "Restricted Resources downloaded");

			// A null response is taken as the server not supporting restricted resources. The flag
			// is set to false, and DownloadAndStoreGroups then fetches groups instead.
			if (restrictedResourcesResponse == null)
			{
				await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.RestrictedResourcesSupported, false);
				return;
			}
			
			await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.RestrictedResourcesSupported, true);
			Logger.Info(PROFILE_TAG, $"Storing {restrictedResourcesResponse.Organizations.Sum(x => x.Resources.Count)} resources to DB");

			var restrictedResources = new RestrictedResourceCollection();

			foreach (var jsonOrganizationResourceCollection in restrictedResourcesResponse.Organizations)
			{
				// Uses the MapToModel overload that takes an existing target, mapping every
				// organization's resources into the single shared collection.
				serverConnection.Mapper.MapToModel(jsonOrganizationResourceCollection, restrictedResources);
			}

			await modelManager.StoreRestrictedResources(restrictedResources);

			Logger.Info(PROFILE_TAG, "Storing restricted resources completed");
		}
		
		private async Task DownloadAndStoreGroups()
		{
			// When restricted resources are supported, groups are skipped entirely and
			// OnGroupsSynced is not raised.
			if (settingsManager.GetCoreSetting<bool>(AssistedLivingSettingTypes.RestrictedResourcesSupported))
			{
				return;
			}
			
			if (organizationsSynced.Count == 0)
			{
				throw new SharedCoreException(SharedCoreErrorCode.WrongResponseFromServer);
			}
			
			Logger.Info(PROFILE_TAG, "Downloading Groups");
			var groupsResponse = await serverConnection.GetGroups(organizationsSynced.Select(o => o.ObjectId).ToList());
			Logger.Info(PROFILE_TAG, "Groups downloaded");
			analyticsManager.TrackEvent("Groups downloaded", new Dictionary<string, string>{{ "Number of groups", groupsResponse.Groups.Count.ToString()}});

			Logger.Info(PROFILE_TAG, $"Storing {groupsResponse.Groups.Count} groups to DB");
			var groups = new GroupCollection();
			// Group ids and names are regenerated per sync as 1, 2, 3 and so on, with names
			// Group1, Group2. Any server id on the JSON group is overwritten.
			var grpId = 0;
			foreach (var jsonGroup in groupsResponse.Groups)
			{
				grpId++;
				// The JSON object itself is changed, so the relation updates below and the
				// OnGroupsSynced handlers all see the renumbered ids.
				jsonGroup.Id = grpId.ToString();
				var group = serverConnection.Mapper.MapToModel<JsonGroup, Group>(jsonGroup);
				group.Name = "Group" + grpId;
				groups.Add(group);

				if (jsonGroup.ResourceIds != null)
				{
					// Resource and client relations are written per group before StoreGroups
					// stores the group rows. Null id lists leave that relation untouched.
					await modelManager.UpdateResourceRelationsToGroup(jsonGroup.Id, jsonGroup.ResourceIds);
				}

				if (jsonGroup.ClientIds != null)
				{
					await modelManager.UpdateClientRelationsToGroup(jsonGroup.Id, jsonGroup.ClientIds);
				}
			}

			await modelManager.StoreGroups(groups);
			await AsyncEventHandlerHelper.InvokeAllAsync(OnGroupsSynced, groupsResponse.Groups);
			Logger.Info(PROFILE_TAG, "Storing groups completed");
		}

		private async Task DownloadAndStorePermissionsAndRoleTypes()
		{
			Logger.Info(PROFILE_TAG, "Downloading Permissions");
			var permissionsResponse = await serverConnection.GetPermissions();
			Logger.Info(PROFILE_TAG, "Permissions downloaded");
			
			Logger.Info(PROFILE_TAG, "Downloading RoleTypes");
			var roleTypesResponse = await serverConnection.GetRoleTypes();
			Logger.Info(PROFILE_TAG, "RoleTypes downloaded");
			
			// A null permissions response is tolerated and counted as 0; the role types response
			// is used without a null check.
			Logger.Info(PROFILE_TAG, $"Storing {roleTypesResponse.RoleTypes.Count} RoleTypes and {permissionsResponse?.Permissions.Count ?? 0} Permissions to DB");

			var permissions = new ResourcePermissionCollection();
			// With no permissions, an empty collection is still passed on, so role types and their
			// mappings are stored regardless.
			if (permissionsResponse != null && permissionsResponse.Permissions.Count > 0)
			{
				foreach (var jsonPermission in permissionsResponse.Permissions)
				{
					permissions.Add(serverConnection.Mapper.MapToModel<JsonPermission, ResourcePermission>(jsonPermission));
				}
			}
			else
			{
				Logger.Info(PROFILE_TAG, "No Permissions Downloaded");
			}

			var roleTypes = new RoleTypeCollection();
			var roleTypePermissionMappings = new RoleTypePermissionMappingCollection();
			foreach (var jsonRoleType in roleTypesResponse.RoleTypes)
			{
				var roleType = serverConnection.Mapper.MapToModel<JsonRoleType, RoleType>(jsonRoleType);
				roleTypes.Add(roleType);

				foreach (var permission in jsonRoleType.Permissions)
				{
					roleTypePermissionMappings.Add(new RoleTypePermissionMapping
					{
						RoleTypeId = roleType.ObjectId,
						PermissionId = permission.Value,
					});
				}
			}

			// Permissions, role types and their mappings are handed over together in one call.
			await permissionManager.SetPermissions(permissions, roleTypes, roleTypePermissionMappings);
			
			Logger.Info(PROFILE_TAG, "Storing RoleTypes and Permissions completed");
		}
		
		private async Task DownloadAndStoreClientMessages(OrganizationCollection organisations)
		{
			if (organisations.Count == 0)
			{
				throw new SharedCoreException(SharedCoreErrorCode.WrongResponseFromServer);
			}
			
			Logger.Info(PROFILE_TAG, "Downloading ClientMessages");

			var response = await serverConnection.GetClientMessages(organisations.Select(o => o.ObjectId).ToList());
			
			Logger.Info(PROFILE_TAG, "ClientMessages downloaded");

			// A null response leaves the stored messages untouched, because the removal below is
			// never reached.
			if (response == null)
			{
				Logger.Info(PROFILE_TAG, "ClientMessages not returned by server, probably missing support for ClientMessages.");
				return;
			}

			Logger.Info(PROFILE_TAG, $"Processing {response.ClientMessages.Count} ClientMessages to DB");

			var clientMessages = new ClientMessageCollection();
			var clientMessagesReadBy = new ClientMessageReadByCollection();

			foreach (var jsonClientMessage in response.ClientMessages)
			{
				var clientMessage = serverConnection.Mapper.MapToModel<JsonClientMessage, ClientMessage>(jsonClientMessage);
				// Each message gets a fresh ReadBy collection, filled from its JSON entries and
				// linked by the message's ObjectId.
				clientMessage.ReadBy = new ClientMessageReadByCollection();
				foreach (var jsonClientMessageReadBy in jsonClientMessage.ReadBy)
				{
					var readBy = serverConnection.Mapper.MapToModel<JsonClientMessageReadBy, ClientMessageReadBy>(jsonClientMessageReadBy);
					readBy.ClientMessageId = clientMessage.ObjectId;

					clientMessage.ReadBy.Add(readBy);
				}

				clientMessages.Add(clientMessage);
			}
			
			Logger.Info(PROFILE_TAG, $"Storing {clientMessages.Count} ClientMessages and {clientMessagesReadBy.Count} ClientMessagesReadBy to DB...");

			// Replaces all stored messages rather than merging with them: existing rows are
			// removed, then the downloaded set is stored.
			await modelManager.RemoveAllClientMessages();
			await modelManager.StoreClientMessages(clientMessages);

			Logger.Info(PROFILE_TAG, $"Storing {nameof(ClientMessage)}s completed");
		}
		
		[Obsolete("Temporary solution")]
		private Task CheckAndSyncClientMessages()
		{
			// Client messages are synced only when the current user's permissions enable them;
			// otherwise a completed task is returned, so the caller's await finishes at once.
			if (authurization.Permissions.EnableClientMessages)
			{
				return SynchronizeClientMessages();
			}
			
			return Task.CompletedTask;
		}
	}
}
