/*
 * Declares the contract for the app's SQLite store that BaseSQLiteStorage implements: generic
 * calls name a row type S and, where models are involved, the model type M the row maps to and
 * from. Transactions are split over separate begin, commit and rollback calls on one shared
 * connection, so each begin needs a matching commit or rollback. In the implementation,
 * model-typed writes report through its ModelChanged event, while row-only calls such as
 * DeleteObject or DeleteAllObjects report nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SharedCore.Model.Mapper;
using SharedCore.Storage.BaseSQLite.Model;

namespace SharedCore.Storage.BaseSQLite
{
    /// <summary>
    /// The app's SQLite database. S is a row type, M the model type a row maps to, C a list of M.
    /// </summary>
    public interface IBaseSQLiteStorage
    {
        /// <summary>
        /// Turns true once AddEncryption or SetEncryptionKey applied a non-empty key;
        /// DestroyDatabase turns it false again.
        /// </summary>
        bool IsEncrypted { get; }

        /// <summary>
        /// AddEncryption rekeys an open database; SetEncryptionKey opens one already keyed with
        /// that key.
        /// </summary>
        Task AddEncryption(string encryptionKey);
        Task SetEncryptionKey(string encryptionKey);
        /// <summary>
        /// Tables are then recreated lazily on first use.
        /// </summary>
        Task DestroyDatabase();
        Task<string> ExtractDatabase();

        /// <summary>
        /// Every write from any caller between begin and commit joins the transaction.
        /// </summary>
        Task BeginTransaction();
        Task CommitTransaction();
        Task RollbackTransaction();
        bool IsInTransaction();

        /// <summary>
        /// Null when no row has that key or its mapping fails.
        /// </summary>
        Task<M> FindAndExtractObject<S, M>(string objectId) where S : SQLiteBaseObject, new() where M : class, new();
        Task<M> FindAndExtractObject<S, M>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new() where M : class, new();
        /// <summary>
        /// Rows whose mapping fails are skipped.
        /// </summary>
        Task<C> FindAndExtractObjects<S, M, C>(Expression<Func<S, bool>> predicate = null) where S : SQLiteBaseObject, new() where M : class, new() where C : List<M>, new();
        Task<S> ReadObjectFirst<S>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new();
        Task<List<V>> ExecuteRaw<S, V>(string sql, params object[] args) where S : IMappedModelObject, new() where V : class, new();

        /// <summary>
        /// With a match, the found row's Id carries over to a mapping row; any other found row is
        /// deleted before writing. The event is Updated or Inserted.
        /// </summary>
        Task<M> InsertOrUpdateObject<S, M>(M model, Expression<Func<S, bool>> match = null) where S : SQLiteBaseObject, new() where M : class, new();
        Task InsertOrUpdateObject<S>(S row) where S : SQLiteBaseObject, new();
        Task BulkInsertObjects<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new();
        Task BulkInsertObjects<S>(IEnumerable<S> rows) where S : SQLiteBaseObject, new();
        /// <summary>
        /// The reported model type is the parameter of the first one-argument constructor of S.
        /// </summary>
        Task<bool> StoreStorageObject<S>(S row) where S : SQLiteBaseObject, new();
        Task<bool> StoreObjectList<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new();
        Task<bool> StoreObjectListWithExtraction<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new();
        /// <summary>
        /// Example: stored ids a, b and list a, c delete b and write a and c; a null list returns
        /// false.
        /// </summary>
        Task<bool> StoreObjectListWithOptionalDelete<S, M>(IEnumerable<M> models) where S : SQLiteBaseObject, new() where M : class, new();

        Task<M> FindAndRemoveObject<S, M>(string objectId) where S : SQLiteBaseObject, new() where M : class, new();
        Task<M> FindAndRemoveObject<S, M>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new() where M : class, new();
        Task<List<M>> FindAndRemoveObjects<S, M>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new() where M : class, new();
        /// <summary>
        /// Mapping rows match on every non-key column.
        /// </summary>
        Task<bool> RemoveObject<S, M>(M model) where S : SQLiteBaseObject, new() where M : class, new();
        Task<bool> RemoveObjectById<S, M>(string objectId) where S : SQLiteBaseObject, new() where M : class, new();
        Task<bool> DeleteObjectById<S>(string objectId) where S : SQLiteBaseObject, new();
        /// <summary>
        /// Throws ArgumentException for an unknown column.
        /// </summary>
        Task<int> RemoveObjectsByColumnValue<S>(string columnName, object value) where S : SQLiteBaseObject, new();
        Task<int> DeleteObjectsWhere<S>(Expression<Func<S, bool>> predicate) where S : SQLiteBaseObject, new();
        Task<bool> DeleteObject<S>(S row) where S : SQLiteBaseObject, new();
        Task DeleteAllObjects<S>() where S : SQLiteBaseObject, new();
        Task RemoveAllRecordsFromTableAsync<S>() where S : SQLiteBaseObject, new();
        Task ClearTable<S, M>() where S : SQLiteBaseObject, new() where M : class, new();
        Task<bool> RemoveDatabaseSchemaAsync();
    }
}
