/*
 * Adds the ClientId column on top of the shared activity columns. It maps that column only after
 * SQLiteActivity has mapped the rest, and returns false when that step fails or the model is not a
 * ClientActivity.
 */
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model
{
    /// <summary>
    /// Shared base for client-activity records. It adds the client link to SQLiteActivity.
    /// </summary>
    abstract class SQLiteClientActivity : SQLiteActivity
    {
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";

        #region Column mappings
        [Column("ClientId"), MaxLength(32)]
        public string ClientId { get; set; } = string.Empty;
        #endregion

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is ClientActivity activity)
            {
                // Derived records reach this line only through their own base call, so the client
                // link is set before any subclass's columns.
                this.ClientId = activity.ClientId;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is ClientActivity activity)
            {
                activity.ClientId = this.ClientId;
                return true;
            }
            return false;
        }
    }
}
