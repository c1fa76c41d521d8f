using SharedCore.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Storage;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Storage.DBTechnology;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using Tag = DalviDex.AssistedLiving.TimeAndAttendance.Model.Tag;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
	internal partial class SQLiteStorage : DalviDex.AssistedLiving.DigitalKey.Storage.SQLiteStorage
	{
		/// <summary>
		/// Each store method returns true whenever the awaited write completes; a failed write
		/// surfaces as an exception from the awaited call, so callers cannot see a false result
		/// from these methods.
		/// </summary>
		public async Task<bool> StoreServiceCategories(List<Model.ServiceCategory> serviceCategories)
		{
			// Count is read before the insert, so a null list throws here before any row is
			// written; an empty list is still logged and passed on to the bulk insert.
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing service categories (count: " + serviceCategories.Count + ")");
			await this.storage.BulkInsertObjects<SQLiteServiceCategory, Model.ServiceCategory>(serviceCategories);
			return true;
		}

		public async Task<bool> StoreServices(List<Model.Service> services)
		{
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing services (count: " + services.Count + ")");
			await this.storage.BulkInsertObjects<SQLiteService, Model.Service>(services);
			return true;
		}

		public async Task<bool> StoreSpecifiedTimeCategories(List<Model.SpecifiedTimeCategory> specifiedTimeCategories)
		{
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing specified time categories (count: " + specifiedTimeCategories.Count + ")");
			await this.storage.BulkInsertObjects<SQLiteSpecifiedTimeCategory, Model.SpecifiedTimeCategory>(specifiedTimeCategories);
			return true;
		}

		public async Task<bool> StoreResourceTasks(List<Model.ResourceTask> resourceTasks)
		{
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing ResourceTasks (count: " + resourceTasks.Count + ")");
			await this.storage.BulkInsertObjects<SQLiteResourceTask, Model.ResourceTask>(resourceTasks);
			return true;
		}

		public async Task<bool> StoreResourceTaskCategories(List<Model.ResourceTaskCategory> resourceTaskCategories)
		{
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing ResourceTaskCategories (count: " + resourceTaskCategories.Count + ")");
			await this.storage.BulkInsertObjects<SQLiteResourceTaskCategory, Model.ResourceTaskCategory>(resourceTaskCategories);
			return true;
		}

		public async Task<bool> StoreProvidedService(Model.ProvidedService providedService)
		{
			// The null-conditional keeps the log line from throwing on a null argument; whether a
			// null then reaches the insert-or-update call is decided there, not here.
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing provided service with id " + providedService?.ToString());
			// Insert-or-update lets the same provided service be saved again without adding a
			// duplicate row.
			await this.storage.InsertOrUpdateObject<SQLiteProvidedService, Model.ProvidedService>(providedService);
			return true;
		}

		public async Task<bool> StorePlannedWorkshift(Model.PlannedWorkshift plannedWorkshift)
		{
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing planned workshift " + plannedWorkshift?.ToString());
			await this.storage.InsertOrUpdateObject<SQLitePlannedWorkshift, Model.PlannedWorkshift>(plannedWorkshift);
			return true;
		}

		public async Task<bool> StorePlannedService(Model.PlannedService plannedService)
		{
			Logger.Debug(SQLiteStorage.DEBUG_TAG, "Storing planned service " + plannedService?.ToString());
			await this.storage.InsertOrUpdateObject<SQLitePlannedService, Model.PlannedService>(plannedService);
			return true;
		}

		/// <summary>
		/// The two SaveTimeRegistrationReport overloads are chosen at compile time by report type,
		/// each writing to its own SQLite model.
		/// </summary>
		public async Task<bool> SaveTimeRegistrationReport(Model.Reports.WentBluetoothTagReport reportObject)
		{
			// Unlike the other saves, the reports are not logged, and an explicit null is passed
			// as the second argument.
			await this.storage.InsertOrUpdateObject<SQLiteWentBluetoothTagReport, Model.Reports.WentBluetoothTagReport>(reportObject, null);
			return true;
		}

		public async Task<bool> SaveTimeRegistrationReport(Model.Reports.WentNfcReport reportObject)
		{
			await this.storage.InsertOrUpdateObject<SQLiteWentNfcReport, Model.Reports.WentNfcReport>(reportObject, null);
			return true;
		}
	}
}
