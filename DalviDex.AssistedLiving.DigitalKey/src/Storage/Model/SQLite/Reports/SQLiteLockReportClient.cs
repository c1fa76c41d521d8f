/*
 * Maps a link row that pairs a lock report id with a client id. Unlike the report types, it
 * derives from SQLiteMappingObject rather than SQLiteLockReport, so only the base mapping and
 * these two string columns are involved. Both methods return false when the base fails or the
 * object is not a LockReportClient.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports;
using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Reports
{
	class SQLiteLockReportClient : SQLiteMappingObject
	{
		#region Constants

		#region DB

		readonly internal static String TABLE_NAME = "LockReportClients";

		/// <summary>
		/// Text matches the Column attributes; one pair of ids forms one row, and nothing here
		/// checks for duplicates.
		/// </summary>
		readonly internal static String COLUMN_LOCK_REPORT_ID = "LockReportId";
		readonly internal static String COLUMN_CLIENT_ID = "ClientId";

		#endregion

		#endregion

		#region Variables

		// SQLite backed properties

		[global::SQLite.Column("LockReportId")]
		public String LockReportId { get; set; } = String.Empty;

		[global::SQLite.Column("ClientId")]
		public String ClientId { get; set; } = String.Empty;

		#endregion

		#region Override

		public override bool MapFromModel(object modelObject)
		{
			if (!base.MapFromModel(modelObject)) return false;

			LockReportClient report = modelObject as LockReportClient;

			if (report != default)
			{
				this.LockReportId = report.LockReportId;
				this.ClientId = report.ClientId;

				return true;
			}

			return false;
		}


		public override bool MapToModel(object modelObject)
		{
			if (!base.MapToModel(modelObject)) return false;

			LockReportClient report = modelObject as LockReportClient;

			if (report != default)
			{
				report.LockReportId = this.LockReportId;
				report.ClientId = this.ClientId;

				return true;
			}

			return false;
		}

		#endregion
	}
}
