/*
 * Ties a group to a medicine cabinet through one row of two ids and copies them to and from the
 * domain GroupMedicineCabinetMapping. Each map method first calls the base mapping and returns
 * false when it fails. If the argument is null or another type, the base call may already have
 * acted, but the two ids are left untouched.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteGroupMedicineCabinetMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "GroupMedicineCabinetMapping";
        internal static readonly string COLUMN_GROUP_ID = "GroupId";
        internal static readonly string COLUMN_MEDICINE_CABINET_ID = "MedicineCabinetId";

        [Column("GroupId")]
        [MaxLength(12)]
        [Indexed]
        public string GroupId { get; set; } = string.Empty;

        /// <summary>
        /// Has its own non-unique index, so finding the groups that share a cabinet uses the index,
        /// and duplicate group and cabinet pairs stay possible.
        /// </summary>
        [Column("MedicineCabinetId")]
        [MaxLength(12)]
        [Indexed]
        public string MedicineCabinetId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupMedicineCabinetMapping groupMedicineCabinetMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupMedicineCabinetMapping;
            if (groupMedicineCabinetMapping != null)
            {
                this.GroupId = groupMedicineCabinetMapping.GroupId;
                this.MedicineCabinetId = groupMedicineCabinetMapping.MedicineCabinetId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupMedicineCabinetMapping groupMedicineCabinetMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupMedicineCabinetMapping;
            // Assignment is direct, so empty ids in the row become empty ids on the model.
            if (groupMedicineCabinetMapping != null)
            {
                groupMedicineCabinetMapping.GroupId = this.GroupId;
                groupMedicineCabinetMapping.MedicineCabinetId = this.MedicineCabinetId;

                return true;
            }

            return false;
        }
    }
}
