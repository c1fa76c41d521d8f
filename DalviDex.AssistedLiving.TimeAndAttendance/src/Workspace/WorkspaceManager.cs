/*
 * Keeps an in-memory copy of the current user's ongoing workshift and its planned and performed
 * client and resource activities, and keeps that copy in step with model change events. The
 * constructor subscribes to the model event manager, the sync cache and the notification manager.
 * Insert and update events reload the single object by id and replace it through
 * UpdateCollections. Delete events drop it through RemoveFromCollection. Each successful change is
 * re-raised as a public event for listeners. Separately, queued planned-workshift change messages
 * are tracked together with one local notification id, which AddPendingWorkshiftChange,
 * ReschedulePlannedWorkshiftUpdate and ClearPendingPlannedWorkshiftChanges manage between them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Notifications;
using SharedCore.Time;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Authorization;
using DalviDex.AssistedLiving.TimeAndAttendance.Comparers;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using ModelManager = DalviDex.AssistedLiving.TimeAndAttendance.Model.ModelManager;
using EventManager = SharedCore.Model.EventManager;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Cache;
using DalviDex.AssistedLiving.TimeAndAttendance.Notifications.MessageContent;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Workspace
{
    ///<summary>
    /// The WorkspaceManager is responsible to keep track of the entire current active workshift
    /// state, including all current activities. This current Workshift and Activities should at all times try to
    /// get updated with the model and react according to changes to database.
    /// </summary>
    public class WorkspaceManager
    {
        private const string DEBUG_TAG = nameof(WorkspaceManager);
        /// <summary>
        /// Serialises the remove-then-add step in UpdateCollections, so two change events for the
        /// same id cannot both remove and then both add, which would leave duplicates. The initial
        /// count of 1 makes it a plain async lock.
        /// </summary>
        protected SemaphoreSlim UpdateCollectionMutex = new SemaphoreSlim(1);

        /// <summary>
        /// Used for every reload by id and for the lookup collections. Its EventManager also
        /// supplies the change events wired up in the constructor.
        /// </summary>
        private readonly ModelManager modelManager;
        private readonly SharedCore.Notifications.INotificationManager notificationManager;
        /// <summary>
        /// Supplies CurrentUserId, which selects whose workshifts LoadOngoingWorkshift searches.
        /// </summary>
        private readonly ITimeAndAttendanceAuthorization resourceAuthorization;
        /// <summary>
        /// Raised only by OnPlannedWorkshiftChanged, and only while at least one pending
        /// planned-workshift change is queued.
        /// </summary>
        public event EventHandler<PlannedWorkshiftChangedEventArgs> PendingPlannedWorkshiftAvailable;

        // Notifies wether the active client activity has been updated
        public event EventHandler<PerformedClientActivity> ActiveClientActivityStarted;

        public event EventHandler<PlannedClientActivity> PlannedClientActivityChanged;
        public event EventHandler<string> PlannedClientActivityRemoved;

        public event EventHandler<PlannedResourceActivity> PlannedResourceActivityChanged;
        public event EventHandler<string> PlannedResourceActivityRemoved;

        public event EventHandler<PerformedClientActivity> PerformedClientActivityChanged;
        public event EventHandler<string> PerformedClientActivityRemoved;

        public event EventHandler<PerformedResourceActivity> PerformedResourceActivityChanged;
        public event EventHandler<string> PerformedResourceActivityRemoved;

        /// <summary>
        /// Carries the id of the active workshift after OnWorkshiftChanged has reloaded it and
        /// found it still ongoing.
        /// </summary>
        public event EventHandler<string> WorkshiftChanged;

        /// <summary>
        /// Guards the check-then-add sequence in AddPendingWorkshiftChange, so concurrent messages
        /// for the same planned workshift cannot both pass the duplicate check.
        /// </summary>
        protected object pendingWorkshiftLock = new object();
        /// <summary>
        /// Id of the one local notification that currently announces pending changes. An empty
        /// string means none is shown, and that is what lets AddPendingWorkshiftChange display a
        /// new one.
        /// </summary>
        internal string PlannedWorkshiftPendingChangeNotificationId = string.Empty;

        /// <summary>
        /// Starts with no active workshift and empty lists, so the Active* properties return null
        /// until LoadOngoingWorkshift or ActiveWorkshift is set. Only the two planned lists receive
        /// an ActivityComparer. The lookup collections begin empty until Initialize or
        /// OnCacheUpdated fills them.
        /// </summary>
        internal WorkspaceManager(ITimeAndAttendanceAuthorization authorization, TimeAndAttendanceSyncManager cache, ModelManager model, INotificationManager notifications)
        {
            resourceAuthorization = authorization;
            modelManager = model;
            notificationManager = notifications;
            
            ActiveWorkshift = null;
            ClientActivities = new ConcurrentObservableList<PerformedClientActivity>();
            ResourceActivities = new ConcurrentObservableList<PerformedResourceActivity>();
            PlannedClientActivities = new ConcurrentObservableList<PlannedClientActivity>(new ActivityComparer());
            PlannedResourceActivities = new ConcurrentObservableList<PlannedResourceActivity>(new ActivityComparer());

            AllServices = new ServiceCollection();
            AllSpecifiedTimesCategories = new SpecifiedTimeCategoryCollection();
            AllResourceTasks = new ResourceTaskCollection();

            PendingPlannedWorkshiftChanges = new ConcurrentObservableList<JsonPlannedWorkshiftUpdatedMessage>();

            // A cache refresh of planned workshifts drops every queued change and its
            // notification, through Cache_PlannedWorkshiftsUpdated.
            cache.PlannedWorkshiftsUpdated += Cache_PlannedWorkshiftsUpdated;
            // Fires when a scheduled local notification goes off, such as the one set by
            // ReschedulePlannedWorkshiftUpdate.
            notificationManager.OnScheduledNotificationAlarmTriggered += NotificationManager_OnScheduledNotificationAlarmTriggered;

            // Each model type is registered three times. Inserted and Updated both go to the same
            // reload handler, and Deleted goes to a remove handler. The empty string is passed for
            // every registration.
            modelManager.EventManager.ListenFor<PerformedWorkshift>(this, EventManager.EventType.Inserted, string.Empty, OnWorkshiftChanged);
            modelManager.EventManager.ListenFor<PerformedWorkshift>(this, EventManager.EventType.Updated, string.Empty, OnWorkshiftChanged);

            modelManager.EventManager.ListenFor<PerformedClientActivity>(this, EventManager.EventType.Inserted, string.Empty, ClientActivityChanged);
            modelManager.EventManager.ListenFor<PerformedClientActivity>(this, EventManager.EventType.Updated, string.Empty, ClientActivityChanged);
            modelManager.EventManager.ListenFor<PerformedClientActivity>(this, EventManager.EventType.Deleted, string.Empty, ClientActivityRemoved);

            modelManager.EventManager.ListenFor<PlannedClientActivity>(this, EventManager.EventType.Inserted, string.Empty, OnPlannedClientActivityChanged);
            modelManager.EventManager.ListenFor<PlannedClientActivity>(this, EventManager.EventType.Updated, string.Empty, OnPlannedClientActivityChanged);
            modelManager.EventManager.ListenFor<PlannedClientActivity>(this, EventManager.EventType.Deleted, string.Empty, OnPlannedClientActivityRemoved);

            modelManager.EventManager.ListenFor<PerformedResourceActivity>(this, EventManager.EventType.Inserted, string.Empty, ResourceActivityChanged);
            modelManager.EventManager.ListenFor<PerformedResourceActivity>(this, EventManager.EventType.Updated, string.Empty, ResourceActivityChanged);
            modelManager.EventManager.ListenFor<PerformedResourceActivity>(this, EventManager.EventType.Deleted, string.Empty, ResourceActivityRemoved);

            modelManager.EventManager.ListenFor<PlannedResourceActivity>(this, EventManager.EventType.Inserted, string.Empty, OnPlannedResourceActivityChanged);
            modelManager.EventManager.ListenFor<PlannedResourceActivity>(this, EventManager.EventType.Updated, string.Empty, OnPlannedResourceActivityChanged);
            modelManager.EventManager.ListenFor<PlannedResourceActivity>(this, EventManager.EventType.Deleted, string.Empty, OnPlannedResourceActivityRemoved);

            // Notes, provided services and specified times are not held in lists here. Their
            // handlers instead refresh the per-activity data of the matching performed client
            // activity.
            modelManager.EventManager.ListenFor<ActivityNote>(this, EventManager.EventType.Inserted, string.Empty, ActivityNotesChanged);
            modelManager.EventManager.ListenFor<ActivityNote>(this, EventManager.EventType.Updated, string.Empty, ActivityNotesChanged);
            modelManager.EventManager.ListenFor<ActivityNote>(this, EventManager.EventType.Deleted, string.Empty, ActivityNotesRemoved);

            modelManager.EventManager.ListenFor<ProvidedService>(this, EventManager.EventType.Inserted, string.Empty, ProvidedServiceChanged);
            modelManager.EventManager.ListenFor<ProvidedService>(this, EventManager.EventType.Updated, string.Empty, ProvidedServiceChanged);
            modelManager.EventManager.ListenFor<ProvidedService>(this, EventManager.EventType.Deleted, string.Empty, ProvidedServiceRemoved);

            modelManager.EventManager.ListenFor<PerformedSpecifiedTime>(this, EventManager.EventType.Inserted, string.Empty, SpecifiedTimeChanged);
            modelManager.EventManager.ListenFor<PerformedSpecifiedTime>(this, EventManager.EventType.Updated, string.Empty, SpecifiedTimeChanged);
            modelManager.EventManager.ListenFor<PerformedSpecifiedTime>(this, EventManager.EventType.Deleted, string.Empty, SpecifiedTimeRemoved);
        }

        /// <summary>
        /// Forwards the title and message of any triggered scheduled alarm.
        /// OnPlannedWorkshiftChanged then decides whether listeners are told, based on whether
        /// changes are still pending.
        /// </summary>
        private void NotificationManager_OnScheduledNotificationAlarmTriggered(object sender, LocalNotification localNotification)
        {
            OnPlannedWorkshiftChanged(localNotification.Title, localNotification.Message);
        }

        /// <summary>
        /// Returns a completed task because the cache event expects an async handler, while the
        /// work itself is synchronous.
        /// </summary>
        private Task Cache_PlannedWorkshiftsUpdated()
        {
            ClearPendingPlannedWorkshiftChanges();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reloads the three lookup collections in sequence and then has every held activity drop
        /// its cached data. Activities therefore do not keep values derived from the replaced
        /// lookups.
        /// </summary>
        internal async Task OnCacheUpdated()
        {
            Logger.Info(DEBUG_TAG, "Detected updated Cache from CacheManager, Reloading...");
            AllServices = await modelManager.GetAllServices();
            AllResourceTasks = await modelManager.GetAllResourceTasks();
            AllSpecifiedTimesCategories = await modelManager.GetAllSpecifiedTimeCategories();
            InvalidateCachedData();
        }

        /// <summary>
        /// Iterates over ToList snapshots, so that a change event adding or removing items during
        /// the loop does not disturb the enumeration.
        /// </summary>
        internal void InvalidateCachedData()
        {
            foreach (var clientActivity in ClientActivities.ToList())
            {
                clientActivity.InvalidateCachedData();
            }

            foreach (var resourceActivity in ResourceActivities.ToList())
            {
                resourceActivity.InvalidateCachedData();
            }

            foreach (var plannedClientActivity in PlannedClientActivities.ToList())
            {
                plannedClientActivity.InvalidateCachedData();
            }

            foreach (var plannedResourceActivity in PlannedResourceActivities.ToList())
            {
                plannedResourceActivity.InvalidateCachedData();
            }
        }

        /// <summary>
        /// Must be awaited before AllServices, AllResourceTasks and AllSpecifiedTimesCategories
        /// hold loaded data. Until then they are the empty collections created in the constructor.
        /// </summary>
        public async Task Initialize()
        {
            AllServices = await modelManager.GetAllServices();
            AllResourceTasks = await modelManager.GetAllResourceTasks();
            AllSpecifiedTimesCategories = await modelManager.GetAllSpecifiedTimeCategories();
        }

        /// <summary>
        /// Unlike LoadOngoingWorkshift, this also clears the pending planned-workshift changes and
        /// removes their notification.
        /// </summary>
        public void ResetWorkspace()
        {
            ActiveWorkshift = null;
            ClientActivities.Clear();
            ResourceActivities.Clear();
            PlannedClientActivities.Clear();
            PlannedResourceActivities.Clear();
            ClearPendingPlannedWorkshiftChanges();
        }

        /// <summary>
        /// Shared lookup data replaced as a whole by Initialize and OnCacheUpdated. External code
        /// can read these but can only assign them from within the assembly.
        /// </summary>
        public ServiceCollection AllServices { get; internal set; }
        public SpecifiedTimeCategoryCollection AllSpecifiedTimesCategories { get; internal set; }
        public ResourceTaskCollection AllResourceTasks { get; internal set; }

        /// <summary>
        /// Null means no shift is active. Most change handlers return early in that case, and
        /// UpdateCollections compares activity workshift ids against this object's ObjectId and
        /// PlannedId.
        /// </summary>
        public PerformedWorkshift ActiveWorkshift { get; set; }

        /// <summary>
        /// Returns the first performed client activity whose state is Ongoing or OngoingReported.
        /// It returns null when there is no active workshift or no activity matches.
        /// </summary>
        public PerformedClientActivity ActiveClientActivity
        {
            get
            {
                if (ActiveWorkshift == null || ClientActivities == null)
                {
                    return null;
                }

                // If several activities were ongoing at once, only the first in list order is
                // returned.
                PerformedClientActivity activeActivity = ClientActivities.Find(
                    (activity) => activity.CurrentState == ActivityState.Ongoing || activity.CurrentState == ActivityState.OngoingReported);

                return activeActivity;
            }
        }

        /// <summary>
        /// Same rule as ActiveClientActivity, applied to performed resource activities.
        /// </summary>
        public PerformedResourceActivity ActiveResourceActivity
        {
            get
            {
                if (ActiveWorkshift == null || ResourceActivities == null)
                {
                    return null;
                }

                PerformedResourceActivity activeActivity = ResourceActivities.Find(
                    (activity) => activity.CurrentState == ActivityState.Ongoing || activity.CurrentState == ActivityState.OngoingReported);

                return activeActivity;
            }
        }

        /// <summary>
        /// Planned lists are filled by planned workshift id, performed lists by performed workshift
        /// id (see LoadOngoingWorkshift). All four are changed in place by the event handlers.
        /// </summary>
        public ConcurrentObservableList<PlannedClientActivity> PlannedClientActivities { get; set; }
        public ConcurrentObservableList<PlannedResourceActivity> PlannedResourceActivities { get; set; }
        public ConcurrentObservableList<PerformedClientActivity> ClientActivities { get; set; }
        public ConcurrentObservableList<PerformedResourceActivity> ResourceActivities { get; set; }

        /// <summary>
        /// Holds at most one message per PlannedWorkshiftId, because AddPendingWorkshiftChange
        /// skips a message whose id is already queued.
        /// </summary>
        public ConcurrentObservableList<JsonPlannedWorkshiftUpdatedMessage> PendingPlannedWorkshiftChanges { get; private set; }

        /// <summary>
        /// Called both directly and from triggered scheduled alarms. With no pending changes the
        /// call is only logged, so an alarm that fires after the queue was cleared has no effect.
        /// </summary>
        public void OnPlannedWorkshiftChanged(string title, string mesage)
        {
            Logger.Info(DEBUG_TAG, "OnPlannedWorkshiftChanged, checking for listeners");
            if (PendingPlannedWorkshiftChanges.Count > 0)
            {
                Logger.Info(DEBUG_TAG, "OnPlannedWorkshiftChanged listeners found, sending event!");
                PendingPlannedWorkshiftAvailable?.Invoke(this, new PlannedWorkshiftChangedEventArgs()
                {
                    Title = title,
                    Message = mesage
                });
            }
        }

        /// <summary>
        /// Queues a change only when it targets the planned workshift behind the active shift and
        /// is not already queued. Only the first queued change while no notification is shown
        /// creates one and raises the event.
        /// </summary>
        internal void AddPendingWorkshiftChange(JsonPlannedWorkshiftUpdatedMessage updatedPlannedWorkshiftMessage)
        {
            lock (pendingWorkshiftLock)
            {
                Logger.Info(DEBUG_TAG, $"New pending change for PlannedWorkshift {updatedPlannedWorkshiftMessage.PlannedWorkshiftId}");
                // PlannedId is a string, so the message id is compared through ToString. With no
                // active workshift the left side is null, so the change is rejected.
                if (ActiveWorkshift?.PlannedId == updatedPlannedWorkshiftMessage.PlannedWorkshiftId.ToString())
                {
                    if (!PendingPlannedWorkshiftChanges.Any((pendingChanges) => pendingChanges.PlannedWorkshiftId == updatedPlannedWorkshiftMessage.PlannedWorkshiftId))
                    {
                        PendingPlannedWorkshiftChanges.Add(updatedPlannedWorkshiftMessage);

                        // A notification already recorded here means the user has been told.
                        // Further changes are queued silently until the id is cleared.
                        if (string.IsNullOrWhiteSpace(PlannedWorkshiftPendingChangeNotificationId))
                        {
                            Logger.Info(DEBUG_TAG, "Triggering LocalNotification and UI-Dialog");
                            // The message is serialised as JSON into the notification payload, and
                            // the returned id is kept so that the notification can later be
                            // removed.
                            PlannedWorkshiftPendingChangeNotificationId = notificationManager.DisplayLocalNotification(
                            SharedResource.TextNewPlannedWorkshiftChangePendingTitle,
                            SharedResource.TextNewPlannedWorkshiftChangePendingMessage,
                                                        NotificationContentType.PlannedWorkshiftPendingChange,
                                                            JsonConvert.SerializeObject(updatedPlannedWorkshiftMessage));
                            // Listeners are told at once as well, since
                            // PendingPlannedWorkshiftChanges is now non-empty.
                            OnPlannedWorkshiftChanged(SharedResource.TextNewPlannedWorkshiftChangePendingTitle,
                            SharedResource.TextNewPlannedWorkshiftChangePendingMessage);
                        }
                        else
                        {
                            Logger.Info(DEBUG_TAG, "LocalNotification for Pending PlannedWorkshift change already active.");
                        }
                    }
                    else
                    {
                        Logger.Info(DEBUG_TAG, "Pending change for this PlannedWorkshift already exists.");
                    }
                }
                else
                {
                    Logger.Info(DEBUG_TAG, "Change not for the current active PlannedWorkshift.");
                }
            }
        }

        /// <summary>
        /// Clears the four lists first, so a call that finds no usable shift leaves an empty
        /// workspace. Pending planned-workshift changes are left in place.
        /// </summary>
        public async Task LoadOngoingWorkshift()
        {
            ActiveWorkshift = null;
            ClientActivities.Clear();
            ResourceActivities.Clear();
            PlannedClientActivities.Clear();
            PlannedResourceActivities.Clear();

            // Takes the first workshift of the current user whose state is Ongoing or
            // OngoingReported.
            WorkshiftCollection workshifts = await modelManager.GetWorkshiftsByResourceId(resourceAuthorization.CurrentUserId);
            PerformedWorkshift workshift = workshifts.Find(w => w.State == WorkshiftState.Ongoing || w.State == WorkshiftState.OngoingReported);
            if (workshift != null)
            {
                // The shift is loaded only if it started at most 48 hours ago in UTC. One that
                // started 47.5 hours ago is loaded, and one that started 49 hours ago falls
                // through to the log below and leaves ActiveWorkshift null.
                if ((TimeManager.GetTimeUTC() - workshift.StartTime).TotalHours <= 48)
                {
                    Logger.Info(DEBUG_TAG, $"Workshift {workshift.ObjectId}found, loading...");
                    // ActiveWorkshift is set before the activities are fetched, so change events
                    // arriving during the awaits already pass the workshift check in
                    // UpdateCollections.
                    ActiveWorkshift = workshift;
                    // Planned activities are looked up by the shift's PlannedId, and performed
                    // activities by its own ObjectId.
                    PlannedClientActivities.AddRange(await modelManager.GetPlannedClientActivitiesByPlannedWorkshiftId(workshift.PlannedId));
                    PlannedResourceActivities.AddRange(await modelManager.GetPlannedResourceActivitiesByPlannedWorkshiftId(workshift.PlannedId));
                    PerformedClientActivityCollection clientActivities = await modelManager.GetPerformedClientActivitiesByWorkshiftId(workshift.ObjectId);
                    ClientActivities.AddRange(clientActivities);
                    PerformedResourceActivityCollection resourceActivities = await modelManager.GetPerformedResourceActivitiesByWorkshiftId(workshift.ObjectId);
                    ResourceActivities.AddRange(resourceActivities);
                }
            }
            // The same age test, inverted. It only logs a shift that was found but skipped as too
            // old.
            if (workshift != null)
            {
                if ((TimeManager.GetTimeUTC() - workshift.StartTime).TotalHours > 48)
                {
                    Logger.Info(DEBUG_TAG, $"Workshift {workshift.ObjectId} is out of date, not loading. Waiting for timer to cleanup!");
                }
            }
        }

        /// <summary>
        /// Replaces the current pending-change notification with one scheduled five minutes from
        /// local time. When that alarm fires, OnPlannedWorkshiftChanged runs again and re-raises
        /// the event only if changes are still queued.
        /// </summary>
        public void ReschedulePlannedWorkshiftUpdate()
        {
            Logger.Info(DEBUG_TAG, "Rescheduling LocalNotification for Pending PlannedWorkshift changes.");
            notificationManager.RemoveNotification(PlannedWorkshiftPendingChangeNotificationId);
            PlannedWorkshiftPendingChangeNotificationId = string.Empty;
            // The new id is stored so that a later clear or reschedule removes this scheduled
            // notification.
            PlannedWorkshiftPendingChangeNotificationId = notificationManager.DisplayLocalNotification(
                            SharedResource.TextWaitingPlannedWorkshiftChangePendingTitle,
                            SharedResource.TextWaitingPlannedWorkshiftChangePendingMessage,
                                                        NotificationContentType.PlannedWorkshiftPendingChange,
                                                            TimeManager.GetTimeLocal().AddMinutes(5));
        }

        /// <summary>
        /// Empties the queue and removes any shown notification. Resetting the id to empty lets the
        /// next AddPendingWorkshiftChange display a fresh notification.
        /// </summary>
        internal void ClearPendingPlannedWorkshiftChanges()
        {
            PendingPlannedWorkshiftChanges.Clear();
            // RemoveNotification is only called when an id was recorded.
            if (!string.IsNullOrWhiteSpace(PlannedWorkshiftPendingChangeNotificationId))
            {
                notificationManager.RemoveNotification(PlannedWorkshiftPendingChangeNotificationId);
            }

            PlannedWorkshiftPendingChangeNotificationId = string.Empty;
        }

        /// <summary>
        /// Only events for the currently active workshift's id are handled. Events for other
        /// workshifts return before any database read.
        /// </summary>
        private async Task OnWorkshiftChanged(System.Type modelType, EventManager.EventType eventType, string workshiftId)
        {
            Logger.Debug(DEBUG_TAG, $"Workshift Id: {workshiftId} has changed, reloading from database");

            if (ActiveWorkshift == null || ActiveWorkshift.ObjectId != workshiftId)
            {
                return;
            }

            PerformedWorkshift workshift = await modelManager.GetWorkshiftById(workshiftId);

            // A missing record is treated as deleted and clears ActiveWorkshift. No
            // WorkshiftChanged event is raised in that case.
            if (workshift == null)
            {
                Logger.Debug(DEBUG_TAG, $"Workshift Id: {workshiftId} was not found, probobly removed. Setting active workshift to null");
                ActiveWorkshift = null;
                return;
            }

            // If the reloaded shift is no longer ongoing, ActiveWorkshift keeps the previous
            // object and no event is raised.
            if (workshift.State == WorkshiftState.Ongoing || workshift.State == WorkshiftState.OngoingReported)
            {
                ActiveWorkshift = workshift;
                WorkshiftChanged?.Invoke(this, workshiftId);
            }
        }

        /// <summary>
        /// Reloads the performed resource activity by id and puts it in place through
        /// UpdateCollections. The change event is raised only if the activity belongs to the active
        /// workshift.
        /// </summary>
        private async Task ResourceActivityChanged(System.Type modelType, EventManager.EventType eventType, string resourceActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"ResourceActivity Id: {resourceActivityId} has changed, reloading from database");
            PerformedResourceActivity resourceActivity = await modelManager.GetPerformedResourceActivityById(resourceActivityId);
            if (resourceActivity == null)
            {
                Logger.Debug(DEBUG_TAG, $"ResourceActivity Id: {resourceActivityId} was not found, probably already deleted");
                return;
            }

            if (await UpdateCollections(ResourceActivities, resourceActivity, resourceActivityId))
            {
                PerformedResourceActivityChanged?.Invoke(this, resourceActivity);
            }
        }

        /// <summary>
        /// Removal needs no database read. The event is raised only when an item with that id was
        /// actually in the list.
        /// </summary>
        private Task ResourceActivityRemoved(System.Type modelType, EventManager.EventType eventType, string resourceActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"ResourceActivityId Id: {resourceActivityId} has been removed, reloading from database");

            if (RemoveFromCollection<ConcurrentObservableList<PerformedResourceActivity>, PerformedResourceActivity>(ResourceActivities, resourceActivityId))
            {
                PerformedResourceActivityRemoved?.Invoke(this, resourceActivityId);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Besides replacing the activity, this detects the moment a client activity becomes
        /// ongoing. It compares ActiveClientActivity before and after the collection update.
        /// </summary>
        private async Task ClientActivityChanged(System.Type modelType, EventManager.EventType eventType, string clientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"ClientActivity Id: {clientActivityId} has changed, reloading from database");
            PerformedClientActivity clientActivity = await modelManager.GetPerformedClientActivityById(clientActivityId);
            if (clientActivity == null)
            {
                return;
            }

            Logger.Info("TESTING", $"New ClientActivity state, Current: {clientActivity.CurrentState} Previous: {clientActivity.PreviousState}");

            // Captured before UpdateCollections, because afterwards the list already holds the new
            // state.
            bool activeClientActivityExistsBeforeUpdate = ActiveClientActivity != null;

            bool dataUpdated = await UpdateCollections(ClientActivities, clientActivity, clientActivityId);

            // Raised only on a transition from no ongoing client activity to one. An update to an
            // activity that was already ongoing does not raise it again.
            if (!activeClientActivityExistsBeforeUpdate && ActiveClientActivity != null)
            {
                ActiveClientActivityStarted?.Invoke(this, ActiveClientActivity);
            }

            // Raised after ActiveClientActivityStarted, and only if the activity passed the
            // workshift check.
            if (dataUpdated)
            {
                PerformedClientActivityChanged?.Invoke(this, clientActivity);
            }
        }

        /// <summary>
        /// Same pattern as ResourceActivityRemoved, applied to performed client activities.
        /// </summary>
        private Task ClientActivityRemoved(System.Type modelType, EventManager.EventType eventType, string clientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"ClientActivity Id: {clientActivityId} has been removed, reloading from database");

            if (RemoveFromCollection<ConcurrentObservableList<PerformedClientActivity>, PerformedClientActivity>(ClientActivities, clientActivityId))
            {
                PerformedClientActivityRemoved?.Invoke(this, clientActivityId);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Planned activities pass the same workshift check in UpdateCollections, which accepts a
        /// match on either the active shift's ObjectId or its PlannedId.
        /// </summary>
        private async Task OnPlannedClientActivityChanged(System.Type modelType, EventManager.EventType eventType, string plannedClientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"PlannedClientActivity Id: {plannedClientActivityId} has changed, reloading from database");
            PlannedClientActivity plannedClientActivity = await modelManager.GetPlannedClientActivityById(plannedClientActivityId);

            if (plannedClientActivity == null)
            {
                Logger.Debug(DEBUG_TAG, $"PlannedClientActivity Id: {plannedClientActivityId} was not found, probably already deleted");
                return;
            }

            if (await UpdateCollections(PlannedClientActivities, plannedClientActivity, plannedClientActivityId))
            {
                PlannedClientActivityChanged?.Invoke(this, plannedClientActivity);
            }
        }

        /// <summary>
        /// Removes the planned client activity from the cached list, without any database read, and
        /// reports it only if it was present.
        /// </summary>
        private Task OnPlannedClientActivityRemoved(System.Type modelType, EventManager.EventType eventType, string plannedClientActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"PlannedClientActivity Id: {plannedClientActivityId} has been removed, removing from cached list");

            if (RemoveFromCollection<ConcurrentObservableList<PlannedClientActivity>, PlannedClientActivity>(PlannedClientActivities, plannedClientActivityId))
            {
                PlannedClientActivityRemoved?.Invoke(this, plannedClientActivityId);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same reload-and-replace flow as OnPlannedClientActivityChanged, applied to planned
        /// resource activities.
        /// </summary>
        private async Task OnPlannedResourceActivityChanged(System.Type modelType, EventManager.EventType eventType, string plannedResourceActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"PlannedResourceActivity Id: {plannedResourceActivityId} has changed, reloading from database");
            PlannedResourceActivity plannedResourceActivity = await modelManager.GetPlannedResourceActivityById(plannedResourceActivityId);

            if (plannedResourceActivity == null)
            {
                Logger.Debug(DEBUG_TAG, $"PlannedResourceActivity Id: {plannedResourceActivityId} was not found, probably already deleted");
                return;
            }

            if (await UpdateCollections(PlannedResourceActivities, plannedResourceActivity, plannedResourceActivityId))
            {
                PlannedResourceActivityChanged?.Invoke(this, plannedResourceActivity);
            }
        }

        /// <summary>
        /// Same as OnPlannedClientActivityRemoved, applied to planned resource activities.
        /// </summary>
        private Task OnPlannedResourceActivityRemoved(System.Type modelType, EventManager.EventType eventType, string plannedResourceActivityId)
        {
            Logger.Debug(DEBUG_TAG, $"PlannedResourceActivity Id: {plannedResourceActivityId} has been removed, removing from cached list");

            if (RemoveFromCollection<ConcurrentObservableList<PlannedResourceActivity>, PlannedResourceActivity>(PlannedResourceActivities, plannedResourceActivityId))
            {
                PlannedResourceActivityRemoved?.Invoke(this, plannedResourceActivityId);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the client activity that owns the changed service is refreshed. No public event is
        /// raised for provided-service changes.
        /// </summary>
        private async Task ProvidedServiceChanged(System.Type modelType, EventManager.EventType eventType, string providedServiceId)
        {
            if (ActiveWorkshift == null)
            {
                return;
            }

            Logger.Debug(DEBUG_TAG, $"ProvidedServiceId: {providedServiceId} has changed, reloading from database");

            ProvidedService changedProvidedService = await modelManager.GetProvidedServicesById(providedServiceId);


            // If the service could not be loaded, the null-conditional makes the comparison
            // against null instead of throwing.
            PerformedClientActivity activity = ClientActivities.Find(
                (activity) => activity.ObjectId == changedProvidedService?.ClientActivityId);

            if (activity != null)
            {
                // True is passed here to make the activity refetch its provided services.
                await activity.GetProvidedServices(modelManager, true);
            }
        }

        /// <summary>
        /// The deleted service can no longer be loaded to find its owner, so each held client
        /// activity is checked for the id. An activity holding it then refetches its list.
        /// </summary>
        private async Task ProvidedServiceRemoved(System.Type modelType, EventManager.EventType eventType, string providedServiceId)
        {
            if (ActiveWorkshift == null)
            {
                return;
            }

            Logger.Debug(DEBUG_TAG, $"ProvidedService with Id: {providedServiceId} has been removed, reloading from database");

            var activities = ClientActivities.ToList();

            foreach (var clientActivity in activities)
            {
                // False is used for the membership check and true only for the refetch. Activities
                // that never held the id are therefore not reloaded.
                ProvidedServiceCollection proviedServices = await clientActivity.GetProvidedServices(modelManager, false);
                if (proviedServices.Exists((providedService) => providedService.ObjectId == providedServiceId))
                {
                    await clientActivity.GetProvidedServices(modelManager, true);
                }
            }
        }

        /// <summary>
        /// Unlike the provided-service and specified-time handlers, a note change also raises
        /// PerformedClientActivityChanged for the owning activity.
        /// </summary>
        private async Task ActivityNotesChanged(System.Type modelType, EventManager.EventType eventType, string activityNoteId)
        {
            Logger.Debug(DEBUG_TAG, $"ClientActivityNoteId: {activityNoteId} has changed, reloading from database");

            if (ActiveWorkshift == null)
            {
                return;
            }

            ActivityNote activityNote = await modelManager.GetActivityNoteById(activityNoteId);

            // Notes are matched to an activity through ActivityId. A note that could not be loaded
            // gives a null comparison.
            PerformedClientActivity clientActivity = ClientActivities.Find(
                (activity) => activity.ObjectId == activityNote?.ActivityId);

            if (clientActivity != null)
            {
                await clientActivity.GetNotes(modelManager, true);
            }
            else
            {
                // No owning activity is held here, so nothing is refreshed and no event is raised.
                return;
            }

            PerformedClientActivityChanged?.Invoke(this, clientActivity);
        }

        /// <summary>
        /// Scans all held client activities for the removed note id, because the deleted note
        /// cannot be loaded. No change event is raised.
        /// </summary>
        private async Task ActivityNotesRemoved(System.Type modelType, EventManager.EventType eventType, string activityNoteId)
        {
            if (ActiveWorkshift == null)
            {
                return;
            }

            Logger.Debug(DEBUG_TAG, $"ActivityNotes with Id: {activityNoteId} been removed, reloading from database");
            var activities = ClientActivities.ToList();

            foreach (var clientActivity in activities)
            {
                ActivityNoteCollection notes = await clientActivity.GetNotes(modelManager, false);
                if (notes.Exists((note) => note.ObjectId == activityNoteId))
                {
                    await clientActivity.GetNotes(modelManager, true);
                }
            }
        }

        /// <summary>
        /// Refreshes the specified times of the performed client activity named by
        /// PerformedClientActivityId. A record that could not be loaded is only logged.
        /// </summary>
        private async Task SpecifiedTimeChanged(System.Type modelType, EventManager.EventType eventType, string specifiedTimeId)
        {
            if (ActiveWorkshift == null)
            {
                return;
            }

            Logger.Debug(DEBUG_TAG, $"SpecifiedTime with Id: {specifiedTimeId} has changed, reloading from database");

            PerformedSpecifiedTime changedSpecifiedTime = await modelManager.GetPerformedSpecifiedTimeById(specifiedTimeId);
            if (changedSpecifiedTime == null)
            {
                Logger.Debug(DEBUG_TAG, $"Unable to find SpecifiedTime with Id: {specifiedTimeId} ");
                return;
            }

            PerformedClientActivity activity = ClientActivities.Find(
                (activity) => activity.ObjectId == changedSpecifiedTime.PerformedClientActivityId);

            if (activity != null)
            {
                await activity.GetSpecifiedTimes(modelManager, true);
            }
        }

        /// <summary>
        /// Same scan-and-refetch pattern as ProvidedServiceRemoved, applied to specified times.
        /// </summary>
        private async Task SpecifiedTimeRemoved(System.Type modelType, EventManager.EventType eventType, string specifiedTimeId)
        {
            if (ActiveWorkshift == null)
            {
                return;
            }
            Logger.Debug(DEBUG_TAG, $"SpecifiedTime with Id: {specifiedTimeId} been removed, reloading from database");

            var activities = ClientActivities.ToList();

            foreach (var clientActivity in activities)
            {
                PerformedSpecifiedTimeCollection specifiedTimes = await clientActivity.GetSpecifiedTimes(modelManager, false);
                if (specifiedTimes.Exists((specifiedTime) => specifiedTime.ObjectId == specifiedTimeId))
                {
                    await clientActivity.GetSpecifiedTimes(modelManager, true);
                }
            }
        }

        /// <summary>
        /// Replaces the item with the given id by the reloaded object, but only if it belongs to
        /// the active workshift. It returns false when the workshift check rejects it and true once
        /// the replacement is done. Callers raise their public events only on true.
        /// </summary>
        private async Task<bool> UpdateCollections<C, A>(C collection, A activity, string id) where C : ConcurrentObservableList<A> where A : IdentifiableObject, new()
        {
            // Activity is the type that carries WorkshiftId. An object that is not an Activity
            // yields null here.
            Activity abstractActivity = activity as Activity;
            // Accepted when WorkshiftId equals either the active shift's ObjectId or its
            // PlannedId. With ObjectId "W1" and PlannedId "P1", an activity with WorkshiftId "P1"
            // fails the first test, passes the second and is stored, while one with "X9" fails
            // both and returns false.
            if (abstractActivity?.WorkshiftId != ActiveWorkshift?.ObjectId)
            {
                if (abstractActivity?.WorkshiftId != ActiveWorkshift?.PlannedId)
                {
                    Logger.Debug(DEBUG_TAG, $"No active workshift or activity does not belong to active workshift, aborting update of collections!");
                    return false;
                }
            }
            // Held across the remove and the add, so other updates never see the id missing in
            // between, and two updates cannot both append.
            await UpdateCollectionMutex.WaitAsync();
            // Removing first makes this one routine serve both inserts and updates. An id that is
            // not present is simply added.
            RemoveFromCollection<C, A>(collection, id);
            if (activity != null)
            {
                
                collection.Add(activity);
            }
            UpdateCollectionMutex.Release();
            return true;
        }

        /// <summary>
        /// Removes the first item whose ObjectId matches. It returns true only when something was
        /// removed, and callers use that to decide whether to raise their Removed events.
        /// </summary>
        private bool RemoveFromCollection<C, A>(C collection, string id) where C : ConcurrentObservableList<A> where A : IdentifiableObject, new()
        {
            if (collection.Exists((act) => act.ObjectId == id))
            {
                // Exists has already confirmed a match, so FindIndex is expected to return a valid
                // index for RemoveAt.
                int indexToRemove = collection.FindIndex((act) => act.ObjectId == id);
                collection.RemoveAt(indexToRemove);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
