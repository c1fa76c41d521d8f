using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.EventManager;
using SharedCore.Model.Mapper;
using SharedCore.Storage.BaseSQLite.Model;
using SQLite;

namespace SharedCore.Storage.BaseSQLite
{
    /// <summary>
    /// The app's SQLite database (sqlite-net), by default the file contents.db3 in the app's data
    /// folder. One connection serves all callers, so a transaction that one caller begins takes in
    /// every write until it is committed or rolled back. Each table is created (or given its new
    /// columns) the first time its row type is used. Every model object stored, changed or removed
    /// through a method that knows its model type is reported through ModelChanged.
    /// </summary>
    public class BaseSQLiteStorage : IBaseSQLiteStorage
    {
        public const string DATABASE_FILENAME = "contents.db3";
        private const string DEBUG_TAG = nameof(BaseSQLiteStorage);

        private readonly object connectionLock = new object();
        private readonly HashSet<Type> createdTables = new HashSet<Type>();
        private SQLiteConnection connection;
        private string encryptionKey;

        /// <summary>
        /// (model type, event, object id) after a model object was stored, changed or removed; the
        /// object id is empty when a whole table was cleared.
        /// </summary>
        public event Func<Type, EventType, string, Task> ModelChanged;

        /// <summary>
        /// Raised after the database file was deleted and started anew.
        /// </summary>
        internal event Action DatabaseRecreated;

        /// <summary>
        /// The database file contents.db3 in the app's data folder.
        /// </summary>
        public BaseSQLiteStorage() : this(Path.Combine(SharedEssentials.GetFileSystem.AppDataDirectory, DATABASE_FILENAME))
        {
        }

        public BaseSQLiteStorage(string databasePath)
        {
            DatabasePath = databasePath;
            Open();
        }

        public string DatabasePath { get; }

        /// <summary>
        /// True once an encryption key has been applied to this database.
        /// </summary>
        public bool IsEncrypted => !string.IsNullOrEmpty(encryptionKey);

        private void Open()
        {
            string folder = Path.GetDirectoryName(DatabasePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            connection = new SQLiteConnection(DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
            createdTables.Clear();
            Logger.Debug(DEBUG_TAG, $"Opened database {DatabasePath}");
        }

        /// <summary>
        /// Runs work on the connection under the connection lock, off the calling thread.
        /// </summary>
        private Task<T> Run<T>(Func<SQLiteConnection, T> work)
        {
            return Task.Run(() =>
            {
                lock (connectionLock)
                {
                    return work(connection);
                }
            });
        }

        private Task Run(Action<SQLiteConnection> work)
        {
            return Run<bool>(c => { work(c); return true; });
        }

        /// <summary>
        /// Reads or writes under the connection lock on the calling thread; for callers that must
        /// answer at once (such as the settings manager).
        /// </summary>
        internal T RunNow<T>(Func<SQLiteConnection, T> work)
        {
            lock (connectionLock)
            {
                return work(connection);
            }
        }

        internal void EnsureTable<S>(SQLiteConnection c) where S : new()
        {
            if (createdTables.Add(typeof(S)))
            {
                c.CreateTable<S>();
            }
        }

        private void Notify(Type modelType, EventType eventType, string objectId)
        {
            var handler = ModelChanged;
            if (handler == null)
            {
                return;
            }

            foreach (Func<Type, EventType, string, Task> listener in handler.GetInvocationList())
            {
                listener(modelType, eventType, objectId ?? string.Empty).ContinueWith(
                    t => Logger.Error(DEBUG_TAG, $"Model event listener failed: {t.Exception}", t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        private static string ObjectIdOf(object model)
        {
            return (model as IdentifiableObject)?.ObjectId ?? string.Empty;
        }

        private static M ToModel<S, M>(S row) where S : SQLiteBaseObject where M : class, new()
        {
            if (row == null)
            {
                return null;
            }

            M model = new M();
            return row.MapToModel(model) ? model : null;
        }

        private static S ToRow<S, M>(M model) where S : SQLiteBaseObject, new()
        {
            S row = new S();
            if (!row.MapFromModel(model))
            {
                throw new InvalidOperationException($"{typeof(S).Name} cannot store a {model?.GetType().Name ?? "null"}");
            }
            return row;
        }

        #region Encryption and database file

        /// <summary>
        /// Keys the database with the given key (PRAGMA rekey). The key is kept for the
        /// connection, and IsEncrypted turns true.
        /// </summary>
        public Task AddEncryption(string encryptionKey)
        {
            return Run(c =>
            {
                c.Execute($"PRAGMA rekey = '{encryptionKey.Replace("'", "''")}'");
                this.encryptionKey = encryptionKey;
                Logger.Info(DEBUG_TAG, "Encryption added to database");
            });
        }

        /// <summary>
        /// Opens the database with the given key (PRAGMA key), for a database that was keyed with
        /// it. IsEncrypted turns true.
        /// </summary>
        public Task SetEncryptionKey(string encryptionKey)
        {
            return Run(c =>
            {
                c.Execute($"PRAGMA key = '{encryptionKey.Replace("'", "''")}'");
                this.encryptionKey = encryptionKey;
                Logger.Info(DEBUG_TAG, "Encryption key set on database");
            });
        }

        /// <summary>
        /// Closes the database, deletes its file and starts a new empty one at the same place.
        /// Everything stored, settings too, is gone afterwards.
        /// </summary>
        public Task DestroyDatabase()
        {
            return Run(c =>
            {
                Logger.Info(DEBUG_TAG, $"Destroying database {DatabasePath}");
                connection.Close();
                connection.Dispose();
                if (File.Exists(DatabasePath))
                {
                    File.Delete(DatabasePath);
                }
                encryptionKey = null;
                Open();
            }).ContinueWith(t =>
            {
                t.GetAwaiter().GetResult();
                DatabaseRecreated?.Invoke();
            });
        }

        /// <summary>
        /// Copies the database file to the "export" folder beside it (for support) and returns the
        /// copy's path.
        /// </summary>
        public Task<string> ExtractDatabase()
        {
            return Run(c =>
            {
                string exportFolder = Path.Combine(Path.GetDirectoryName(DatabasePath) ?? string.Empty, "export");
                Directory.CreateDirectory(exportFolder);
                string target = Path.Combine(exportFolder, $"{Path.GetFileNameWithoutExtension(DatabasePath)}_{DateTime.UtcNow:yyyyMMddHHmmss}{Path.GetExtension(DatabasePath)}");
                c.Execute("VACUUM INTO ?", target);
                Logger.Info(DEBUG_TAG, $"Database extracted to {target}");
                return target;
            });
        }

        /// <summary>
        /// Drops every table of the database.
        /// </summary>
        public Task<bool> RemoveDatabaseSchemaAsync()
        {
            return Run(c =>
            {
                List<string> tables = c.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'");
                foreach (string table in tables)
                {
                    c.Execute($"DROP TABLE IF EXISTS \"{table.Replace("\"", "\"\"")}\"");
                }
                createdTables.Clear();
                return true;
            });
        }
        #endregion

        #region Transactions
        public Task BeginTransaction()
        {
            return Run(c => c.BeginTransaction());
        }

        public Task CommitTransaction()
        {
            return Run(c => c.Commit());
        }

        public Task RollbackTransaction()
        {
            return Run(c => c.Rollback());
        }

        public bool IsInTransaction()
        {
            lock (connectionLock)
            {
                return connection.IsInTransaction;
            }
        }
        #endregion

        #region Reading
        public Task<M> FindAndExtractObject<S, M>(string objectId) where S : SQLiteBaseObject, new() where M : class, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                return ToModel<S, M>(c.Find<S>(objectId));
            });
        }

        public Task<M> FindAndExtractObject<S, M>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new() where M : class, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                return ToModel<S, M>(predicate == null ? c.Table<S>().FirstOrDefault() : c.Table<S>().Where(predicate).FirstOrDefault());
            });
        }

        public Task<C> FindAndExtractObjects<S, M, C>(Expression<Func<S, bool>> predicate = null) where S : SQLiteBaseObject, new() where M : class, new() where C : List<M>, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                var query = c.Table<S>();
                if (predicate != null)
                {
                    query = query.Where(predicate);
                }

                C result = new C();
                foreach (S row in query.ToList())
                {
                    M model = ToModel<S, M>(row);
                    if (model != null)
                    {
                        result.Add(model);
                    }
                }
                return result;
            });
        }

        public Task<S> ReadObjectFirst<S>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                return predicate == null ? c.Table<S>().FirstOrDefault() : c.Table<S>().Where(predicate).FirstOrDefault();
            });
        }

        /// <summary>
        /// Runs a query whose columns are named like the properties of S, and maps each row to a V.
        /// </summary>
        public Task<List<V>> ExecuteRaw<S, V>(string sql, params object[] args) where S : IMappedModelObject, new() where V : class, new()
        {
            return Run(c =>
            {
                List<V> result = new List<V>();
                foreach (S row in c.Query<S>(sql, args))
                {
                    V model = new V();
                    if (row.MapToModel(model))
                    {
                        result.Add(model);
                    }
                }
                return result;
            });
        }
        #endregion

        #region Storing
        /// <summary>
        /// Stores the model: the row that match finds (by default the row with the same primary
        /// key) is replaced, otherwise a new row is added. Returns the stored model.
        /// </summary>
        public Task<M> InsertOrUpdateObject<S, M>(M model, Expression<Func<S, bool>> match = null) where S : SQLiteBaseObject, new() where M : class, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                S row = ToRow<S, M>(model);
                bool existed;
                if (match != null)
                {
                    S existing = c.Table<S>().Where(match).FirstOrDefault();
                    existed = existing != null;
                    if (existed && existing is SQLiteMappingObject existingMapping && row is SQLiteMappingObject rowMapping)
                    {
                        rowMapping.Id = existingMapping.Id;
                    }
                    if (existed && !(row is SQLiteMappingObject))
                    {
                        c.Delete(existing);
                    }
                }
                else
                {
                    existed = row is SQLiteIdentifiableObject identifiable && c.Find<S>(identifiable.ObjectId) != null;
                }

                if (row is SQLiteMappingObject mapping && mapping.Id == 0)
                {
                    c.Insert(row);
                }
                else
                {
                    c.InsertOrReplace(row);
                }
                return existed;
            }).ContinueWith(t =>
            {
                bool existed = t.GetAwaiter().GetResult();
                Notify(typeof(M), existed ? EventType.Updated : EventType.Inserted, ObjectIdOf(model));
                return model;
            });
        }

        public Task InsertOrUpdateObject<S>(S row) where S : SQLiteBaseObject, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                if (row is SQLiteMappingObject mapping && mapping.Id == 0)
                {
                    c.Insert(row);
                }
                else
                {
                    c.InsertOrReplace(row);
                }
            });
        }

        /// <summary>
        /// Stores all models in one transaction (each replaces the row with its key).
        /// </summary>
        public async Task BulkInsertObjects<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new()
        {
            List<M> list = models?.ToList() ?? new List<M>();
            await Run(c =>
            {
                EnsureTable<S>(c);
                List<S> rows = list.Select(ToRow<S, M>).ToList();
                WriteRows(c, rows);
            });
            foreach (M model in list)
            {
                Notify(typeof(M), EventType.Inserted, ObjectIdOf(model));
            }
        }

        public Task BulkInsertObjects<S>(IEnumerable<S> rows) where S : SQLiteBaseObject, new()
        {
            List<S> list = rows?.ToList() ?? new List<S>();
            return Run(c =>
            {
                EnsureTable<S>(c);
                WriteRows(c, list);
            });
        }

        private static void WriteRows<S>(SQLiteConnection c, List<S> rows) where S : SQLiteBaseObject
        {
            Action write = () =>
            {
                foreach (S row in rows)
                {
                    if (row is SQLiteMappingObject mapping && mapping.Id == 0)
                    {
                        c.Insert(row);
                    }
                    else
                    {
                        c.InsertOrReplace(row);
                    }
                }
            };

            // Inside a caller's transaction the rows join it; otherwise they get their own.
            if (c.IsInTransaction)
            {
                write();
            }
            else
            {
                c.RunInTransaction(write);
            }
        }

        /// <summary>
        /// Stores one row; true when a row was written. Such a row is built from its model object
        /// (new SQLiteX(model)), so the stored row is reported as an insert of the model type its
        /// constructor takes.
        /// </summary>
        public async Task<bool> StoreStorageObject<S>(S row) where S : SQLiteBaseObject, new()
        {
            bool stored = await Run(c =>
            {
                EnsureTable<S>(c);
                return (row is SQLiteMappingObject mapping && mapping.Id == 0 ? c.Insert(row) : c.InsertOrReplace(row)) > 0;
            });
            Type modelType = typeof(S).GetConstructors().Select(k => k.GetParameters()).Where(p => p.Length == 1).Select(p => p[0].ParameterType).FirstOrDefault();
            if (stored && modelType != null && row is SQLiteIdentifiableObject identifiable)
            {
                Notify(modelType, EventType.Inserted, identifiable.ObjectId);
            }
            return stored;
        }

        /// <summary>
        /// Stores (inserts or replaces) every model of the list.
        /// </summary>
        public async Task<bool> StoreObjectList<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new()
        {
            await BulkInsertObjects<S, M>(models);
            return true;
        }

        /// <summary>
        /// Stores every model of the list, each through its row mapping (its fields extracted into
        /// the row's columns).
        /// </summary>
        public Task<bool> StoreObjectListWithExtraction<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new()
        {
            return StoreObjectList<S, M>(models);
        }

        /// <summary>
        /// Makes the table hold exactly the given list: stored rows that are not in the list are
        /// deleted, the others stored. Mapping rows have no id to match, so they are only added:
        /// their callers remove the stale ones. A null list changes nothing.
        /// </summary>
        public async Task<bool> StoreObjectListWithOptionalDelete<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new()
        {
            if (models == null)
            {
                return false;
            }

            List<M> list = models.ToList();
            List<string> removedIds = await Run(c =>
            {
                EnsureTable<S>(c);
                List<S> rows = list.Select(ToRow<S, M>).ToList();
                List<string> removed = new List<string>();
                c.RunInTransaction(() =>
                {
                    if (typeof(SQLiteIdentifiableObject).IsAssignableFrom(typeof(S)))
                    {
                        HashSet<string> keep = new HashSet<string>(rows.Cast<SQLiteIdentifiableObject>().Select(r => r.ObjectId));
                        foreach (S stored in c.Table<S>().ToList())
                        {
                            string id = ((SQLiteIdentifiableObject)(object)stored).ObjectId;
                            if (!keep.Contains(id))
                            {
                                c.Delete(stored);
                                removed.Add(id);
                            }
                        }
                    }

                    foreach (S row in rows)
                    {
                        if (row is SQLiteMappingObject mapping && mapping.Id == 0)
                        {
                            c.Insert(row);
                        }
                        else
                        {
                            c.InsertOrReplace(row);
                        }
                    }
                });
                return removed;
            });

            foreach (string id in removedIds)
            {
                Notify(typeof(M), EventType.Deleted, id);
            }
            foreach (M model in list)
            {
                Notify(typeof(M), EventType.Inserted, ObjectIdOf(model));
            }
            return true;
        }
        #endregion

        #region Removing
        public async Task<M> FindAndRemoveObject<S, M>(string objectId) where S : SQLiteBaseObject, new() where M : class, new()
        {
            M removed = await Run(c =>
            {
                EnsureTable<S>(c);
                S row = c.Find<S>(objectId);
                if (row == null)
                {
                    return null;
                }
                c.Delete(row);
                return ToModel<S, M>(row);
            });
            if (removed != null)
            {
                Notify(typeof(M), EventType.Deleted, ObjectIdOf(removed));
            }
            return removed;
        }

        public async Task<M> FindAndRemoveObject<S, M>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new() where M : class, new()
        {
            M removed = await Run(c =>
            {
                EnsureTable<S>(c);
                S row = predicate == null ? c.Table<S>().FirstOrDefault() : c.Table<S>().Where(predicate).FirstOrDefault();
                if (row == null)
                {
                    return null;
                }
                c.Delete(row);
                return ToModel<S, M>(row);
            });
            if (removed != null)
            {
                Notify(typeof(M), EventType.Deleted, ObjectIdOf(removed));
            }
            return removed;
        }

        /// <summary>
        /// Removes every row that matches (all rows for a null predicate) and returns their models.
        /// </summary>
        public async Task<List<M>> FindAndRemoveObjects<S, M>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new() where M : class, new()
        {
            List<M> removed = await Run(c =>
            {
                EnsureTable<S>(c);
                List<S> rows = predicate == null ? c.Table<S>().ToList() : c.Table<S>().Where(predicate).ToList();
                List<M> models = new List<M>();
                c.RunInTransaction(() =>
                {
                    foreach (S row in rows)
                    {
                        c.Delete(row);
                        M model = ToModel<S, M>(row);
                        if (model != null)
                        {
                            models.Add(model);
                        }
                    }
                });
                return models;
            });
            foreach (M model in removed)
            {
                Notify(typeof(M), EventType.Deleted, ObjectIdOf(model));
            }
            return removed;
        }

        public async Task<bool> RemoveObject<S, M>(M model) where S : SQLiteBaseObject, new() where M : class, new()
        {
            bool removed = await Run(c =>
            {
                EnsureTable<S>(c);
                S row = ToRow<S, M>(model);
                if (row is SQLiteMappingObject)
                {
                    // A mapping has no id of its own: the stored row with the same columns goes.
                    S stored = c.Table<S>().ToList().FirstOrDefault(r => SameColumns(c, r, row));
                    return stored != null && c.Delete(stored) > 0;
                }
                return c.Delete(row) > 0;
            });
            if (removed)
            {
                Notify(typeof(M), EventType.Deleted, ObjectIdOf(model));
            }
            return removed;
        }

        private static bool SameColumns<S>(SQLiteConnection c, S a, S b)
        {
            TableMapping mapping = c.GetMapping<S>();
            return mapping.Columns.Where(col => !col.IsPK).All(col => Equals(col.GetValue(a), col.GetValue(b)));
        }

        public async Task<bool> RemoveObjectById<S, M>(string objectId) where S : SQLiteBaseObject, new() where M : class, new()
        {
            bool removed = await DeleteObjectById<S>(objectId);
            if (removed)
            {
                Notify(typeof(M), EventType.Deleted, objectId);
            }
            return removed;
        }

        public Task<bool> DeleteObjectById<S>(string objectId) where S : SQLiteBaseObject, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                return c.Delete<S>(objectId) > 0;
            });
        }

        /// <summary>
        /// Deletes the rows whose column has the given value; returns how many went.
        /// </summary>
        public Task<int> RemoveObjectsByColumnValue<S>(string columnName, object value) where S : SQLiteBaseObject, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                TableMapping mapping = c.GetMapping<S>();
                TableMapping.Column column = mapping.FindColumn(columnName);
                if (column == null)
                {
                    throw new ArgumentException($"{mapping.TableName} has no column {columnName}", nameof(columnName));
                }
                return c.Execute($"DELETE FROM \"{mapping.TableName}\" WHERE \"{column.Name}\" = ?", value);
            });
        }

        public Task<int> DeleteObjectsWhere<S>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                return c.Table<S>().Delete(predicate);
            });
        }

        public Task<bool> DeleteObject<S>(S row) where S : SQLiteBaseObject, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                return c.Delete(row) > 0;
            });
        }

        public Task DeleteAllObjects<S>() where S : SQLiteBaseObject, new()
        {
            return Run(c =>
            {
                EnsureTable<S>(c);
                c.DeleteAll<S>();
            });
        }

        public Task RemoveAllRecordsFromTableAsync<S>() where S : SQLiteBaseObject, new()
        {
            return DeleteAllObjects<S>();
        }

        /// <summary>
        /// Empties the table of S and reports the model type as cleared.
        /// </summary>
        public async Task ClearTable<S, M>() where S : SQLiteBaseObject, new() where M : class, new()
        {
            await DeleteAllObjects<S>();
            Notify(typeof(M), EventType.Cleared, string.Empty);
        }
        #endregion
    }
}
