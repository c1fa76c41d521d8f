/*
 * Holds the signed-in user's timesheets in memory, split by status into six collections, and keeps
 * them in step with the server. LoadTimesheets fetches the to-do and done lists and rebuilds every
 * collection. GetTimesheetById searches them. Savetimesheet creates or edits a timesheet on the
 * server and moves it between collections. ResetTimesheet deletes a timesheet on the server and
 * reloads to find its replacement. Server operations check the connection status first and throw a
 * Timeout error when not connected. ResetWorkspace empties everything and marks the data as not
 * loaded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Server;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.PersonalAssistance.Authorization;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Server;

namespace DalviDex.AssistedLiving.PersonalAssistance.Workspace
{
    public class TimesheetManager
    {
        private readonly ServerConnection serverConnection;
        private readonly IConnectionStatusManager connectionStatusManager;

        private readonly string DEBUG_TAG = "TimesheetManager";

        /// <summary>
        /// Starts with empty collections, so readers never see null before the first load.
        /// </summary>
        internal TimesheetManager(ServerConnection serverConnection, IConnectionStatusManager connectionStatusManager)
        {
            this.UnsignedTimesheets = new TimesheetCollection();
            this.RejectedTimesheets = new TimesheetCollection();
            this.PendingTimesheets = new TimesheetCollection();
            this.AwaitingTimesheets = new TimesheetCollection();
            this.SignedTimesheets = new TimesheetCollection();
            this.CosignedTimesheets = new TimesheetCollection();

            this.serverConnection = serverConnection;
            this.connectionStatusManager = connectionStatusManager;
            this.HasLoadedFromServer = false;
        }

        /// <summary>
        /// Clears the existing collection objects in place, unlike LoadTimesheets, which swaps in
        /// new ones. It also sets HasLoadedFromServer back to false, so ResetTimesheet refuses to
        /// run until the next load.
        /// </summary>
        internal void ResetWorkspace()
        {
            this.HasLoadedFromServer = false;
            this.UnsignedTimesheets.Clear();
            this.RejectedTimesheets.Clear();
            this.PendingTimesheets.Clear();
            this.AwaitingTimesheets.Clear();
            this.SignedTimesheets.Clear();
            this.CosignedTimesheets.Clear();
        }

        public TimesheetCollection UnsignedTimesheets { get; internal set; }

        public TimesheetCollection RejectedTimesheets { get; internal set; }

        public TimesheetCollection PendingTimesheets { get; internal set; }

        public TimesheetCollection AwaitingTimesheets { get; internal set; }

        public TimesheetCollection SignedTimesheets { get; internal set; }

        public TimesheetCollection CosignedTimesheets { get; internal set; }

        /// <summary>
        /// Becomes true only after a LoadTimesheets call completes; it is not set when that call
        /// throws, and ResetWorkspace clears it.
        /// </summary>
        public bool HasLoadedFromServer { get; private set; }

        public async Task LoadTimesheets(IPersonalAssistanceAuthorization authorization)
        {
            Logger.Debug(this.DEBUG_TAG, $"Loading Todo Timesheets from server");

            // The permission check comes before any network work, so an unauthorized user gets
            // Not_Authorized even when offline.
            if (authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled == false)
            {
                throw new SharedCoreException(SharedCoreErrorCode.Not_Authorized);
            }

            var todoSignTimesheets = new TimesheetCollection();
            var todoDoneTimesheets = new TimesheetCollection();

            // Requests a refreshed status before the two server calls; anything but Connected ends
            // the load with a Timeout error and leaves every collection as it was.
            var serverState = await this.connectionStatusManager.GetConnectionStatus<ServerConnection>(refreshState: true);
            if (serverState == ServerConnectionState.Connected)
            {
                // Both lists are fetched for the same user; if either call throws, nothing below
                // runs and the previous collections stay in place.
                todoSignTimesheets = await this.serverConnection.GetTimesheetsTodo(authorization.CurrentUserId);
                todoDoneTimesheets = await this.serverConnection.GetTimesheetsDone(authorization.CurrentUserId);
            }
            else
            {
                throw new SharedCoreException(SharedCoreErrorCode.Timeout);
            }

            // Each collection is replaced by a new instance, so code holding a reference to an
            // earlier collection keeps the old contents. Done timesheets feed only Signed and
            // Cosigned, and to-do timesheets feed the other four. A timesheet with any other
            // status in either list lands in no collection.
            this.SignedTimesheets = new TimesheetCollection(todoDoneTimesheets.FindAll(timesheet => timesheet.Status == TimesheetStatus.Signed));
            this.CosignedTimesheets = new TimesheetCollection(todoDoneTimesheets.FindAll(timesheet => timesheet.Status == TimesheetStatus.Cosigned));

            this.UnsignedTimesheets = new TimesheetCollection(todoSignTimesheets.FindAll(timesheet => timesheet.Status == TimesheetStatus.Unsigned));
            this.RejectedTimesheets = new TimesheetCollection(todoSignTimesheets.FindAll(timesheet => timesheet.Status == TimesheetStatus.Rejected));
            this.PendingTimesheets = new TimesheetCollection(todoSignTimesheets.FindAll(timesheet => timesheet.Status == TimesheetStatus.Pending));
            this.AwaitingTimesheets = new TimesheetCollection(todoSignTimesheets.FindAll(timesheet => timesheet.Status == TimesheetStatus.Awaiting));

            Logger.Debug(this.DEBUG_TAG, $"Loaded {this.AwaitingTimesheets.Count} Awaiting, {this.PendingTimesheets.Count} Pending, {this.RejectedTimesheets.Count} Rejected, {this.UnsignedTimesheets.Count} Unsigned");

            // Set last, so the flag is true only when every collection was rebuilt.
            this.HasLoadedFromServer = true;
        }

        public Timesheet GetTimesheetById(string objectID)
        {
            // A null, empty or blank id throws Object_Not_Found, while a well-formed id with no
            // match returns null.
            if (string.IsNullOrWhiteSpace(objectID))
            {
                throw new SharedCoreException(SharedCoreErrorCode.Object_Not_Found);
            }

            // Collections are searched in the order Unsigned, Rejected, Pending, Awaiting, Signed,
            // and the first match wins; Exists followed by Find scans the matching collection
            // twice.
            if (this.UnsignedTimesheets.Exists(timesheet => timesheet.ObjectId == objectID))
            {
                return this.UnsignedTimesheets.Find(timesheet => timesheet.ObjectId == objectID);
            }

            if (this.RejectedTimesheets.Exists(timesheet => timesheet.ObjectId == objectID))
            {
                return this.RejectedTimesheets.Find(timesheet => timesheet.ObjectId == objectID);
            }

            if (this.PendingTimesheets.Exists(timesheet => timesheet.ObjectId == objectID))
            {
                return this.PendingTimesheets.Find(timesheet => timesheet.ObjectId == objectID);
            }

            if (this.AwaitingTimesheets.Exists(timesheet => timesheet.ObjectId == objectID))
            {
                return this.AwaitingTimesheets.Find(timesheet => timesheet.ObjectId == objectID);
            }

            if (this.SignedTimesheets.Exists(timesheet => timesheet.ObjectId == objectID))
            {
                return this.SignedTimesheets.Find(timesheet => timesheet.ObjectId == objectID);
            }

            return null;
        }

        public async Task Savetimesheet(Timesheet timesheetToSave, IAssistedLivingAuthorization authorization)
        {
            Logger.Debug(this.DEBUG_TAG, $"Attempting to Save Timesheet {timesheetToSave.ObjectId}");
            // The connection is checked before the switch, so an offline save throws a Timeout
            // carrying a user-facing message, even for statuses the switch ignores.
            var state = await this.connectionStatusManager.GetConnectionStatus<ServerConnection>(refreshState: true);
            if (state != ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCoreErrorCode.Timeout, SharedResource.TextDeviceMissingConnectionToRenritoCare);
            }

            switch (timesheetToSave.Status)
            {
                // Awaiting and Pending timesheets get a fresh 32-character hex id (Guid format N,
                // no hyphens) and are created on the server. Only after the create succeeds is the
                // timesheet moved to Unsigned, so a failed create leaves it in its old collection
                // with the new id.
                case TimesheetStatus.Awaiting:
                    timesheetToSave.ObjectId = Guid.NewGuid().ToString("N");
                    Logger.Debug(this.DEBUG_TAG, $"Timesheet {timesheetToSave.ObjectId} Status is {timesheetToSave.Status} Creating a new and setting status to Unsigned");
                    await this.serverConnection.CreateTimesheet(authorization.CurrentUserId, timesheetToSave);
                    this.AwaitingTimesheets.Remove(timesheetToSave);
                    timesheetToSave.Status = TimesheetStatus.Unsigned;
                    this.UnsignedTimesheets.Add(timesheetToSave);
                    break;
                case TimesheetStatus.Pending:
                    timesheetToSave.ObjectId = Guid.NewGuid().ToString("N");
                    Logger.Debug(this.DEBUG_TAG, $"Timesheet {timesheetToSave.ObjectId} Status is {timesheetToSave.Status} Creating a new and setting status to Unsigned");
                    await this.serverConnection.CreateTimesheet(authorization.CurrentUserId, timesheetToSave);
                    this.PendingTimesheets.Remove(timesheetToSave);
                    timesheetToSave.Status = TimesheetStatus.Unsigned;
                    this.UnsignedTimesheets.Add(timesheetToSave);
                    break;
                // Rejected timesheets keep their id and are edited on the server, then moved to
                // Unsigned.
                case TimesheetStatus.Rejected:
                    Logger.Debug(this.DEBUG_TAG, $"Timesheet {timesheetToSave.ObjectId} Status is {timesheetToSave.Status} Editing existing and setting status to Unsigned");
                    await this.serverConnection.EditTimesheet(timesheetToSave);
                    this.RejectedTimesheets.Remove(timesheetToSave);
                    timesheetToSave.Status = TimesheetStatus.Unsigned;
                    this.UnsignedTimesheets.Add(timesheetToSave);
                    break;
                // An Unsigned timesheet is only edited on the server; its status and collection
                // stay the same.
                case TimesheetStatus.Unsigned:
                    Logger.Debug(this.DEBUG_TAG, $"Timesheet {timesheetToSave.ObjectId} Status is {timesheetToSave.Status} Editing existing and setting status to Unsigned");
                    await this.serverConnection.EditTimesheet(timesheetToSave);
                    break;
                // Signed, Cosigned and any other status do nothing beyond the connection check.
                default: break;
            }
        }

        public async Task<Timesheet> ResetTimesheet(Timesheet detailedTimesheet, IPersonalAssistanceAuthorization authorization)
        {
            // Preconditions are checked in order: first a connected server, then a prior
            // successful load, whose absence throws ArgumentException.
            var serverState = await this.connectionStatusManager.GetConnectionStatus<ServerConnection>(refreshState: true);
            if (serverState != ServerConnectionState.Connected)
            {
                throw new SharedCoreException(SharedCoreErrorCode.Timeout);
            }

            if (this.HasLoadedFromServer is false)
            {
                throw new ArgumentException($"Unable to reset timesheet due to: {nameof(this.HasLoadedFromServer)}={this.HasLoadedFromServer}");
            }

            // The delete is sent only when the timesheet has an id, and it happens before the
            // reload, so if the reload then fails, the server copy is already deleted.
            if (string.IsNullOrWhiteSpace(detailedTimesheet.ObjectId) == false)
            {
                await this.serverConnection.DeleteTimesheet(detailedTimesheet.ObjectId);
            }

            // Client, year and month are copied out before the reload, because the reload replaces
            // the collections and these values identify the replacement timesheet.
            string clientId = detailedTimesheet.ClientId;
            int year = detailedTimesheet.Year;
            int month = detailedTimesheet.Month;

            // Reloading rebuilds all six collections, so the lookups below see the server's
            // current lists rather than the pre-delete state.
            await this.LoadTimesheets(authorization);

            var todoSignTimesheets = new System.Collections.Generic.List<Timesheet>();

            // Pending matches are gathered first, but an Awaiting match takes priority: if one
            // exists it is returned and the Pending list is ignored.
            if (this.PendingTimesheets.Exists(timesheet => timesheet.Year == year && timesheet.Month == month && timesheet.ClientId == clientId))
            {
                todoSignTimesheets.AddRange(this.PendingTimesheets.FindAll(timesheet => timesheet.Year == year && timesheet.Month == month && timesheet.ClientId == clientId));
            }

            if (this.AwaitingTimesheets.Exists(timesheet => timesheet.Year == year && timesheet.Month == month && timesheet.ClientId == clientId))
            {
                return this.AwaitingTimesheets.Find(timesheet => timesheet.Year == year && timesheet.Month == month && timesheet.ClientId == clientId);
            }

            // More than one Pending match is only logged and the first is still returned; with no
            // match the result is null.
            if (todoSignTimesheets.Count > 1)
            {
                Logger.Warn(this.DEBUG_TAG, "WARNING: Multiple Timesheets returned when Restting timesheet, this shouldnt happen.");
            }

            return todoSignTimesheets.FirstOrDefault();
        }
    }
}
