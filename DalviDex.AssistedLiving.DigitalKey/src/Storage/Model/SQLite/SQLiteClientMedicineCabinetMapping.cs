/*
 * Stores the link between a client and a medicine cabinet as a row of two ids, and moves the pair
 * between that row and the domain ClientMedicineCabinetMapping. MapFromModel and MapToModel each
 * return true only when the base mapping succeeds and the argument is that model type. Otherwise
 * the row or model keeps its old values for these two ids.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;


namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteClientMedicineCabinetMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "ClientKeySafeMappings";
        internal static readonly string COLUMN_CLIENT_ID = "ClientId";
        internal static readonly string COLUMN_MEDICINECABINET_ID = "MedicineCabinetId";

        [Column("ClientId")]
        [MaxLength(12)]
        [Indexed]
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// Indexed separately from ClientId so the cabinet side can be searched directly. The
        /// twelve-character limit is only the declared column size and is not checked on assignment
        /// or by SQLite.
        /// </summary>
        [Column("MedicineCabinetId")]
        [MaxLength(12)]
        [Indexed]
        public string MedicineCabinetId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.ClientMedicineCabinetMapping clientMedicineCabinetMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.ClientMedicineCabinetMapping;
            if (clientMedicineCabinetMapping != null)
            {
                this.ClientId = clientMedicineCabinetMapping.ClientId;
                this.MedicineCabinetId = clientMedicineCabinetMapping.MedicineCabinetId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.ClientMedicineCabinetMapping clientMedicineCabinetMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.ClientMedicineCabinetMapping;
            if (clientMedicineCabinetMapping != null)
            {
                clientMedicineCabinetMapping.ClientId = this.ClientId;
                clientMedicineCabinetMapping.MedicineCabinetId = this.MedicineCabinetId;

                return true;
            }

            return false;
        }
    }
}
