/*
 * Extends the time-and-attendance model manager with SQLite storage for breaks, found by object id
 * or grouped by workshift id. The constructor listens for deleted PerformedWorkshift events, so
 * removing a workshift also removes its stored breaks. Each storage method logs and then calls the
 * shared SQLite storage, with SQLiteBreak as the stored row type and Break as the model type.
 */
using SharedCore.Logging;
using SharedCore.Model.EventManager;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.PersonalAssistance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public class ModelManager : TimeAndAttendance.Model.ModelManager
    {
        private readonly IBaseSQLiteStorage sqliteStorage;
        private const string DEBUG_TAG = "ModelManager";

        #region Constructor

        internal ModelManager(IBaseSQLiteStorage baseSQLiteStorage, ISettingsManager settings, ICommonAssistedLivingAuthorization authorization) : base(baseSQLiteStorage, settings, authorization)
        {
            // The handler receives the deleted workshift's id, which is matched against each
            // stored break's WorkshiftId.
            EventManager.ListenFor<PerformedWorkshift>(this, EventType.Deleted, string.Empty, OnWorkshiftRemoved, false);
            sqliteStorage = baseSQLiteStorage;
        }
        #endregion Constructor

        #region Model manager functions

        /// <summary>
        /// Called when a workshift was removed, any break related to this workshift will be removed
        /// </summary>
        /// <param name="modelType"></param>
        /// <param name="eventType"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private Task OnWorkshiftRemoved(Type modelType, EventType eventType, string objectId)
        {
            Logger.Info(DEBUG_TAG, $"Detected removed workshift {objectId}, removing any stored break for this workshift");

            return RemoveBreaksByWorkshiftId(objectId);
        }

        #endregion

        #region Interaction with storage

        internal Task ClearStorage()
        {
            // Empties the whole break table, across every workshift.
            return sqliteStorage.ClearTable<SQLiteBreak, Break>();
        }

        internal async Task<bool> StoreBreak(Break workBreak)
        {
            Logger.Debug("SQLiteStorage", $"Storing break{workBreak}");
            // The method returns true whenever this call completes without throwing and never
            // returns false.
            await sqliteStorage.InsertOrUpdateObject<SQLiteBreak, Break>(workBreak);
            
            return true;
        }

        internal Task<Break?> GetBreakById(string id)
        {
            Logger.Debug("SQLiteStorage", $"Getting break by id {id}");

            // Resolves to null when no stored break has that ObjectId.
            return sqliteStorage.FindAndExtractObject<SQLiteBreak, Break>(workBreak => workBreak.ObjectId == id);
        }

        internal Task<BreakCollection> GetBreaksByWorkshiftId(string workshiftId)
        {
            Logger.Debug("SQLiteStorage", $"Getting breaks for workshiftId {workshiftId}");

            // Matches on WorkshiftId, so a workshift with several breaks yields all of them.
            return sqliteStorage.FindAndExtractObjects<SQLiteBreak, Break, BreakCollection>(workBreak => workBreak.WorkshiftId == workshiftId);
        }

        internal async Task<bool> RemoveBreakById(string workBreakId)
        {
            Logger.Debug("SQLiteStorage", $"Removing break with id {workBreakId}");

            var removedSQLiteBreak = await sqliteStorage.FindAndRemoveObject<SQLiteBreak, Break>(workBreakId);
            
            // False means nothing with that id was found to remove.
            return removedSQLiteBreak != null;
        }

        internal async Task<int> RemoveBreaksByWorkshiftId(string workshiftId)
        {
            Logger.Debug("SQLiteStorage", $"Removing breaks with WorkshiftId {workshiftId}");

            var removedStoredBreaks = await sqliteStorage.FindAndRemoveObjects<SQLiteBreak, Break>(workBreak => workBreak.WorkshiftId == workshiftId);
            // Returns how many breaks were removed, 0 when the workshift had none;
            // OnWorkshiftRemoved hands back this task as its own.
            return removedStoredBreaks.Count;
        }

        #endregion

    }
}
