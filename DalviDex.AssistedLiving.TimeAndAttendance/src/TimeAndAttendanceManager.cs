/*
 * Coordinates the time-and-attendance module. The constructor wires authorization, the storage
 * model, the server connection, the sync manager and the workspace together, and subscribes to
 * authorization, cache-sync and connectivity events. Initialize must then run to register
 * permissions and settings, initialize the model and add the server to connection monitoring.
 * TimerTicked is driven from outside: on every tick it pushes the active workshift's unsent state
 * to the server, retries unsubmitted reports at most every 15 minutes and, on a two-hour schedule,
 * reports stored workshifts and purges finished workshifts and planned workshifts from local
 * storage. Two timestamp properties hold that schedule, and the event handlers move them to bring
 * the next run forward.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Model.Cache;
using DalviDex.AssistedLiving.TimeAndAttendance.ResourcePermissions;
using DalviDex.AssistedLiving.TimeAndAttendance.Server;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Cache;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Workspace;
using SharedCore.Analytics;
using SharedCore.Authorization;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Notifications;
using SharedCore.ResourcePermissions;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Time;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RalteVia.Tests")]

namespace DalviDex.AssistedLiving.TimeAndAttendance
{
	public class TimeAndAttendanceManager
	{
		/// <summary>
		/// Log tag used by the ongoing-sync guard, the resource-activity sync and the connectivity
		/// handler; most other log calls here pass literal tags instead.
		/// </summary>
		private const string DEBUG_TAG = "TimeAndAttendanceManager";
		
		/// <summary>
		/// Raised after the workspace has refreshed itself following a completed cache
		/// synchronization, so subscribers see the updated workspace.
		/// </summary>
		public event AsyncEventHandlerHelper.SingleAsyncEventHandler? CacheUpdated;
		
		/// <summary>
		/// Kept internal and concrete so this class can reach its ReportHandler; outside callers
		/// get it through the Cache interface property.
		/// </summary>
		internal readonly TimeAndAttendanceSyncManager cacheManager;
		
		public TimeAndAttendanceManager(
			IAssistedLivingAuthorization assistedLivingAuthorization,
			IBaseSQLiteStorage baseSqlStorage,
			IPermissionManager permissionManager,
			IConnectionStatusManager connectionStatusManager,
			ISettingsManager settingsManager,
			INotificationManager notificationManager,
			IAnalytics analytics,
			IAssistedLivingSyncManager assistedLivingSyncManager
		)
		{
			// Collaborators passed in are stored first, because the objects built below are
			// constructed from these properties.
			this.ConnectionStatus = connectionStatusManager;
			this.Permissions = permissionManager;
			this.Settings = settingsManager;
			this.Analytics = analytics;
			
			// Authorization is built before Model, Server, the sync manager and the workspace,
			// since each of them takes it as a constructor argument.
			this.Authorization = new TimeAndAttendanceAuthorization(assistedLivingAuthorization, Permissions);
			// The handler only moves the workshift-processing schedule, so an authorization change
			// leads to a background workshift pass on the next tick about five seconds later.
			this.Authorization.AuthorizationChanged += Authorization_AuthorizationChanged;
			this.Model         = new ModelManager(baseSqlStorage, Settings, Authorization);
			// Registers TimeAndAttendanceApi with the Xamarin.Forms DependencyService, so later
			// lookups of ITimeAndAttendanceApi through that service return this implementation.
			Xamarin.Forms.DependencyService.Register<ITimeAndAttendanceApi, TimeAndAttendanceApi>();
			this.Server        = new ServerConnection(this.Authorization, this.Settings);
			// The sync manager shares the same Model, Server and Authorization instances as this
			// class, so stored changes and server calls go through one path.
			this.cacheManager  = new TimeAndAttendanceSyncManager(assistedLivingSyncManager, Authorization, this.Model, Settings, Permissions, this.Server,
				this.ConnectionStatus);
			
			this.CurrentWorkspace = new WorkspaceManager(this.Authorization, this.cacheManager, this.Model, notificationManager);
			// Each completed shared cache synchronization refreshes the workspace and then raises
			// CacheUpdated, through OnCacheUpdate.
			assistedLivingSyncManager.OnCacheSynchronizeCompleted += this.OnCacheUpdate;
			
			// Regaining internet resets the report-sync schedule so unsubmitted reports are
			// retried on the next tick.
			connectionStatusManager.InternetConnectionChanged += this.ConnectionStatus_InternetConnectionChanged;
		}
		
		/// <summary>
		/// Read-only view of the same sync manager held in cacheManager.
		/// </summary>
		public ITimeAndAttendanceSyncManager Cache => cacheManager;
		public ITimeAndAttendanceAuthorization Authorization { get; }
		 
		public WorkspaceManager CurrentWorkspace { get; }
		public ModelManager      Model           { get; }
		public ServerConnection  Server          { get; }
		
		internal IAnalytics               Analytics        { get; }
		internal ISettingsManager         Settings         { get; }
		internal IPermissionManager       Permissions      { get; }
		internal IConnectionStatusManager ConnectionStatus { get; }
		
		/// <summary>
		/// Local-time thresholds; a background job runs on the first tick whose local time is
		/// strictly later than its threshold. Both are DateTime.MinValue until Initialize sets
		/// them.
		/// </summary>
		internal DateTime BackgroundWorkshiftProcessTime { get; set; }
		internal DateTime BackgroundSyncReportsTime      { get; set; }
		
		/// <summary>
		/// Must complete before TimerTicked is used. Permission and setting types are registered
		/// before the model initializes, and the server is configured before it is handed to the
		/// connection status manager for monitoring.
		/// </summary>
		public async Task Initialize()
		{
			TimeAndAttendancePermissionType.RegisterPermisstionTypes(this.Permissions);
			await TimeAndAttendanceSettingTypes.RegisterCoreSettingTypes(Settings);
			
			await Model.Initialize();
			
			this.Server.Setup();
			this.ConnectionStatus.AddServer(this.Server);
			
			// Setting both thresholds to now means both background jobs run on the first tick
			// after initialization.
			this.BackgroundWorkshiftProcessTime = TimeManager.GetTimeLocal();
			this.BackgroundSyncReportsTime      = TimeManager.GetTimeLocal();
		}

		/// <summary>
		/// Called repeatedly from outside. The active workshift is synced on every tick; the two
		/// heavier jobs are gated by their thresholds, and each job catches its own exceptions so a
		/// failure in one does not stop the other.
		/// </summary>
		public async Task TimerTicked()
		{
			await this.SyncOngoingWorkshift();
			
			if (TimeManager.GetTimeLocal() > this.BackgroundSyncReportsTime)
			{
				// The next attempt is scheduled before this one runs, so a failing sync still
				// waits 15 minutes; for example, a run at 10:00 blocks further runs until a tick
				// after 10:15.
				BackgroundSyncReportsTime = TimeManager.GetTimeLocal().AddMinutes(15);
				try
				{
					Logger.Debug($"RenritoPhoneSharedCore.Timer", $"Background reporting trying to report unsynchronized objects");
					await cacheManager.ReportHandler.SyncAllUnsubmittedReports();
				}
				catch (Exception e)
				{
					Logger.Error($"RenritoPhoneSharedCore.Timer", $"Exception during Background reporting: {e}", e);
				}
			}

			if (TimeManager.GetTimeLocal() > this.BackgroundWorkshiftProcessTime)
			{
				// Two hours are added to the previous threshold rather than to now. A threshold at
				// 08:00 with a tick at 08:01 gives 10:00, and after a long gap the job fires on
				// successive ticks until the threshold passes the current time.
				this.BackgroundWorkshiftProcessTime = BackgroundWorkshiftProcessTime.AddHours(2);
				try
				{
					Logger.Debug($"RenritoPhoneSharedCore.Timer", "Doing background Sync of Stored Workshifts");
					await this.SyncStoredWorkshifts();
					Logger.Debug($"RenritoPhoneSharedCore.Timer", "Doing background Workshift CleanUp");
					// Planned workshifts are purged before performed ones. CleaupWorkshifts keeps
					// pre-planned workshifts whose planned workshift still exists, so doing
					// planned first lets stale ones become removable in the same pass.
					await this.CleanupPlannedWorkshifts();
					await this.CleaupWorkshifts();
				}
				catch (Exception e)
				{
					Logger.Error($"RenritoPhoneSharedCore.Timer", $"Exception during background Workshift Process, Message: {e}", e);
				}
			}
		}
		
		/// <summary>
		/// Reports every locally stored workshift that is not fully reported, except the active
		/// one, which SyncOngoingWorkshift handles. The connection is checked once for the whole
		/// batch, and each workshift has its own try/catch so one failure does not stop the rest.
		/// </summary>
		private async Task SyncStoredWorkshifts()
		{
			WorkshiftCollection storedWorkshifts = await this.Model.GetWorkshiftsNotFullyReported();
			
			Logger.Debug("RenritoPhoneSharedCore", $"Found {storedWorkshifts.Count()} stored workshifts to sync");
			
			ServerConnectionState connectionState = await this.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
			if (connectionState == ServerConnectionState.Connected)
			{
				foreach (PerformedWorkshift workshift in storedWorkshifts)
				{
					try
					{
						// The active workshift is skipped here so two code paths never report it
						// on the same tick.
						if (this.CurrentWorkspace.ActiveWorkshift?.ObjectId == workshift.ObjectId)
						{
							Logger.Info(DEBUG_TAG, $"Ignored StoredSync of Workshift {workshift.ObjectId} since it is ongoing!");
							continue;
						}
						
						// Each workshift follows a fixed order: its start if not yet sent, then
						// its activities, then one final transition (delete, end, sign, or a
						// forced end).
						if (!workshift.StartReported)
						{
							await this.Server.StartWorkshift(workshift, this.Model);
						}

						PerformedClientActivityCollection performedClientActivities = await this.Model.GetPerformedClientActivitiesByWorkshiftId(workshift.ObjectId);
						// Only states with something left to send are selected; reported, planned,
						// validation-failure and conflict activities are left out. Each selected
						// activity is reloaded by id in SyncClientActivity.
						PerformedClientActivity[] clientActivitiesToProcess = performedClientActivities.FindAll(x => x.CurrentState == ActivityState.Ongoing || x.CurrentState == ActivityState.Ended || 
							x.CurrentState == ActivityState.Declined || x.CurrentState == ActivityState.Deleted).ToArray();
						if (clientActivitiesToProcess.Any())
						{
							Logger.Debug("RenritoPhoneSharedCore", $"Found {clientActivitiesToProcess.Count()} ClientActivities in stored workshift: {workshift.ObjectId} to sync");
							foreach (PerformedClientActivity clientActivity in clientActivitiesToProcess)
							{
								await this.SyncClientActivity(clientActivity.ObjectId);
							}
						}

						PerformedResourceActivityCollection resourceActivities = await this.Model.GetPerformedResourceActivitiesByWorkshiftId(workshift.ObjectId);
						PerformedResourceActivity[] resourceActivitiesToProcess = resourceActivities.FindAll(x => x.CurrentState == ActivityState.Ongoing || x.CurrentState == ActivityState.Ended || x.CurrentState == ActivityState.Declined || x.CurrentState == ActivityState.Deleted).ToArray();
						if (resourceActivitiesToProcess.Any())
						{
							Logger.Debug("RenritoPhoneSharedCore", $"Found {resourceActivitiesToProcess.Count()} ResourceActivities in stored workshift: {workshift.ObjectId} to sync");
							foreach (PerformedResourceActivity resourceActivity in resourceActivitiesToProcess)
							{
								await this.SyncResourceActivity(resourceActivity.ObjectId);
							}
						}
						
						// Exactly one final transition is chosen, checked in this order: Deleted,
						// Ended, Approved, and otherwise an overdue start-reported workshift.
						if (workshift.State == WorkshiftState.Deleted)
						{
							Logger.Debug("RenritoPhoneSharedCore", $"Workshift {workshift.ObjectId} is marked Deleted, StartReported: {workshift.StartReported}, Deleting it");
							await this.Server.DeleteWorkshift(workshift, this.Model);
						}
						else if (workshift.State == WorkshiftState.Ended)
						{
							await this.Server.EndWorkshift(workshift, this.Model);
						}
						else if (workshift.State == WorkshiftState.Approved)
						{
							await this.Server.SignWorkshift(workshift, this.Model);
						}
						else if(workshift.StartReported)
						{
							DateTime now = TimeManager.GetTimeUTC();
							// Forced end for a workshift whose start was reported but which is
							// still open: with StartTime 50 hours before the UTC now, TotalHours
							// is 50, greater than 48, so an end is sent. A workshift whose start
							// was never reported is left untouched here.
							if ((now - workshift.StartTime).TotalHours > 48)
							{
								Logger.Debug("RenritoPhoneSharedCore", $"Workshift {workshift.ObjectId} was StartReported: {workshift.StartReported} and was Started {workshift.StartTime} this is more that 48 hours ago, end it");
								await this.Server.EndWorkshift(workshift, this.Model);
							}
						}
					}
					catch (AbstractException e)
					{
						Logger.Error("RenritoPhoneSharedCore", $"RenritoException when syncing stored workshift {workshift.ObjectId} Message: {e}", e);
					}
					catch (Exception e)
					{
						Logger.Error("RenritoPhoneSharedCore", $"Exception when syncing stored workshift {workshift.ObjectId} Message: {e}", e);
					}
				}
			}
			else
			{
				Logger.Debug("RenritoPhoneSharedCore", "Server connection not available, unable to sync. ");
			}
		}
		
		/// <summary>
		/// Pushes the active workshift's pending state. The connection is checked before each
		/// network phase, and a failed check returns at once, so the remaining phases wait for a
		/// later tick. When nothing needs sending, no connection check is made.
		/// </summary>
		private async Task SyncOngoingWorkshift()
		{
			if (this.CurrentWorkspace.ActiveWorkshift is not null)
			{
				try
				{
					// The start is sent first, so activities and the end or signature follow a
					// workshift whose start has already gone to the server.
					if (!this.CurrentWorkspace.ActiveWorkshift.StartReported)
					{
						ServerConnectionState startConnectionState = await this.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
						if (startConnectionState != ServerConnectionState.Connected)
						{
							Logger.Debug("RenritoPhoneSharedCore", "Server connection not available, unable to sync. ");
							return;
						}
						
						await this.Server.StartWorkshift(this.CurrentWorkspace.ActiveWorkshift, this.Model);
					}
					
					// Activities come from the workspace's in-memory lists, but SyncClientActivity
					// reloads each one from the model by id before acting on it.
					PerformedClientActivity[] clientActivitiesToProcess = this.CurrentWorkspace.ClientActivities.FindAll(x => x.CurrentState == ActivityState.Ongoing || x.CurrentState == ActivityState.Ended || x.CurrentState == ActivityState.Declined || x.CurrentState == ActivityState.Deleted).ToArray();
					if (clientActivitiesToProcess.Any())
					{
						ServerConnectionState state = await this.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
						if (state == ServerConnectionState.Connected)
						{
							Logger.Debug("RenritoPhoneSharedCore", $"Found {clientActivitiesToProcess.Count()} ClientActivities in ongoing workshift: {this.CurrentWorkspace.ActiveWorkshift.ObjectId} to sync");
							foreach (PerformedClientActivity clientActivity in clientActivitiesToProcess)
							{
								await this.SyncClientActivity(clientActivity.ObjectId);
							}
						}
						else
						{
							Logger.Debug("RenritoPhoneSharedCore", "Server connection not available, unable to sync. ");
							return;
						}
					}
					
					PerformedResourceActivity[] resourceActivitiesToProcess = this.CurrentWorkspace.ResourceActivities.FindAll(x => x.CurrentState == ActivityState.Ongoing || x.CurrentState == ActivityState.Ended || x.CurrentState == ActivityState.Declined || x.CurrentState == ActivityState.Deleted).ToArray();
					if (resourceActivitiesToProcess.Any())
					{
						ServerConnectionState state = await this.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
						if (state == ServerConnectionState.Connected)
						{
							Logger.Debug("RenritoPhoneSharedCore", $"Found {resourceActivitiesToProcess.Count()} ResourceActivities in ongoing workshift: {this.CurrentWorkspace.ActiveWorkshift.ObjectId} to sync");
							foreach (PerformedResourceActivity resourceActivity in resourceActivitiesToProcess)
							{
								await this.SyncResourceActivity(resourceActivity.ObjectId);
							}
						}
						else
						{
							Logger.Debug("RenritoPhoneSharedCore", "Server connection not available, unable to sync. ");
							return;
						}
					}
					
					// ActiveWorkshift is read again after the awaits above rather than reusing an
					// earlier reference, and the null check guards that second read.
					if (this.CurrentWorkspace.ActiveWorkshift is not null && this.CurrentWorkspace.ActiveWorkshift.State == WorkshiftState.Ended)
					{
						ServerConnectionState state = await this.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
						if (state != ServerConnectionState.Connected)
						{
							Logger.Debug("RenritoPhoneSharedCore", "Server connection not available, unable to sync. ");
							return;
						}
						await this.Server.EndWorkshift(this.CurrentWorkspace.ActiveWorkshift, this.Model);
					}
					else if (this.CurrentWorkspace.ActiveWorkshift is not null && this.CurrentWorkspace.ActiveWorkshift.State == WorkshiftState.Approved)
					{
						ServerConnectionState state = await this.ConnectionStatus.GetConnectionStatus<ServerConnection>(true);
						if (state != ServerConnectionState.Connected)
						{
							Logger.Debug("RenritoPhoneSharedCore", "Server connection not available, unable to sync. ");
							return;
						}
						
						await this.Server.SignWorkshift(this.CurrentWorkspace.ActiveWorkshift, this.Model);
					}
				}
				catch (AbstractException e)
				{
					// The catch blocks check again for an active workshift, because the log
					// message needs an id even if the workshift is no longer set.
					string idToShow = this.CurrentWorkspace.ActiveWorkshift is not null ? this.CurrentWorkspace.ActiveWorkshift.ObjectId : "No Active Workshift found";
					Logger.Error("RenritoPhoneSharedCore", $"RenritoException when syncing ClientActivities for workshift: {idToShow} Message: {e.Message}", e);
				}
				catch (Exception e)
				{
					string idToShow = this.CurrentWorkspace.ActiveWorkshift is not null ? this.CurrentWorkspace.ActiveWorkshift.ObjectId : "No Active Workshift found";
					Logger.Error("RenritoPhoneSharedCore", $"Exception when syncing ClientActivities for workshift: {idToShow} Message: {e.Message}", e);
				}
			}
		}
		
		/// <summary>
		/// Reloads the activity from the model and acts on its stored state. States that are
		/// already reported, or that need user action or are in conflict, are only logged; the
		/// others send the missing start, end, edit or delete calls to the server.
		/// </summary>
		private async Task SyncClientActivity(string clientActivityId)
		{
			PerformedClientActivity? clientActivity = await this.Model.GetPerformedClientActivityById(clientActivityId);
			// A missing record is treated as nothing to sync, for example one already removed by a
			// Deleted sync or a cleanup.
			if (clientActivity == null)
			{
				Logger.Warn("RenritoPhoneSharedCore", $"Request ClientActivity {clientActivityId} to sync wasn't found");
				return;
			}
			
			if (clientActivity.CurrentState == ActivityState.OngoingReported)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} already reported");
			}
			else if (clientActivity.CurrentState == ActivityState.EndedReported)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} is fully reported, all good");
			}
			else if (clientActivity.CurrentState == ActivityState.DeclinedReported)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} is fully reported as declined, all good");
			}
			else if (clientActivity.CurrentState == ActivityState.Ongoing)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} started but not reported, sending start report");
				await this.Server.StartClientActivity(clientActivity, this.Model);
			}
			else if (clientActivity.CurrentState == ActivityState.Ended)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} is marked ended, sending end report");
				if (!clientActivity.StartReported)
				{
					Logger.Info("RenritoPhoneSharedCore", $"Detected start not reported, sending start report first");
					await this.Server.StartClientActivity(clientActivity, this.Model);
				}
				
				if (!clientActivity.EndReported)
				{
					await this.Server.EndClientActivity(clientActivity, this.Model);
				}
				
				if (clientActivity.EditTime is not null)
				{
					await this.Server.EditClientActivity(clientActivity, this.Model);
				}
			}
			else if (clientActivity.CurrentState == ActivityState.Declined)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} is marked Declined, sending Declined report");
				if (!clientActivity.StartReported)
				{
					Logger.Info("RenritoPhoneSharedCore", $"Detected start not reported, sending start report first");
					await this.Server.StartClientActivity(clientActivity, this.Model);
				}
				
				if (!clientActivity.EndReported)
				{
					await this.Server.EndClientActivity(clientActivity, this.Model);
				}
				
				if (clientActivity.EditTime is not null)
				{
					await this.Server.EditClientActivity(clientActivity, this.Model);
				}
			}
			else if (clientActivity.CurrentState == ActivityState.Deleted)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} is marked as Deleted, delete it");
				if (clientActivity.StartReported)
				{
					Logger.Info("RenritoPhoneSharedCore", $"Detected start reported, sending delete report first");
					await this.Server.DeleteClientActivity(clientActivity, this.Model);
				}

				await this.Model.RemovePerformedClientActivityByObjectId(clientActivity.ObjectId);
			}
			else if (clientActivity.EditTime is not null)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} has been edited after end sending edit");
				if (!clientActivity.StartReported)
				{
					Logger.Info("RenritoPhoneSharedCore", $"Detected start not reported, sending start report first");
					await this.Server.StartClientActivity(clientActivity, this.Model);
				}
				
				if (!clientActivity.EndReported)
				{
					Logger.Info("RenritoPhoneSharedCore", $"Detected end not reported, sending end report first");
					await this.Server.EndClientActivity(clientActivity, this.Model);
				}
				
				await this.Server.EditClientActivity(clientActivity, this.Model);
			}
			else if (clientActivity.CurrentState == ActivityState.ValidationFailure)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} has validation failures, edit is needed by user");
			}
			else if (clientActivity.CurrentState == ActivityState.Conflict)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} is in conflict with server, nothing to be done, delete");
			}
			else if (clientActivity.CurrentState == ActivityState.Planned)
			{
				Logger.Info("RenritoPhoneSharedCore", $"ClientActivity {clientActivityId} is still planned and should not exists in this array");
			}
		}
		
		/// <summary>
		/// Same state dispatch as SyncClientActivity, with one difference: Declined has no
		/// reporting branch, so a declined resource activity with no EditTime is only logged.
		/// </summary>
		private async Task SyncResourceActivity(string resourceActivityId)
		{
			PerformedResourceActivity? resourceActivity = await this.Model.GetPerformedResourceActivityById(resourceActivityId);
			if (resourceActivity == null)
			{
				Logger.Warn(DEBUG_TAG, $"Request ResourceActivity {resourceActivityId} to sync wasn't found");
				return;
			}
			
			if (resourceActivity.CurrentState == ActivityState.OngoingReported)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} already reported");
			}
			else if (resourceActivity.CurrentState == ActivityState.EndedReported)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} is fully reported, all good");
			}
			else if (resourceActivity.CurrentState == ActivityState.DeclinedReported)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} is fully reported as declined, all good");
			}
			else if (resourceActivity.CurrentState == ActivityState.Ongoing)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} started but not reported, sending start report");
				await this.Server.StartResourceActivity(resourceActivity, this.Model);
			}
			else if (resourceActivity.CurrentState == ActivityState.Ended)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} is marked ended, sending end report");
				if (!resourceActivity.StartReported)
				{
					Logger.Info(DEBUG_TAG, $"Detected start not reported, sending start report first");
					await this.Server.StartResourceActivity(resourceActivity, this.Model);
				}
				
				if (!resourceActivity.EndReported)
				{
					await this.Server.EndResourceActivity(resourceActivity, this.Model);
				}
				
				if (resourceActivity.EditTime is not null)
				{
					await this.Server.EditResourceActivity(resourceActivity, this.Model);
				}
			}
			else if (resourceActivity.CurrentState == ActivityState.Deleted)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} is marked as Deleted, delete it");
				if (resourceActivity.StartReported)
				{
					Logger.Info(DEBUG_TAG, $"Detected start reported, sending delete report first");
					await this.Server.DeleteResourceActivity(resourceActivity, this.Model);
				}

				await this.Model.RemovePerformedResourceActivityByObjectId(resourceActivity.ObjectId);
			}
			else if (resourceActivity.EditTime is not null)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} has been edited after end sending edit");
				if (!resourceActivity.StartReported)
				{
					Logger.Info(DEBUG_TAG, $"Detected start not reported, sending start report first");
					await this.Server.StartResourceActivity(resourceActivity, this.Model);
				}
				
				if (!resourceActivity.EndReported)
				{
					Logger.Info(DEBUG_TAG, $"Detected end not reported, sending end report first");
					await this.Server.EndResourceActivity(resourceActivity, this.Model);
				}
				
				await this.Server.EditResourceActivity(resourceActivity, this.Model);
			}
			else if (resourceActivity.CurrentState == ActivityState.ValidationFailure)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} has validation failures, edit is needed by user");
			}
			else if (resourceActivity.CurrentState == ActivityState.Conflict)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} is in conflict with server, nothing to be done, delete");
			}
			else if (resourceActivity.CurrentState == ActivityState.Declined)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} is declined, this isnt a valid state for this activity and should not exists in this array");
			}
			else if (resourceActivity.CurrentState == ActivityState.Planned)
			{
				Logger.Info(DEBUG_TAG, $"ResourceActivity {resourceActivityId} is still planned and should not exists in this array");
			}
		}
		
		/// <summary>
		/// Decides, case by case in the order written, whether each stored workshift is removed:
		/// the active one is kept, then a pre-planned one whose planned workshift still exists,
		/// then a validation failure; a conflict is removed, as is a fully reported non-pre-planned
		/// workshift.
		/// </summary>
		private async Task CleaupWorkshifts()
		{
			WorkshiftCollection workshifts = await this.Model.GetAllWorkshifts();
			foreach (PerformedWorkshift workshift in workshifts)
			{
				DateTime now           = TimeManager.GetTimeUTC();
				// This stays null when EndTime is null, so the 24-hour branch below cannot remove
				// a workshift that has no end time.
				TimeSpan? timeSinceEnd = workshift.EndTime is not null ? now - workshift.EndTime : null;
				if (this.CurrentWorkspace.ActiveWorkshift is not null && this.CurrentWorkspace.ActiveWorkshift.ObjectId == workshift.ObjectId)
				{
					Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"WorkshiftId: {workshift.ObjectId} is the current active Workshift Cleanup is not allowed for this Workshift");
				}
				else if (workshift.IsPrePlanned && await workshift.GetPlannedWorkshift(Model, false) is not null)
				{
					Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"WorkshiftId: {workshift.ObjectId} is based on a PlannedWorkshift {workshift.PlannedId} that still exists, that it shouldnt be removed");
				}
				else if (workshift.State == WorkshiftState.ValidationFailure)
				{
					Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"WorkshiftId: {workshift.ObjectId} has VALIDATION ERRORS, Error: {workshift.ValidationFailureMessage} StartReported: {workshift.StartReported} EndReported: {workshift.EndReported}");
				}
				else if (workshift.State == WorkshiftState.Conflict)
				{
					Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"WorkshiftId: {workshift.ObjectId} is in CONFLICT nothing to be done, StartReported: {workshift.StartReported} EndReported: {workshift.EndReported}");
					await this.CleanupWorkshift(workshift);
				}
				else if (workshift.StartReported && workshift.EndReported && !workshift.IsPrePlanned)
				{
					Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"WorkshiftId: {workshift.ObjectId} IS READY for Cleanup, StartReported: {workshift.StartReported} EndReported: {workshift.EndReported}");
					await this.CleanupWorkshift(workshift);
				}
				else if (workshift.EndReported && workshift.StartReported && timeSinceEnd.HasValue && timeSinceEnd.Value.TotalHours > 24)
				{
					Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"Planned performed Workshift {workshift.ObjectId} EndTime {workshift.EndTime} is more than 24 hours ago, remove it");
					await this.CleanupWorkshift(workshift);
				}
				else
				{
					Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"WorkshiftId: {workshift.ObjectId} NOT READY for Cleanup, State: {workshift.State} StartReported: {workshift.StartReported} EndReported: {workshift.EndReported}");
				}
			}
		}
		
		/// <summary>
		/// Removes every performed client and resource activity of the workshift before the
		/// workshift itself, so no activity rows remain that point to a removed workshift id.
		/// </summary>
		private async Task CleanupWorkshift(PerformedWorkshift workshift)
		{
			PerformedClientActivityCollection performedClientActivities =
				await this.Model.GetPerformedClientActivitiesByWorkshiftId(workshift.ObjectId);
			Logger.Debug("RenritoPhoneSharedCore.CleanUp",
				$"Found {performedClientActivities.Count} PerformedClientActivities in Workshift {workshift.ObjectId} to Cleanup");
			PerformedResourceActivityCollection performedResourceActivities =
				await this.Model.GetPerformedResourceActivitiesByWorkshiftId(workshift.ObjectId);
			Logger.Debug("RenritoPhoneSharedCore.CleanUp",
				$"Found {performedResourceActivities.Count} PerformedResourceActivities in Workshift {workshift.ObjectId} to Cleanup");
			foreach (PerformedClientActivity clientActivity in performedClientActivities)
			{
				Logger.Debug("RenritoPhoneSharedCore.CleanUp",
					$"Cleaning up PerformedClientActivity {clientActivity.ObjectId} with State {clientActivity.CurrentState}");
				await this.Model.RemovePerformedClientActivityByObjectId(clientActivity.ObjectId);
			}

			foreach (PerformedResourceActivity resourceActivity in performedResourceActivities)
			{
				Logger.Debug("RenritoPhoneSharedCore.CleanUp",
					$"Cleaning up PerformedResourceActivities {resourceActivity.ObjectId} with State {resourceActivity.CurrentState}");
				await this.Model.RemovePerformedResourceActivityByObjectId(resourceActivity.ObjectId);
			}

			await this.Model.RemoveWorkshiftById(workshift.ObjectId);
			Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"WorkshiftId: {workshift.ObjectId} has been removed");
		}
		
		/// <summary>
		/// A planned workshift is removed once its EndTime is more than 24 hours before the UTC
		/// now, and only if it has no performed workshift or that workshift's end has been
		/// reported. A planned workshift with no EndTime is never removed here.
		/// </summary>
		private async Task CleanupPlannedWorkshifts()
		{
			PlannedWorkshiftCollection plannedWorkshifts = await this.Model.GetAllPlannedWorkshifts();
			foreach (PlannedWorkshift plannedWorkshift in plannedWorkshifts)
			{
				PerformedWorkshift? performedWorkshift = await this.Model.GetWorkshiftByPlannedWorkshiftId(plannedWorkshift.ObjectId);
				DateTime now = TimeManager.GetTimeUTC();
				TimeSpan? timeSinceEnd = plannedWorkshift.EndTime is not null ? now - plannedWorkshift.EndTime : null;
				if (timeSinceEnd.HasValue && timeSinceEnd.Value.TotalHours > 24)
				{
					if (performedWorkshift is null || performedWorkshift.EndReported)
					{
						Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"PlannedWorkshift {plannedWorkshift.ObjectId} EndTime {plannedWorkshift.EndTime} is more than 24 hours ago, remove it");
						await this.CleanupPlannedWorkshift(plannedWorkshift);
					}
				}
			}
		}
		/// <summary>
		/// Removes the planned client and resource activities first and the planned workshift last,
		/// mirroring CleanupWorkshift.
		/// </summary>
		private async Task CleanupPlannedWorkshift(PlannedWorkshift plannedWorkshift)
		{
			PlannedClientActivityCollection plannedClientActivities = await this.Model.GetPlannedClientActivitiesByPlannedWorkshiftId(plannedWorkshift.ObjectId);
			Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"Found {plannedClientActivities.Count} PlannedClientActivities in Workshift {plannedWorkshift.ObjectId} to Cleanup");
			PlannedResourceActivityCollection plannedResourceActivities = await this.Model.GetPlannedResourceActivitiesByPlannedWorkshiftId(plannedWorkshift.ObjectId);
			Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"Found {plannedResourceActivities.Count} PlannedResourceActivities in Workshift {plannedWorkshift.ObjectId} to Cleanup");
			foreach (PlannedClientActivity clientActivity in plannedClientActivities)
			{
				Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"Cleaning up PlannedClientActivity {clientActivity.ObjectId} with State {clientActivity.CurrentState}");
				await this.Model.RemovePlannedClientActivityById(clientActivity.ObjectId);
			}
			foreach (PlannedResourceActivity resourceActivity in plannedResourceActivities)
			{
				Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"Cleaning up PlannedResourceActivities {resourceActivity.ObjectId} with State {resourceActivity.CurrentState}");
				await this.Model.RemovePlannedResourceActivityById(resourceActivity.ObjectId);
			}

			await this.Model.RemovePlannedWorkshiftById(plannedWorkshift.ObjectId);
			Logger.Debug("RenritoPhoneSharedCore.CleanUp", $"PlannedWorkshiftId: {plannedWorkshift.ObjectId} has been removed");
		}
		
		/// <summary>
		/// The workspace refresh is awaited before subscribers are notified, so CacheUpdated
		/// handlers read updated workspace data.
		/// </summary>
		private async Task OnCacheUpdate()
		{
			await this.CurrentWorkspace.OnCacheUpdated();
			
			if (this.CacheUpdated is not null)
			{
				await CacheUpdated();
			}
		}
		
		private Task Authorization_AuthorizationChanged(AuthorizationChangedEventArgs e)
		{
			// Moves the workshift-processing threshold to five seconds from now, so the first tick
			// after that runs the full stored-workshift sync and cleanup under the new
			// authorization.
			this.BackgroundWorkshiftProcessTime = TimeManager.GetTimeLocal().AddSeconds(5);
			return Task.CompletedTask;
		}

		private void ConnectionStatus_InternetConnectionChanged(object? sender, ConnectionStateEventArgs e)
		{
			if (e.HasInternetConnection)
			{
				Logger.Info(DEBUG_TAG, "Internet connection regained, resetting sync time");
				// DateTime.MinValue is earlier than any local time, so the next tick retries
				// unsubmitted reports right away and then resumes the 15-minute spacing. Losing
				// the connection changes nothing.
				BackgroundSyncReportsTime = DateTime.MinValue;
			}
		}
	}
}
